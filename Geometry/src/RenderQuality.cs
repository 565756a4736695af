// The renderer's texture quality is the Direct3D 9 memory pool textures are created in: the
// renderer passes it straight to Texture.FromFile.
global using RenderQuality = SlimDX.Direct3D9.Pool;
