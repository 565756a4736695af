// The terrain simulation under the name the other main window uses; it is TerrainRenderer.
global using TerrainSurface = Geometry.TerrainRenderer;
