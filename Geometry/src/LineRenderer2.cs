/*
 * Gathers line segments as point pairs and uploads them as one yellow vertex buffer in the
 * GeometryManager, creating adorners for some segments. AddLine queues pairs, and Upload must run
 * before Draw does anything. Draw then applies the device's line topology and, while enabled,
 * measures the adorners. Reset releases the buffer and adorners but keeps the queued pairs, which
 * only ClearAll also drops. A few static helpers return one property or conversion of their first
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class LineRenderer2
    {
        GeometryManager cad;
        BufferSlot finishedLine;
        /// <summary>
        /// Adorners built during Upload; RemoveLines disposes and clears them.
        /// </summary>
        List<LineAdorner> points = new List<LineAdorner>();
        /// <summary>
        /// Queued segments, each a two-element array of start and end point.
        /// </summary>
        List<Point3D[]> streamLinePoints = new List<Point3D[]>();
        /// <summary>
        /// Set only after the vertex buffer has been uploaded; Draw is idle while it is false.
        /// </summary>
        bool finished = false;
        bool refresh = false;
        Color lineColor;
        /// <summary>
        /// Defaults to false, so nothing draws until IsVisible is set.
        /// </summary>
        bool visible;

        public bool IsEnabled
        {
            set { refresh = value; }
        }

        public bool IsVisible
        {
            set { visible = value; }
        }

        public LineRenderer2(GeometryManager cad)
        {
            this.cad = cad;            
            this.refresh = true;
        }
        
        public void Reset()
        {
            RemoveLines();
        }

        void RemoveLines()
        {
            // Cleared before the null check so that Draw stops even without a manager.
            finished = false;

            if (this.cad == null)
                return;

            this.cad.ReleaseSegment(finishedLine);

            foreach (LineAdorner l in points)
                l.Dispose();
            
            points.Clear();            
        }

        void AddActiveLine(Point3D p0, Point3D p1)
        {
            // An adorner is created only when ArePointsEqual returns true for the pair; it spans
            // PointMath.Combine of the endpoints to p1.
            if (ScriptEditorControl.ArePointsEqual(p0, p1, 73, 36))
            {
                points.Add(new LineAdorner(
                                PointMath.Combine(p0, p1),
                                p1,
                                lineColor, 
                                this.cad
                           )
                          );
            }
        }

        public void ClearAll()
        {
            RemoveLines();
            streamLinePoints.Clear();                        
        }

        public void AddLine(Point3D point1, Point3D point2)
        {
            streamLinePoints.Add( new Point3D[]{ point1, point2 } );
        }

        public void Upload()
        {
            finished = false;

            // With no segments, finished stays false and no buffer is created.
            if (streamLinePoints.Count <= 0)
                return;

            lineColor = Color.FromArgb(255, 255, 255, 0);

            // Two vertices per segment: three pairs give six entries, written at indices 0 to 5 in
            // queue order.
            ColoredVertex[] cPointList = new ColoredVertex[streamLinePoints.Count * 2];

            int index = 0;

            for(int i = 0; i < streamLinePoints.Count; i++) {
                AddActiveLine( streamLinePoints[i][0], streamLinePoints[i][1] );
                cPointList[index++] = new ColoredVertex(streamLinePoints[i][0], lineColor);
                cPointList[index++] = new ColoredVertex(streamLinePoints[i][1], lineColor);
            }
               
            finishedLine = cad.CreateVertexSegment(cPointList.Length,
                                                   cad.Device().GetVertexFormat(),
                                                   true);
           
            cad.UploadData<ColoredVertex>(finishedLine, cPointList);
            // Set only after the upload returns, so a failing upload leaves Draw disabled.
            finished = true;
        }

        public void Draw()
        {
            if (!finished || !visible)
                return;

            cad.SetTopology(finishedLine, cad.Device().GetLineTopology());

            // refresh starts true and is changed through IsEnabled; when it is false, the adorners
            // are not measured.
            if (refresh)
            {
                foreach (LineAdorner l in points)
                    l.Measure();
            }
        }

        internal static bool HasScriptError(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Error;
        }

        internal static byte[] IntToBytes(int value, int key1, int key2)
        {
            return BitConverter.GetBytes(value);
        }

        internal static bool IsPortOpen(System.IO.Ports.SerialPort port, int key1, int key2)
        {
            return port.IsOpen;
        }

        internal static DateTime GetLastWriteTime(System.IO.FileSystemInfo info, int key1, int key2)
        {
            return info.LastWriteTime;
        }

        internal static System.Drawing.Printing.PrinterSettings GetPrinterSettings(System.Windows.Forms.PrintDialog dialog, int key1, int key2)
        {
            return dialog.PrinterSettings;
        }
    }
}
