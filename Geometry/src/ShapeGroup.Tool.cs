/*
 * Builds copies of the owner's selected nodes transformed through a line node, then renders them
 * or hands out clones. Attach, run while Finished is true, replaces the shared items list that
 * Update and GetChildren read. Four static helpers each wrap one framework call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;
using System.Drawing;
using System.IO;

namespace Geometry
{
    /// <summary>基準線に対して選択図形を変換した図形群を扱うクラス。</summary>
    public class ShapeGroup : ShapeBase
    {
        /// <summary>
        /// Owned copies; Attach disposes each before rebuilding.
        /// </summary>
        private System.Collections.Generic.List<PathNode> items;

        /// <summary>新しいインスタンスを初期化します。</summary>
        public ShapeGroup(CurvePathBuilder owner, BufferManager context)
            : base(owner, context)
        {
            this.items = new System.Collections.Generic.List<PathNode>();
        }

        /// <summary>基準線をもとに図形群を更新します。</summary>
        public override void Attach(PathNode node)
        {
            // When Finished is false nothing changes, so earlier items and Active remain.
            if (Finished == true)
            {
                // Active stays false unless a line node arrives, so a null or non-line node leaves
                // an empty, inactive group.
                Active = false;

                foreach (PathNode a in this.items)
                    a.Dispose();    //以前のデータを破棄
                this.items.Clear();

                if (node != null && node.GetAnchor() == ShapeKind.Line)
                {
                    SlopeLine b = new SlopeLine(node.GetMinPoint(), node.GetMaxPoint());

                    // One transformed clone per selected node; an empty selection yields an empty
                    // but active group.
                    foreach (PathNode c in base.Owner.GetSelectedNodes())
                        this.items.Add(c.CloneWithTransform(b, false));

                    Active = true;
                }
            }
        }

        /// <summary>図形群を複製して返します。</summary>
        /// <returns>複製した図形群。</returns>
        public override List<PathNode> GetChildren()
        {
            List<PathNode> result = new List<PathNode>();

            // Clones keep callers from holding items that the next Attach disposes.
            foreach (PathNode item in this.items)
                result.Add((PathNode)item.Clone());

            return result;
        }

        /// <summary>図形群を描画します。</summary>
        public override void Update()
        {
            foreach (PathNode item in this.items)
                item.Render();
        }

        internal static string FormatShort(ref short value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        internal static void SetContent(System.Windows.Controls.ContentControl control, object content, int key1, int key2)
        {
            control.Content = content;
        }

        internal static void AddPrintHandler(System.Drawing.Printing.PrintDocument document, System.Drawing.Printing.PrintPageEventHandler handler, int key1, int key2)
        {
            document.PrintPage += handler;
        }

        internal static PdfSharp.Drawing.XUnit ToInchUnit(double value, int key1, int key2)
        {
            return PdfSharp.Drawing.XUnit.FromInch(value);
        }
    }
}
