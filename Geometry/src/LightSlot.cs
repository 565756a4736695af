// The viewport's texture filter under another name: its SourceAlpha is the filter the scene
// viewport sets as ProjectionKind.Anisotropic.
global using LightSlot = Geometry.TextureFilterMode;
