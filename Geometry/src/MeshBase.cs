// The document model a drawing document is bound to is the LayoutBase; TorvaRio names it MeshBase.
global using MeshBase = Geometry.LayoutBase;
