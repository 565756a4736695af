/*
 * Builds a single connector shape from points collected through PathRendererBase, using a
 * two-entry mesh allocated at construction. SplitStroke copies every collected point into one
 * ConnectorShape, then fills and hosts it using the given layer. The static constructor
 * initializes StringDecoder before any member runs. The static helpers each return one value read
 * from, or computed on, their first argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.IO;
using TORVITRO.Script;
using TORVITRO;
using System.Drawing.Printing;
using System.Security;
using System.Windows.Media;
using System.Windows;
namespace Geometry
{
    public class GeometryBuilder : PathRendererBase
    {
        public GeometryBuilder(BufferManager bufferManager) : base(bufferManager)
        {
            // The mesh is sized for 2 entries, with the vertex stride taken from the device.
            options = bufferManager.AllocateMesh(2, bufferManager.Device2().GetVertexStride(), false);
            isSealed = false; 
            pointCount = 1;
        }
        public override void AddPoint(System.Windows.Media.Media3D.Point3D point, PathNode node)
        {
            base.AddPoint(point, node);
            // Runs after the base stores the point, so every added point leaves the builder
            // finished.
            isFinished = true; 
        }
        public override List<PathNode> SplitStroke(Layer3 layer)
        {
            // The list always holds exactly one shape, so the stroke is never split into several
            // pieces.
            List<PathNode> list = new List<PathNode>();
            ConnectorShape entite = new ConnectorShape(StringDecoder.DecodeString3(1596659218), context, true);
            entite.GetPointSet().AddRange(points);
            entite.SetFillColor(layer.FillColor);
            // Fill colour is set before Finish, and the canvas host is applied after it.
            entite.Finish();
            entite.ApplyHostCanvas(layer);
            list.Add(entite);
            return list;
        }
        [SecuritySafeCritical]
        static GeometryBuilder()
        {
            StringDecoder.Initialize();
        }
        internal static int ComputeAbsolute(int value, int key1, int key2)
        {
            // Math.Abs throws OverflowException for int.MinValue.
            return Math.Abs(value);
        }
        internal static string FormatDouble(ref double value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }
        internal static int GetSeconds(ref TimeSpan span, int key1, int key2)
        {
            // Returns only the seconds component, not the total, so a 90-second span gives 30.
            return span.Seconds;
        }
        internal static string GetHeader(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Entete;
        }
        internal static string GetOldFullPath(RenamedEventArgs args, int key1, int key2)
        {
            return args.OldFullPath;
        }
        internal static FontFamily GetControlFontFamily(System.Windows.Controls.Control control, int key1, int key2)
        {
            return control.FontFamily;
        }
        internal static PrinterSettings GetPrinterSettings(System.Windows.Forms.PrintDialog dialog, int key1, int key2)
        {
            return dialog.PrinterSettings;
        }
    }
}
