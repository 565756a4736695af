// A vertex with position and texture coordinate is TexturedVertex (Multimedia.cs).
global using PositionTextureLayout = Geometry.TexturedVertex;
