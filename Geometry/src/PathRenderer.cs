/*
 * Collects line segments as point pairs and, on upload, turns them into one colored line-list
 * vertex buffer plus one direction arrow per segment, then draws them on request. Callers add
 * segments with AddPoints, build the geometry with UploadSegments and call Render each frame.
 * UploadSegments and Release both go through ClearModels, which frees the previous mesh and arrows
 * and resets the uploaded flag. Render draws only after a successful upload and only while visible
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using System.Windows;
using System.Windows.Media;
using System.IO;

namespace Geometry
{
    public class PathRenderer
    {
        /// <summary>
        /// Allocates, fills and draws the vertex buffer; when it is null, ClearModels returns
        /// before releasing anything.
        /// </summary>
        private BufferManager bufferManager;
        private BufferSlice staticMesh;//静态几何体模型
        private List<ArrowShape> arrows;//动态几何体模型

        //暂存CadPoplyline的点
        private List<Point3D[]> segments;

        /// <summary>
        /// Set only after UploadSegments fills the buffer and reset by every ClearModels call, so
        /// Render draws nothing between a clear and the next upload.
        /// </summary>
        private bool isUploaded;//用于判断几何体是否已经更新，true是已更新，无需再次更新

        private bool showArrows;//是否显示动态模型
        private Color color;//几何体颜色
        /// <summary>
        /// Starts false, so nothing is drawn until SetVisible(true) is called.
        /// </summary>
        private bool visible;//是否显示模型
        /// <summary>
        /// Toggles only the arrows; the line mesh still draws while visible.
        /// </summary>
        public void SetAutoRefresh(bool value)
        {
            this.showArrows = value;
        }

        public void SetVisible(bool value)
        {
            this.visible = value;
        }

        [System.Security.SecuritySafeCritical]
        static PathRenderer()
        {
            // Runs once, before any instance is created or static member is used, ahead of the
            // DecodeString3 call in UploadSegments.
            StringDecoder.Initialize();
        }

        public PathRenderer(BufferManager bufferManager)
        {
            this.bufferManager = bufferManager;
            this.arrows = new List<ArrowShape>();
            this.segments = new List<Point3D[]>();
            this.showArrows = true;
        }

        public void Release()
        {
            this.ClearModels();
        }

        /// <summary>
        /// 清空静态和动态模型
        /// </summary>
        private void ClearModels()
        {
            this.isUploaded = false;
            if (this.bufferManager == null)
            {
                return;
            }
            this.bufferManager.ReleaseMesh(this.staticMesh);
            this.staticMesh = default(BufferSlice);
            foreach (ArrowShape arrow in this.arrows)
            {
                arrow.Dispose();
            }
            this.arrows.Clear();
        }

        /// <summary>
        /// 在线段中点添加方向箭头，放入arrows集合
        /// </summary>
        private void AddArrow(Point3D start, Point3D end)
        {
            // The arrow sits at the segment midpoint, aimed at end, in the color that
            // UploadSegments sets before calling this; it is added only when PointsDiffer returns
            // true.
            if (ItemEditorWindow.PointsDiffer(start, end, 226, 150))
            {
                this.arrows.Add(new ArrowShape(Point3DExtensions.Midpoint(start, end), end, this.color, this.bufferManager));
            }
        }

        /// <summary>
        /// 清空模型和线段
        /// </summary>
        public void ResetAll()
        {
            this.ClearModels();
            // Release keeps the segments, so a later UploadSegments can rebuild the same geometry;
            // this also drops them.
            this.segments.Clear();
        }

        /// <summary>
        /// 添加线段start，end
        /// </summary>
        public void AddPoints(Point3D start, Point3D end)
        {
            // Nothing reaches the GPU here; the stored pair waits for UploadSegments.
            this.segments.Add(new Point3D[]{start,end});
        }

        /// <summary>
        /// 更新静态几何体
        /// </summary>
        public void UploadSegments()
        {
            // With zero segments this leaves nothing uploaded and isUploaded false.
            this.ClearModels();
            if (this.segments.Count > 0)
            {
                // The color is read again on every upload, falling back to the default.
                this.color = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString3(1596659355), OperationList.GetDefaultColor(317, 322));

                int index = 0;
                // Two vertices per segment: three segments give six vertices, paired 0-1, 2-3 and
                // 4-5, which line-list mode draws as three separate lines.
                ColoredVertex[] array = new ColoredVertex[this.segments.Count * 2];
                for (int i = 0; i < this.segments.Count; i++)
                {
                    array[index++] = new ColoredVertex(this.segments[i][0], this.color);
                    array[index++] = new ColoredVertex(this.segments[i][1], this.color);

                    // Previous arrows were cleared by ClearModels at the start of UploadSegments.
                    this.AddArrow(this.segments[i][0], this.segments[i][1]);
                }
                // The previous staticMesh was released by ClearModels at the start of UploadSegments.
                this.staticMesh = this.bufferManager.AllocateMesh(array.Length, this.bufferManager.Device2().GetVertexStride(), true);
                this.bufferManager.UploadData<ColoredVertex>(this.staticMesh, array);
                this.isUploaded = true;
            }
        }

        /// <summary>
        /// 渲染场景
        /// </summary>
        public void Render()
        {
            if (this.isUploaded)
            {
                if (this.visible)
                {
                    // Draws the uploaded vertices in line-list mode.
                    this.bufferManager.SetIndexData(this.staticMesh, this.bufferManager.Device2().GetLineListMode());
                    if (this.showArrows)
                    {
                        foreach (ArrowShape arrow in this.arrows)
                        {
                            arrow.Draw();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rotates the graphics by angle b; c and d are not read.
        /// </summary>
        internal static void ApplyRotation(XGraphics a,double b,int c,int d)
        {
            a.RotateTransform(b);
        }

        internal static void SetMargin(FrameworkElement a,Thickness b,int c,int d)
        {
            a.Margin=b;
        }

        internal static void WriteText(TextWriter a,string b,int c,int d)
        {
            a.Write(b);
            return;
        }

        internal static short ConvertByteToShort(byte a,int c,int d)
        {
            return System.Convert.ToInt16(a);
        }
    }
}
