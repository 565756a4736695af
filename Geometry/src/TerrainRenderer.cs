/*
 * Renders a box-shaped block as a height field that a tool cuts away: a grid of top vertices
 * starts at maxZ above a matching bottom grid at minZ, and four side walls made of bottom/top
 * vertex pairs close the sides. BuildGrid creates the GPU vertex slots and index buffers,
 * positions every vertex and calls BuildIndices to set normals, texture coordinates and colors and
 * to upload everything. Cut lowers top vertices inside the tool footprint, recolors them,
 * recomputes nearby normals, makes the walls' top edges follow, and blanks triangles whose corners
 * reached the floor. Cut only sets dirty flags, and RenderContent uploads the flagged arrays and
 * the changed index span on the next frame. LoadSettings reads colors and shading options,
 * ApplySettings recolors and re-uploads when a color changed, and with Shaded3DWireframe on,
 * BuildGrid, Cut and RenderContent do no terrain work.
 */
using SlimDX;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
namespace Geometry
{
    /// <summary>
    /// Each vertex array is the CPU copy that gets edited, paired with a BufferSlot from geometry
    /// that is refreshed from it by the upload calls.
    /// </summary>
    public class TerrainRenderer : ContentGrid
    {
        /// <summary>
        /// Creates the vertex slots, uploads arrays and binds index ranges and topology in
        /// RenderContent; BuildGrid releases its buffers before rebuilding and Dispose disposes it.
        /// </summary>
        private GeometryManager geometry;
        /// <summary>
        /// Triangle list shared by the top and bottom index buffers, six entries per grid cell
        /// starting at (column * (rows - 1) + row) * 6; Cut sets entries to zero to drop triangles.
        /// </summary>
        private int[] indices;
        private BufferPool bufferPool;
        /// <summary>
        /// Top surface of columns * rows vertices addressed through GetIndex; each vertex starts at
        /// maxZ and Cut moves it down.
        /// </summary>
        private Vertex[] topVertices;
        private BufferSlot topSlot;
        private BufferBase topIndexBuffer;
        /// <summary>
        /// Same layout as topVertices but at minZ; Cut reads it as the floor, and ApplySettings
        /// walks it with the top array's length, so both arrays must keep equal length.
        /// </summary>
        private Vertex[] bottomVertices;
        private BufferSlot bottomSlot;
        private BufferBase bottomIndexBuffer;
        /// <summary>
        /// Two vertices per column: the even entry stays at minZ and the odd entry is the top edge,
        /// which Cut lowers together with the top grid; backVertices is built the same way.
        /// </summary>
        private Vertex[] frontVertices;
        private BufferSlot frontSlot;
        private Vertex[] backVertices;
        private BufferSlot backSlot;
        /// <summary>
        /// Two vertices per row with the same even/odd arrangement as the front and back walls;
        /// rightVertices matches it at maxX.
        /// </summary>
        private Vertex[] leftVertices;
        private BufferSlot leftSlot;
        private Vertex[] rightVertices;
        private BufferSlot rightSlot;
        private System.Windows.Media.Color surfaceColor;
        private System.Windows.Media.Color cutColor;
        /// <summary>
        /// Colors in force before the last LoadSettings; ApplySettings compares them with the
        /// current colors to decide whether to recolor, then sets them equal.
        /// </summary>
        private System.Windows.Media.Color previousSurfaceColor;
        private System.Windows.Media.Color previousCutColor;
        /// <summary>
        /// Packed ARGB forms of the two colors, used by the vertex constructors and SetPackedColor.
        /// </summary>
        private int surfacePackedColor;
        private int cutPackedColor;
        /// <summary>
        /// Set when Cut or InvalidateContent changed indices; RenderContent then writes only the
        /// dirtyRange span to both index buffers.
        /// </summary>
        private bool indicesDirty;
        /// <summary>
        /// Set by Cut and cleared by RenderContent after it uploads the matching array, so several
        /// edits between frames lead to one upload; the other side flags work the same way.
        /// </summary>
        private bool topDirty;
        /// <summary>
        /// Inclusive [first, last] span of indices waiting to be written; {int.MaxValue,
        /// int.MinValue} means empty, so the first min/max comparison in Cut replaces both ends.
        /// </summary>
        private int[] dirtyRange;
        private bool frontDirty;
        private bool backDirty;
        private bool leftDirty;
        private bool rightDirty;
        /// <summary>
        /// Set only at the end of BuildGrid; RenderContent draws nothing until then, and Dispose
        /// clears it before releasing anything.
        /// </summary>
        private bool gridCreated;
        private bool bottomDirty;
        /// <summary>
        /// Read from the Shaded3DWireframe setting; when true, BuildGrid creates no arrays or
        /// buffers, and Cut, RenderContent and InvalidateContent skip the terrain work.
        /// </summary>
        private bool shadedWireframe;
        /// <summary>
        /// (columns - 1) * (rows - 1) * 6; a 4 × 3 grid has 6 cells and 36 indices.
        /// </summary>
        private int indexCount;
        /// <summary>
        /// When true, RenderContent binds the Sprite2 entry at effectIndex to texture stage 0
        /// around the draw calls.
        /// </summary>
        private bool flatShading;
        /// <summary>
        /// effectIndex selects the entry of viewport.Sprite2() that RenderContent uses for flat
        /// shading; shadedWireframe stays false until LoadSettings reads it.
        /// </summary>
        public TerrainRenderer(D3DViewportBase viewport):base(viewport)
        {

            this.geometry = viewport.CreateState();
            this.bufferPool = viewport.CreateTexture();
            this.effectIndex = 8;
            this.shadedWireframe = false;
        }

        /// <summary>
        /// Clears gridCreated before anything is released so RenderContent stops using the slots;
        /// because the fields are nulled after disposal, a second call skips the geometry and
        /// buffer pool.
        /// </summary>
        public override void Dispose()
        {

            this.gridCreated = false;
            base.Dispose();
            if (this.geometry != null)
            {
                this.geometry.Dispose();
                this.geometry = null;
            }
            if (this.bufferPool != null)
            {
                this.bufferPool.DisposeAll();
                this.bufferPool = null;
            }
        }

        /// <summary>
        /// Copies the current colors into the previous fields before reading new ones, so
        /// ApplySettings can tell whether either color changed.
        /// </summary>
        public override void LoadSettings()
        {

            this.previousSurfaceColor = this.surfaceColor;
            this.previousCutColor = this.cutColor;
            this.surfaceColor = FontFactory.Api.GetColor("TerrainColor1", Colors.DarkGray);
            this.cutColor = FontFactory.Api.GetColor("TerrainColor2", ColorConverter.GetNamedColor(618, 521));
            this.flatShading = FontFactory.Api.GetBool("FlatShading", true);
            this.wireframe = FontFactory.Api.GetBool("Wireframe", false);
            // A lands in bits 24–31, then R, G and B; DarkGray (A 255, R, G and B 169) packs to
            // 0xFFA9A9A9, which is negative as an int.
            this.surfacePackedColor = (this.surfaceColor.A & 255) << 24 | (this.surfaceColor.R & 255) << 16 | (this.surfaceColor.G & 255) << 8 | this.surfaceColor.B & 255;
            this.cutPackedColor = (this.cutColor.A & 255) << 24 | (this.cutColor.R & 255) << 16 | (this.cutColor.G & 255) << 8 | this.cutColor.B & 255;
            this.shadedWireframe = FontFactory.Api.GetBool("Shaded3DWireframe", false);
            base.LoadSettings();
        }

        /// <summary>
        /// Does nothing until BuildGrid has filled the arrays, and nothing when neither color
        /// changed since the last sync.
        /// </summary>
        public override void ApplySettings()
        {

            if (this.topVertices != null)
            {
                if (this.surfaceColor != this.previousSurfaceColor || this.cutColor != this.previousCutColor)
                {
                    for (int i = 0; i < this.topVertices.Length; i++)
                    {
                        // A top vertex no longer at maxZ has been cut, so it takes the cut color;
                        // uncut top vertices, bottom vertices and all wall vertices take the
                        // surface color. Example: maxZ 10 and a vertex at 7.5 gives the cut color.
                        if (topVertices[i].GetPosition().Z != (float)maxZ)
                        {
                            topVertices[i].SetColor(cutColor);
                        }
                        else
                        {
                            topVertices[i].SetColor(surfaceColor);
                        }
                        bottomVertices[i].SetColor(surfaceColor);
                    }
                    for (int i = 0; i < this.leftVertices.Length; i++)
                    {
                        leftVertices[i].SetColor(surfaceColor);
                    }
                    for (int i = 0; i < this.rightVertices.Length; i++)
                    {
                        rightVertices[i].SetColor(surfaceColor);
                    }
                    for (int i = 0; i < this.frontVertices.Length; i++)
                    {
                        frontVertices[i].SetColor(surfaceColor);
                    }
                    for (int i = 0; i < this.backVertices.Length; i++)
                    {
                        backVertices[i].SetColor(surfaceColor);
                    }
                    // Every array was recolored, so all six are uploaded again.
                    this.geometry.UploadNonEmpty(topSlot, topVertices);
                    this.geometry.UploadNonEmpty(bottomSlot, bottomVertices);
                    this.geometry.UploadNonEmpty(frontSlot, frontVertices);
                    this.geometry.UploadNonEmpty(backSlot, backVertices);
                    this.geometry.UploadNonEmpty(leftSlot, leftVertices);
                    this.geometry.UploadNonEmpty(rightSlot, rightVertices);
                    // Syncing here turns the next call into a no-op until LoadSettings reads
                    // different colors.
                    this.previousSurfaceColor = this.surfaceColor;
                    this.previousCutColor = this.cutColor;
                }
            }
        }

        /// <summary>
        /// Rebuilds everything: old buffers are released, settings reread, then arrays and GPU
        /// slots are sized from columns and rows. LoadSettings has to run first because the wall
        /// vertices are built with surfacePackedColor.
        /// </summary>
        protected override void BuildGrid(double x, double y, double width, double height)
        {

            if (this.geometry != null)
            {
                this.geometry.ReleaseBuffers();
            }
            this.LoadSettings();
            this.lastTick = Environment.TickCount;
            // With shaded wireframe on, the method stops after reading settings, so no slots,
            // arrays or index buffers are created here and gridCreated is not set.
            if (this.shadedWireframe)
            {
                return;
            }
            // Two triangles per cell, three indices each.
            this.indexCount = (this.columns - 1) * (this.rows - 1) * 6;
            this.topSlot = this.geometry.CreateNormalSegment(this.columns * this.rows, base.viewport.GetVertexUsage(), true);
            this.topIndexBuffer = this.bufferPool.Create(this.indexCount, base.viewport.GetIndexUsage(), false);
            this.bottomSlot = this.geometry.CreateNormalSegment(this.columns * this.rows, base.viewport.GetVertexUsage(), true);
            this.bottomIndexBuffer = this.bufferPool.Create(this.indexCount, base.viewport.GetIndexUsage(), false);
            this.dirtyRange = new int[] {
            int.MaxValue,
            int.MinValue};
            double currentX = this.minX;
            double currentY = 0.0;
            this.topVertices = new Vertex[this.columns * this.rows];
            this.bottomVertices = new Vertex[this.columns * this.rows];
            for (int column = 0; column < this.columns; column++)
            {
                currentY = this.minY;
                for (int row = 0; row < this.rows; row++)
                {
                    this.topVertices[this.GetIndex(column, row)] = new Vertex(new SlimDX.Vector3((float)currentX, (float)currentY, (float)this.maxZ));
                    this.bottomVertices[this.GetIndex(column, row)] = new Vertex(new SlimDX.Vector3((float)currentX, (float)currentY, (float)this.minZ));
                    // Steps by cellSize, but the step after the second-to-last row jumps to maxY,
                    // so the last row lies exactly on the edge even when the extent is not a
                    // multiple of cellSize. Example: minY 0, maxY 10, cellSize 3, five rows gives
                    // Y = 0, 3, 6, 9, 10.
                    if (row == this.rows - 2)
                    {
                        currentY = this.maxY;
                    }
                    else
                    {
                        currentY = currentY + this.cellSize;
                    }
                }
                // Same snapping for X, so the last column lies exactly on maxX; Cut relies on
                // exact edge values when it compares hit coordinates with minX, maxX, minY and
                // maxY.
                if (column == this.columns - 2)
                {
                    currentX = this.maxX;
                }
                else
                {
                    currentX = currentX + this.cellSize;
                }
            }
            this.frontSlot = this.geometry.CreateNormalSegment(2 * this.columns, base.viewport.GetVertexUsage(), true);
            this.backSlot = this.geometry.CreateNormalSegment(2 * this.columns, base.viewport.GetVertexUsage(), true);
            this.frontVertices = new Vertex[2 * this.columns];
            this.backVertices = new Vertex[2 * this.columns];
            currentX = this.minX;
            for (int column = 0; column < this.columns; column++)
            {
                // Front wall at minY with normal (0, -1, 0): V is 1 at minZ and 0 at maxZ, while
                // the back wall at maxY reverses this. Cut recomputes V for the odd entries with
                // formulas that give these same values at full height.
                this.frontVertices[2 * column] = new Vertex((float)currentX, (float)this.minY, (float)this.minZ, 0f, -1f, 0f, column / this.textureColumns, 1f, this.surfacePackedColor);
                this.frontVertices[2 * column + 1] = new Vertex((float)currentX, (float)this.minY, (float)this.maxZ, 0f, -1f, 0f, column / this.textureColumns, 0f, this.surfacePackedColor);
                this.backVertices[2 * column] = new Vertex((float)currentX, (float)this.maxY, (float)this.minZ, 0f, 1f, 0f, column / this.textureColumns, 0f, this.surfacePackedColor);
                this.backVertices[2 * column + 1] = new Vertex((float)currentX, (float)this.maxY, (float)this.maxZ, 0f, 1f, 0f, column / this.textureColumns, 1f, this.surfacePackedColor);
                if (column == this.columns - 2)
                {
                    currentX = this.maxX;
                }
                else
                {
                    currentX = currentX + this.cellSize;
                }
            }
            this.leftSlot = this.geometry.CreateNormalSegment(2 * this.rows, base.viewport.GetVertexUsage(), true);
            this.rightSlot = this.geometry.CreateNormalSegment(2 * this.rows, base.viewport.GetVertexUsage(), true);
            this.leftVertices = new Vertex[2 * this.rows];
            this.rightVertices = new Vertex[2 * this.rows];
            currentY = this.minY;
            for (int row = 0; row < this.rows; row++)
            {
                // Side walls store height in U: on the left wall U is 1 at minZ and 0 at maxZ, on
                // the right it is reversed, matching the U formulas in Cut.
                this.leftVertices[2 * row] = new Vertex((float)this.minX, (float)currentY, (float)this.minZ, -1f, 0f, 0f, 1f, row / this.textureRows, this.surfacePackedColor);
                this.leftVertices[2 * row + 1] = new Vertex((float)this.minX, (float)currentY, (float)this.maxZ, -1f, 0f, 0f, 0f, row / this.textureRows, this.surfacePackedColor);
                this.rightVertices[2 * row] = new Vertex((float)this.maxX, (float)currentY, (float)this.minZ, 1f, 0f, 0f, 0f, row / this.textureRows, this.surfacePackedColor);
                this.rightVertices[2 * row + 1] = new Vertex((float)this.maxX, (float)currentY, (float)this.maxZ, 1f, 0f, 0f, 1f, row / this.textureRows, this.surfacePackedColor);
                if (row == this.rows - 2)
                {
                    currentY = this.maxY;
                }
                else
                {
                    currentY = currentY + this.cellSize;
                }
            }
            // BuildIndices fills normals, texture coordinates and colors and uploads every array
            // and both index buffers, so it must follow the array and slot creation above.
            this.BuildIndices();
            // Syncing the previous colors keeps ApplySettings from recoloring the freshly built
            // grid.
            this.previousSurfaceColor = this.surfaceColor;
            this.previousCutColor = this.cutColor;
            this.gridCreated = true;
        }
        /// <summary>
        /// Row-major with column varying fastest: with columns = 4, (column 1, row 2) gives 2 * 4 +
        /// 1 = 9. There is no range check, so callers clamp first.
        /// </summary>
        private int GetIndex(int column, int row)
        {

            return row * this.columns + column;
        }
        /// <summary>
        /// Refreshes normal, texture coordinate and color for one top vertex; it always writes
        /// surfacePackedColor, and in this class it is called only from BuildIndices during a full
        /// build.
        /// </summary>
        private void UpdateTopVertex(int column, int row)
        {

            this.UpdateTopNormal(column, row);
            this.topVertices[this.GetIndex(column, row)].SetTexCoord((this.columns - column) / this.textureColumns, (this.rows - row) / this.textureRows);
            this.topVertices[this.GetIndex(column, row)].SetPackedColor(this.surfacePackedColor);
        }
        /// <summary>
        /// Uses the same three neighbours as UpdateTopNormal's general case, (column, row), (column
        /// + 1, row) and (column + 1, row + 1) with the same clamping, but passes them to
        /// ComputeNormal in reverse order and without the axis shortcuts.
        /// </summary>
        private void UpdateBottomVertex(int column, int row)
        {

            this.bottomVertices[this.GetIndex(column, row)].SetNormal(this.ComputeNormal(this.bottomVertices[this.GetIndex((column < this.columns - 1 ? column + 1 : column), (row < this.rows - 1 ? row + 1 : row))].GetPosition(), this.bottomVertices[this.GetIndex((column < this.columns - 1 ? column + 1 : column), row < this.rows - 1 ? row : row - 1)].GetPosition(), this.bottomVertices[this.GetIndex((column < this.columns - 1 ? column : column - 1), row < this.rows - 1 ? row : row - 1)].GetPosition()));
            this.bottomVertices[this.GetIndex(column, row)].SetTexCoord((this.columns - column) / this.textureColumns, (this.rows - row) / this.textureRows);
            this.bottomVertices[this.GetIndex(column, row)].SetPackedColor(this.surfacePackedColor);
        }
        /// <summary>
        /// Takes the corners (column, row), (column + 1, row) and (column + 1, row + 1); at the
        /// last column or row the triple shifts back one step so indices stay in range. Example:
        /// columns 5 and column 4 reads columns 3 and 4. A negative column or row returns without
        /// change, which lets Cut pass column - 1 and row - 1 at the grid edge.
        /// </summary>
        private void UpdateTopNormal(int column, int row)
        {

            if (column > -1)
            {
                if (!(row > -1))
                {
                    return;
                }
                SlimDX.Vector3 first = this.topVertices[this.GetIndex((column < this.columns - 1 ? column : column - 1), row < this.rows - 1 ? row : row - 1)].GetPosition();
                SlimDX.Vector3 second = this.topVertices[this.GetIndex((column < this.columns - 1 ? column + 1 : column), row < this.rows - 1 ? row : row - 1)].GetPosition();
                SlimDX.Vector3 third = this.topVertices[this.GetIndex((column < this.columns - 1 ? column + 1 : column), row < this.rows - 1 ? row + 1 : row)].GetPosition();
                // Three points at one height form a flat patch, so the normal is set straight up
                // without ComputeNormal; this covers every uncut area and any area cut to a level
                // floor. Matching Y or X values likewise give an axis normal.
                if (first.Z == second.Z && second.Z == third.Z)
                {
                    this.topVertices[this.GetIndex(column, row)].SetNormalXYZ(0f, 0f, 1f);
                }
                else if (first.Y == second.Y && second.Y == third.Y)
                {
                    this.topVertices[this.GetIndex(column, row)].SetNormalXYZ(0f, 1f, 0f);
                }
                else if (first.X == second.X && second.X == third.X)
                {
                    this.topVertices[this.GetIndex(column, row)].SetNormalXYZ(1f, 0f, 0f);
                }
                else
                {
                    this.topVertices[this.GetIndex(column, row)].SetNormal(this.ComputeNormal(first, second, third));
                }
            }
        }

        /// <summary>
        /// Writes normals, texture coordinates and colors into the arrays, uploads all six arrays,
        /// and builds and writes the index list, so it needs every array, slot and index buffer
        /// created first.
        /// </summary>
        private void BuildIndices()
        {

            for (int column = 0; column < this.columns; column++)
            {
                for (int row = 0; row < this.rows; row++)
                {
                    this.UpdateTopVertex(column, row);
                    this.UpdateBottomVertex(column, row);
                }
            }
            this.geometry.UploadData(this.topSlot, this.topVertices);
            this.geometry.UploadData(this.bottomSlot, this.bottomVertices);
            this.indices = new int[this.indexCount];
            int position = 0;
            // Cells are emitted column by column, so cell (column, row) starts at (column * (rows
            // - 1) + row) * 6, the offset Cut uses to blank triangles. Example: rows 3 and cell
            // (1, 0) start at 12.
            for (int column = 0; column < this.columns - 1; column++)
            {
                for (int row = 0; row < this.rows - 1; row++)
                {
                    // The two triangles share the diagonal from (column, row) to (column + 1, row
                    // + 1); the first adds (column, row + 1), the second (column + 1, row).
                    this.indices[position++] = this.GetIndex(column, row);
                    this.indices[position++] = this.GetIndex(column, row + 1);
                    this.indices[position++] = this.GetIndex(column + 1, row + 1);
                    this.indices[position++] = this.GetIndex(column + 1, row + 1);
                    this.indices[position++] = this.GetIndex(column + 1, row);
                    this.indices[position++] = this.GetIndex(column, row);
                }
            }
            // Top and bottom share one layout, so the same array goes to both buffers; the partial
            // writes in RenderContent also copy from this array.
            this.topIndexBuffer.Write<int>(this.indices);
            this.bottomIndexBuffer.Write<int>(this.indices);
            this.indicesDirty = false;
            this.topDirty = false;
            this.geometry.UploadData(this.frontSlot, this.frontVertices);
            this.geometry.UploadData(this.backSlot, this.backVertices);
            this.geometry.UploadData(this.leftSlot, this.leftVertices);
            this.geometry.UploadData(this.rightSlot, this.rightVertices);
        }

        /// <summary>
        /// Uploads each flagged array once per frame and clears its flag, then binds the index
        /// buffers for top and bottom and the strip topology for the walls. Exceptions are logged
        /// and not rethrown; flags not yet cleared when one occurs stay set, so the next frame
        /// retries those uploads.
        /// </summary>
        protected override void RenderContent()
        {

            if (this.gridCreated)
            {
                if (!this.shadedWireframe)
                {
                    try
                    {
                        if (this.topDirty)
                        {
                            this.geometry.UploadNonEmpty(this.topSlot, this.topVertices);
                            this.topDirty = false;
                        }
                        if (this.bottomDirty)
                        {
                            this.geometry.UploadNonEmpty(this.bottomSlot, this.bottomVertices);
                            this.bottomDirty = false;
                        }
                        if (this.indicesDirty)
                        {
                            if (this.dirtyRange.Length > 0)
                            {
                                // Writes only the span Cut touched, with count last - first + 1;
                                // both triangles of the cell at offset 12 give the span 12..17 and
                                // six indices. The span is then reset to the empty sentinel.
                                this.topIndexBuffer.WriteRange<int>(this.dirtyRange[0], this.dirtyRange[1] - this.dirtyRange[0] + 1, this.indices);
                                this.bottomIndexBuffer.WriteRange<int>(this.dirtyRange[0], this.dirtyRange[1] - this.dirtyRange[0] + 1, this.indices);
                                this.dirtyRange[0] = int.MaxValue;
                                this.dirtyRange[1] = int.MinValue;
                            }
                            this.indicesDirty = false;
                        }
                        if (this.frontDirty)
                        {
                            this.geometry.UploadNonEmpty(this.frontSlot, this.frontVertices);
                            this.frontDirty = false;
                        }
                        if (this.backDirty)
                        {
                            this.geometry.UploadNonEmpty(this.backSlot, this.backVertices);
                            this.backDirty = false;
                        }
                        if (this.leftDirty)
                        {
                            this.geometry.UploadNonEmpty(this.leftSlot, this.leftVertices);
                            this.leftDirty = false;
                        }
                        if (this.rightDirty)
                        {
                            this.geometry.UploadNonEmpty(this.rightSlot, this.rightVertices);
                            this.rightDirty = false;
                        }
                        // With flat shading, the picture at effectIndex is bound to texture stage 0
                        // around the draw calls, and the stage is cleared after them.
                        if (this.flatShading)
                        {
                            base.viewport.Sprite2()[this.effectIndex].Draw(0);
                        }
                        this.geometry.SetElementRange(this.topSlot, this.topIndexBuffer);
                        this.geometry.SetElementRange(this.bottomSlot, this.bottomIndexBuffer);
                        // Wall vertices alternate bottom and top along the edge, so a strip over
                        // them yields two triangles per column or row step.
                        this.geometry.SetTopology(this.frontSlot, base.viewport.GetStripTopology());
                        this.geometry.SetTopology(this.backSlot, base.viewport.GetStripTopology());
                        this.geometry.SetTopology(this.leftSlot, base.viewport.GetStripTopology());
                        this.geometry.SetTopology(this.rightSlot, base.viewport.GetStripTopology());
                        if (this.flatShading)
                        {
                            base.viewport.Sprite2()[this.effectIndex].DrawWithoutTexture(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(new object[] { ex });
                    }
                }
            }
        }

        /// <summary>
        /// Applies the tool at position to the top surface inside the tool footprint plus a margin,
        /// then marks the changed arrays dirty; nothing reaches the GPU until RenderContent runs.
        /// </summary>
        protected override void Cut(Point3D position, bool notify)
        {

            if (this.shadedWireframe)
            {
                return;
            }
            SlimDX.Vector3 toolPosition = new SlimDX.Vector3((float)position.X, (float)position.Y, (float)position.Z);
            // With cutThrough and wireframe both on, the tool is placed one unit below minZ so
            // intersections can reach the floor and open holes.
            if (this.cutThrough && this.wireframe)
            {
                toolPosition.Z = (float)(this.minZ - 1.0);
            }
            // Moves the tool bounds to world XY: toolOffset is removed first, then the position is
            // added.
            Rect bounds = this.tool.GetBounds();
            bounds.Offset(-this.toolOffset.X, -this.toolOffset.Y);
            bounds.Offset(position.X, position.Y);
            // Converts the footprint to cell indices by dividing by cellSize and widens it by two
            // cells each way; the last bounds are exclusive. Example: cellSize 0.5, Left 3.2,
            // Right 4.1 gives columns 4 up to but not including 10.
            int firstColumn = (int)(bounds.Left / this.cellSize) - 2;
            int lastColumn = (int)(bounds.Right / this.cellSize) + 2;
            int firstRow = (int)(bounds.Top / this.cellSize) - 2;
            int lastRow = (int)(bounds.Bottom / this.cellSize) + 2;
            if (firstColumn < 0)
            {
                firstColumn = 0;
            }
            if (firstRow < 0)
            {
                firstRow = 0;
            }
            // Clamping to columns, the exclusive bound, still lets the loops reach the last
            // column.
            if (lastColumn >= this.columns)
            {
                lastColumn = this.columns;
            }
            if (lastRow >= this.rows)
            {
                lastRow = this.rows;
            }
            // A negative bound means the footprint lies entirely before the first column; with a
            // negative lastRow the row loops simply do not run.
            if (lastColumn < 0)
            {
                return;
            }
            bool cutThroughBottom = false;
            bool topChanged = false;
            bool frontChanged = false;
            bool backChanged = false;
            bool leftChanged = false;
            bool rightChanged = false;
            this.BeginCut();
            for (int column = firstColumn; column < lastColumn; column++)
            {
                for (int row = firstRow; row < lastRow; row++)
                {
                    SlimDX.Vector3 bottom = this.bottomVertices[this.GetIndex(column, row)].GetPosition();
                    // Intersect gets the tool position and this vertex's bottom and top; null
                    // means the tool misses it. Otherwise hit[0], hit[1] and hit[2] are read as X,
                    // Y and the new height.
                    float[] hit = this.tool.Intersect(toolPosition, bottom, this.topVertices[this.GetIndex(column, row)].GetPosition());
                    if (hit == null)
                    {
                        continue;
                    }
                    // The vertex gets the new height through ResourceDisposer and switches to the
                    // cut color.
                    this.topVertices[this.GetIndex(column, row)].ResourceDisposer(hit[2]);
                    this.topVertices[this.GetIndex(column, row)].SetPackedColor(this.cutPackedColor);
                    // The left and lower-left neighbours are refreshed too, because in
                    // UpdateTopNormal's general case (column - 1, row) uses this vertex as its
                    // second point and (column - 1, row - 1) as its third.
                    this.UpdateTopNormal(column, row);
                    this.UpdateTopNormal(column - 1, row);
                    this.UpdateTopNormal(column - 1, row - 1);
                    topChanged = true;
                    // Reaching the bottom vertex's height starts the hole pass below.
                    if (hit[2] <= bottom.Z)
                    {
                        cutThroughBottom = true;
                    }
                    // Only edge vertices have Y exactly minY or maxY; there the wall column's top
                    // vertex follows the new height. Front V = 1 - (depth - (maxZ - z)) / depth:
                    // with depth 10, maxZ 10 and z 6 it gives 0.4 and the back wall gets 0.6; at z
                    // = maxZ they give 0 and 1, the values BuildGrid set.
                    if (hit[1] == (float)this.minY)
                    {
                        this.frontVertices[2 * column + 1].ResourceDisposer(hit[2]);
                        this.frontVertices[2 * column + 1].SetTexCoordV((float)(1.0 - (this.depth - (this.maxZ - hit[2])) / this.depth));
                        frontChanged = true;
                    }
                    if (hit[1] == (float)this.maxY)
                    {
                        this.backVertices[2 * column + 1].ResourceDisposer(hit[2]);
                        this.backVertices[2 * column + 1].SetTexCoordV((float)((this.depth - (this.maxZ - hit[2])) / this.depth));
                        backChanged = true;
                    }
                    // The left and right walls follow in the same way, indexed by row and with the
                    // height stored in U.
                    if (hit[0] == (float)this.minX)
                    {
                        this.leftVertices[2 * row + 1].ResourceDisposer(hit[2]);
                        this.leftVertices[2 * row + 1].SetTexCoordU((float)(1.0 - (this.depth - (this.maxZ - hit[2])) / this.depth));
                        leftChanged = true;
                    }
                    if (hit[0] == (float)this.maxX)
                    {
                        this.rightVertices[2 * row + 1].ResourceDisposer(hit[2]);
                        this.rightVertices[2 * row + 1].SetTexCoordU((float)((this.depth - (this.maxZ - hit[2])) / this.depth));
                        rightChanged = true;
                    }
                }
                Initializer.DoEvents();
            }
            // Hole pass: the flag is reused to record whether any triangle was actually removed,
            // so indicesDirty is set only when indices changed.
            if (cutThroughBottom)
            {
                cutThroughBottom = false;
                for (int column = firstColumn; column < lastColumn; column++)
                {
                    for (int row = firstRow; row < lastRow; row++)
                    {
                        // Skips the last column and row, since cells run only to columns - 2 and
                        // rows - 2 and reading (column + 1, row + 1) there would go out of range.
                        if (column < 0 || row < 0 || column >= this.columns - 1 || row >= this.rows - 1)
                        {
                            continue;
                        }
                        // Both triangles use the diagonal corners (column, row) and (column + 1,
                        // row + 1); if either is still above the floor, neither triangle is
                        // removed.
                        if (!(this.topVertices[this.GetIndex(column, row)].Position.Z <= this.bottomVertices[this.GetIndex(column, row)].Position.Z))
                        {
                            continue;
                        }
                        if (!(this.topVertices[this.GetIndex(column + 1, row + 1)].Position.Z <= this.bottomVertices[this.GetIndex(column + 1, row + 1)].Position.Z))
                        {
                            continue;
                        }
                        // Offset of this cell's six indices, as laid out in BuildIndices.
                        int start = (column * (this.rows - 1) + row) * 6;
                        // With the third corner (column, row + 1) also at the floor, the first
                        // triangle becomes three zero indices, a degenerate triangle that covers
                        // no pixels, and the dirty span grows to include it.
                        if (this.topVertices[this.GetIndex(column, row + 1)].Position.Z <= this.bottomVertices[this.GetIndex(column, row + 1)].Position.Z)
                        {
                            if (this.dirtyRange[0] > start)
                            {
                                this.dirtyRange[0] = start;
                            }
                            if (this.dirtyRange[1] < start + 2)
                            {
                                this.dirtyRange[1] = start + 2;
                            }
                            this.indices[start] = 0;
                            this.indices[start + 1] = 0;
                            this.indices[start + 2] = 0;
                            cutThroughBottom = true;
                        }
                        // The second triangle also needs (column + 1, row) at the floor.
                        if (!(this.topVertices[this.GetIndex(column + 1, row)].Position.Z <= this.bottomVertices[this.GetIndex(column + 1, row)].Position.Z))
                        {
                            continue;
                        }
                        if (this.dirtyRange[0] > start)
                        {
                            this.dirtyRange[0] = start;
                        }
                        if (this.dirtyRange[1] < start + 5)
                        {
                            this.dirtyRange[1] = start + 5;
                        }
                        this.indices[start + 3] = 0;
                        this.indices[start + 4] = 0;
                        this.indices[start + 5] = 0;
                        cutThroughBottom = true;
                    }
                    Initializer.DoEvents();
                }
            }
            // The flags are only set here, never cleared, so changes from earlier cuts stay
            // pending until RenderContent uploads them.
            if (topChanged)
            {
                this.topDirty = true;
            }
            if (cutThroughBottom)
            {
                this.indicesDirty = true;
            }
            if (frontChanged)
            {
                this.frontDirty = true;
            }
            if (backChanged)
            {
                this.backDirty = true;
            }
            if (leftChanged)
            {
                this.leftDirty = true;
            }
            if (rightChanged)
            {
                this.rightDirty = true;
            }
        }

        protected override void InvalidateContent()
        {

            if (!this.shadedWireframe)
            {
                // Marks the whole range, from 0 to indexCount - 1, for rewriting on the next
                // frame.
                this.dirtyRange[0] = 0;
                this.dirtyRange[1] = this.indexCount - 1;
                this.indicesDirty = true;
            }
            base.InvalidateContent();
        }

        /// <summary>
        /// Proceeds only when key2 XOR key1 is 127; bool.Parse accepts "True" or "False" in any
        /// letter case with surrounding white space, and throws FormatException on other text and
        /// ArgumentNullException on null.
        /// </summary>
        internal static bool ParseBoolSetting(string value, int key1, int key2)
        {
            while ((key2 ^ key1) != 127)
            {
            }
            return bool.Parse(value);
        }

        /// <summary>
        /// Proceeds only when key2 XOR key1 is 82, then returns the decorator's Child, which may be
        /// null.
        /// </summary>
        internal static UIElement GetChild(Decorator decorator, int key1, int key2)
        {
            while ((key2 ^ key1) != 82)
            {
            }
            return decorator.Child;
        }

        /// <summary>
        /// Proceeds only when key2 XOR key1 is 82; Environment.TickCount is the milliseconds since
        /// system start as an int, which wraps around.
        /// </summary>
        internal static int ReadTickCount(int key1, int key2)
        {
            while ((key2 ^ key1) != 82)
            {
            }
            return Environment.TickCount;
        }

        /// <summary>
        /// The XOR of the two keys selects one of fourteen named colors, from 82 for Black through
        /// 95 for BlueViolet.
        /// </summary>
        internal static Color PickNamedColor(int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 82:
                        return Colors.Black;
                    case 83:
                        return Colors.DarkGray;
                    case 84:
                        return Colors.DarkRed;
                    case 85:
                        return Colors.Firebrick;
                    case 86:
                        return Colors.LightSalmon;
                    case 87:
                        return Colors.Sienna;
                    case 88:
                        return Colors.SandyBrown;
                    case 89:
                        return Colors.Tan;
                    case 90:
                        return Colors.BlanchedAlmond;
                    case 91:
                        return Colors.Moccasin;
                    case 92:
                        return Colors.Olive;
                    case 93:
                        return Colors.LightGreen;
                    case 94:
                        return Colors.DarkBlue;
                    case 95:
                        return Colors.BlueViolet;
                }
            }
        }

        /// <summary>
        /// Proceeds only when key2 XOR key1 is 111, then assigns brush as the shape's Fill.
        /// </summary>
        internal static void ApplyFill(System.Windows.Shapes.Shape shape, System.Windows.Media.Brush brush, int key1, int key2)
        {
            while ((key2 ^ key1) != 111)
            {
            }
            shape.Fill = brush;
        }
    }
}
