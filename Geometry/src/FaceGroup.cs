/*
 * Holds a list of Edge2 items that each supply three points and a normal, and turns them into
 * coloured vertices in a buffer owned by a VertexBufferManager. Bind attaches the manager,
 * BuildVertices allocates or overwrites the buffer, and Transform, Color changes and SyncWithOwner
 * later update or draw that same buffer. 3D bounds are cached and cleared whenever geometry
 * changes. GroupExtensions adds list-level helpers: tagged binary save and load, item totals, and
 * ray hit testing that chains the hits into contours.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
        /// <summary>
        /// Each item adds three vertices to the buffer, so a group of Count items needs Count * 3
        /// buffer entries.
        /// </summary>
        public class FaceGroup : List<Edge2>
        {
                private VertexBufferManager shDiffuse;
                private BufferManager bufferManager;
                private ResourceHandle dataBuffer;

                private System.Windows.Media.Color col;
                /// <summary>
                /// OnColorChanged runs only when the new colour differs, so setting the same colour
                /// does not rewrite the buffer.
                /// </summary>
                public System.Windows.Media.Color Color { get => col; set { if (col != value) { col = value; OnColorChanged(); } } }

                /// <summary>
                /// Exposes the draw ID taken from ModelBase when the group is built, or the value
                /// loaded by ReadFrom.
                /// </summary>
                public long Timestamp { get { return drawID; } }
                public bool IsVisible { set { bVisible = value; } }
                public bool IsDirty { set { bDirty = value; } }

                private Rect3D _bounding;
                private System.Windows.Rect _bounding2D;
                private long drawID;
                private bool bVisible, bDirty;

                /// <summary>
                /// A new group starts yellow, visible, not dirty, with empty bounds, no bound
                /// manager and a fresh draw ID.
                /// </summary>
                public FaceGroup()
                {
                        col = Colors.Yellow;
                        _bounding = Rect3D.Empty;
                        _bounding2D = System.Windows.Rect.Empty;
                        drawID = ModelBase.GetNextDrawID();
                        bVisible = true;
                        bDirty = false;
                }

                /// <summary>
                /// ResetBounds runs before the fields are replaced, so the mesh is removed from the
                /// previously bound manager rather than the new one.
                /// </summary>
                public void Bind(VertexBufferManager shDiffuse, BufferManager bufferManager)
                {
                        ResetBounds();
                        dataBuffer.Reset();

                        this.shDiffuse = shDiffuse;
                        this.bufferManager = bufferManager;
                }

                public void ResetBounds()
                {
                        if (shDiffuse != null)
                                shDiffuse.RemoveMesh(dataBuffer);

                        _bounding = Rect3D.Empty;
                        _bounding2D = System.Windows.Rect.Empty;
                }

                /// <summary>
                /// Copies colour, cached bounds, flags and a clone of every item, but not the
                /// buffer or managers, so the copy stays unbound until Bind is called. Because it
                /// goes through the constructor, the copy also gets a new draw ID.
                /// </summary>
                public FaceGroup Clone()
                {
                        FaceGroup ret = new FaceGroup();
                        ret.col = col;
                        ret._bounding = _bounding;
                        ret._bounding2D = _bounding2D;
                        ret.bVisible = bVisible;
                        ret.bDirty = bDirty;

                        foreach (Edge2 v in this)
                                ret.Add(v.Clone());

                        return ret;
                }

                public void RefreshItems()
                {
                        foreach (Edge2 f in this)
                                f.Refresh();
                }

                /// <summary>
                /// A buffer with no remaining entries has not been built yet, so there is nothing
                /// to recolour.
                /// </summary>
                private void OnColorChanged()
                {
                        if (dataBuffer.Remaining <= 0)
                                return;

                        shDiffuse.FillColor(dataBuffer, col);
                }

                /// <summary>
                /// Reuses the current buffer when its size matches exactly, otherwise frees it and
                /// allocates a new one. For example, 4 items give 12 vertices: if Remaining is 12
                /// the data is overwritten in place, and any other size rebuilds the mesh.
                /// </summary>
                public void BuildVertices()
                {
                        if (Count <= 0)
                                return;

                        // Deciding this before the buffer is touched lets a reused buffer keep its
                        // handle. A size mismatch removes the old mesh through ResetBounds.
                        bool bUpdate = dataBuffer.Remaining == Count * 3;
                        if (!bUpdate)
                                ResetBounds();

                        // Write Buffer
                        int j = 0;
                        ColoredLine[] tmpData = new ColoredLine[Count * 3];

                        // Every vertex of an item shares that item's single normal and the group
                        // colour.
                        for (int i = 0; i < Count; i++)
                        {
                                tmpData[j++] = new ColoredLine(this[i].GetPoint1(), this[i].GetNormal(), col);
                                tmpData[j++] = new ColoredLine(this[i].GetPoint2(), this[i].GetNormal(), col);
                                tmpData[j++] = new ColoredLine(this[i].GetPoint3(), this[i].GetNormal(), col);
                        }

                        if (bUpdate)
                        {
                                shDiffuse.SetIndexData(dataBuffer, tmpData);
                                return;
                        }

                        if (tmpData.Length <= 1)
                                return;

                        // The new handle replaces dataBuffer, and later SetIndexData, FillColor
                        // and SetIndexRange calls act on it.
                        dataBuffer = shDiffuse.CreateFanMesh(tmpData.Length, shDiffuse.Context.GetVertexFormat(), true);
                        shDiffuse.SetVertexData(dataBuffer, tmpData);
                }

                /// <summary>
                /// Draws only when a manager is bound, the group is visible and a buffer has been
                /// built. The draw mode is read from the manager's context on each call.
                /// </summary>
                public void SyncWithOwner()
                {
                        if (shDiffuse == null)
                                return;

                        if (!bVisible)
                                return;

                        if (dataBuffer.Remaining <= 0)
                                return;

                        shDiffuse.SetIndexRange(dataBuffer, shDiffuse.Context.GetDrawMode());
                }

                /// <summary>
                /// An empty group returns a default Rect3D rather than Rect3D.Empty. A non-empty
                /// cached value is returned as is, so any change to the items must clear _bounding
                /// first.
                /// </summary>
                public Rect3D GetBounds3D()
                {
                        if (Count == 0)
                                return new Rect3D();

                        if (!_bounding.IsEmpty)
                                return _bounding;

                        _bounding = this[0].Bounding();
                        // Rect3D is a struct, so Union grows the cached field in place.
                        for (int i = 1; i < Count; i++)
                                _bounding.Union(this[i].Bounding());

                        return _bounding;
                }

                /// <summary>
                /// Clears both cached bounds and has each item recompute its own, so the next
                /// GetBounds3D call rebuilds the union from fresh values.
                /// </summary>
                public void RecalculateBounds()
                {
                        _bounding2D = System.Windows.Rect.Empty;
                        _bounding = Rect3D.Empty;

                        foreach (Edge2 f in this)
                                f.ReCalcBounding();
                }

                /// <summary>
                /// Rewrites vertex positions in the existing buffer without reallocating it, using
                /// the same three-vertex layout as BuildVertices.
                /// </summary>
                private void OnMove()
                {
                        if (dataBuffer.Remaining <= 0)
                                return;

                        // Write Buffer
                        int j = 0;
                        ColoredLine[] tmpData = new ColoredLine[Count * 3];

                        for (int i = 0; i < Count; i++)
                        {
                                tmpData[j++] = new ColoredLine(this[i].GetPoint1(), this[i].GetNormal(), col);
                                tmpData[j++] = new ColoredLine(this[i].GetPoint2(), this[i].GetNormal(), col);
                                tmpData[j++] = new ColoredLine(this[i].GetPoint3(), this[i].GetNormal(), col);
                        }

                        shDiffuse.SetIndexData(dataBuffer, tmpData);
                }

                /// <summary>
                /// Applies the view matrix to every item, then drops the cached bounds, which would
                /// otherwise describe the old positions.
                /// </summary>
                public void Transform(Matrix3D matView)
                {
                        foreach (Edge2 f in this)
                                f.OnViewTransformation(matView);

                        _bounding = Rect3D.Empty;
                        _bounding2D = System.Windows.Rect.Empty;

                        // Without a bound manager there is no buffer to update, so only the items
                        // themselves change.
                        if (shDiffuse != null)
                                OnMove();
                }

                /// <summary>
                /// Reads tag strings until ENDFACE. Tags other than COLOR, DRAWID and VECSIZE are
                /// ignored and their payload is not read. VECSIZE appends items to any already in
                /// the list rather than replacing them.
                /// </summary>
                public void ReadFrom(BinaryReader fs)
                {
                        string strTag = fs.ReadString();
                        while (strTag != "ENDFACE")
                        {
                                if (strTag != null)
                                {
                                        if (strTag == "COLOR")
                                        {
                                                col = fs.ReadColor();
                                        }
                                        else if (strTag == "DRAWID")
                                        {
                                                drawID = fs.ReadInt64();
                                        }
                                        else if (strTag == "VECSIZE")
                                        {
                                                // The count is followed directly by that many
                                                // serialized items.
                                                int count = fs.ReadInt32();
                                                for (int i = 0; i < count; i++)
                                                {
                                                        Edge2 triangle = new Edge2();
                                                        triangle.Read(fs);
                                                        Add(triangle);
                                                }
                                        }
                                }

                                strTag = fs.ReadString();
                        }
                }

                /// <summary>
                /// Writes COLOR, DRAWID and VECSIZE followed by the items, then the ENDFACE marker
                /// that ends the ReadFrom loop.
                /// </summary>
                public void WriteTo(BinaryWriter fs)
                {
                        // Write Face Color
                        fs.WriteNamedColor("COLOR", col);

                        // Write Draw ID
                        fs.WriteNamedLong("DRAWID", drawID);
                        
                        // Write Vectors
                        fs.WriteNamedInt("VECSIZE", Count);

                        foreach (Edge2 v in this)
                                v.Write(fs);

                        fs.Write("ENDFACE");
                }
        }

        public static class GroupExtensions
        {

                /// <summary>
                /// Totals the item count across all groups. An empty list gives 0.
                /// </summary>
                public static int SumItemCounts(this List<FaceGroup> fceList)
                {
                        int ret = 0;
                        foreach (FaceGroup fce in fceList)
                                ret += fce.Count;

                        return ret;
                }

                /// <summary>
                /// Reads an Int32 group count followed by that many tagged groups, which is the
                /// layout WriteGroups produces.
                /// </summary>
                public static List<FaceGroup> ReadGroups(this BinaryReader fs)
                {
                        List<FaceGroup> lst = new List<FaceGroup>();

                        int count = fs.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                                FaceGroup f = new FaceGroup();
                                f.ReadFrom(fs);
                                lst.Add(f);
                        }

                        return lst;
                }

                /// <summary>
                /// The count goes first so that ReadGroups knows how many groups to read.
                /// </summary>
                public static void WriteGroups(this BinaryWriter fs, List<FaceGroup> lst)
                {
                        fs.Write(lst.Count);

                        foreach (FaceGroup f in lst)
                        {
                                f.WriteTo(fs);
                        }
                }

                /// <summary>
                /// Prefixes the groups with a name string. ReadGroups does not read this name, so
                /// the caller must read it before calling ReadGroups.
                /// </summary>
                public static void WriteNamedGroups(this BinaryWriter fs, string strName, List<FaceGroup> lstFaces)
                {
                        fs.Write(strName);
                        WriteGroups(fs, lstFaces);
                }

                /// <summary>
                /// Casts a ray from pt along vec against every item in every group. Each item that
                /// returns at least two crossing points adds one ArcEdge between the first two. All
                /// edges are gathered in one Contour, which ChainEdges turns into the returned
                /// list.
                /// </summary>
                public static List<Contour> HitTestGroups(this List<FaceGroup> e, Point3D pt, Vector3D vec)
                {
                        Contour vecArray = new Contour();

                        foreach (FaceGroup fce in e)
                        {
                                foreach (Edge2 pip in fce)
                                {
                                        // The ray length comes from VectorMath.GetRayLength(vec),
                                        // so it is recomputed for every item.
                                        Point3D[] crossPoints = pip.Intersect(pt, vec, VectorMath.GetRayLength(vec), true);
                                        if (crossPoints != null && crossPoints.Length > 1)
                                                vecArray.Add(new ArcEdge(crossPoints[0], crossPoints[1], null));
                                }
                        }

                        return vecArray.ChainEdges();
                }
        }
}
