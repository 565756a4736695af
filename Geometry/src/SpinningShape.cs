using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;
using System.Drawing;
using System.IO;

namespace Geometry
{
    // SpinningShape and PromptShape stood in ShapeGroup.Tool.cs beside the other version's ShapeGroup tool,
    // which clashes with version A's ShapeGroup and stays out of the build; these two are used by the
    // kept CameraController and helpers, so they stand here.
    /// <summary>選択図形を中心点の周りに回転させる操作を扱うクラス。</summary>
    public class SpinningShape : ShapeBase
    {
        private System.Collections.Generic.List<PathNode> previewItems;
        private System.Collections.Generic.List<PathNode> sourceItems;
        private System.Windows.Media.Media3D.Point3D center;
        private bool waitingForCenter;
        private PathSampler guide;
        private TextRendererBase textRenderer;
        private double angle;
        private System.Windows.Media.Media3D.Point3D labelPosition;

        /// <summary>カーソルの向いている方向と X 軸のなす角度を取り出します。</summary>
        public new double IsActive()
        {
            return angle;
        }

        /// <summary>角度を設定します。</summary>
        /// <param name="val">設定する値。</param>
        public void SetAngle(double val)
        {
            angle = val;
        }

        /// <summary>The angle under the name the rotate input sets it by.</summary>
        public void SetRotation(double val)
        {
            SetAngle(val);
        }

        public SpinningShape(CurvePathBuilder owner, BufferManager context)
            : base(owner, context)
        {
            previewItems = new System.Collections.Generic.List<PathNode>();
            sourceItems = new System.Collections.Generic.List<PathNode>();

            waitingForCenter = true;

            guide = new PathSampler(context);
            guide.SetColor(OperationList.GetGuideColor(949, 971));

            textRenderer = context.Device2().CreateTextRenderer(new System.Drawing.Font(StringDecoder.DecodeString4(978986952), 8.0f));
        }

        /// <summary>使用したリソースを解放します。</summary>
        public override void Dispose()
        {
            textRenderer.Dispose();
        }

        /// <summary>元の図形を回転させ、プレビューをクリアします。</summary>
        /// <returns>空のリスト。</returns>
        public override List<PathNode> GetChildren()
        {
            // Rotates the original selection by the same -angle used for the preview, so the
            // result matches what was drawn. Nothing new is returned because the shapes are
            // changed in place.
            Owner.RotateItems(this.sourceItems, center, -angle);

            foreach (PathNode item in this.previewItems)
                item.Dispose();
            this.previewItems.Clear();

            return new List<PathNode>();
        }

        /// <summary>プレビューと角度を描画します。</summary>
        public override void Update()
        {
            if (waitingForCenter == false)
            {
                guide.ValidateBounds();

                // The label shows 360 minus the bearing, rounded to 2 digits. A bearing of 90
                // shows as 270, matching the -angle used for rotation.
                double shown = TORVITRO.Motion.MotionScript.RoundValue(360.0 - angle, 2, 757, 693);
                textRenderer.DrawText(PageEnumerator.JoinText(shown.ToString(), StringDecoder.DecryptString4(1188681481), 276, 284), StrokeRenderer.SelectNamedColor(288, 275), labelPosition);
            }

            foreach (PathNode item in this.previewItems)
                item.Render();
        }

        /// <summary>回転の中心を設定します。</summary>
        /// <param name="pos">クリックした座標。</param>
        /// <returns>常に false を返します。</returns>
        public override bool HitTest(Point3D pos)
        {
            // Clicks before Complete are ignored, so the centre can only be picked once the
            // selection has been captured.
            if (Finished == false)
                return false;

            // Only the first click after Reset sets the centre; later clicks leave it unchanged
            // until Reset runs again.
            if (waitingForCenter)
            {
                this.center = pos;
                waitingForCenter = false;
            }

            return false;
        }

        /// <summary>カーソル位置に合わせて図形を回転させます。</summary>
        /// <param name="pos">カーソルの座標。</param>
        /// <param name="screenPos">画面上の座標。</param>
        /// <returns>基本クラスの結果を返します。</returns>
        public override bool Drag(Point3D pos, Point3D screenPos)
        {
            if (waitingForCenter == false)
            {
                // The label is offset 5 units right and down from the cursor in screen space so
                // the text does not sit under the pointer.
                labelPosition = new Point3D(
                    ScriptPanel2.ReadPointX(ref screenPos, 275, 310) + 5.0,
                    PropertyEditorWindow.ReadPointY(ref screenPos, 552, 536) + 5.0,
                    0.0);

                angle = Point3DExtensions.Bearing(this.center, pos);

                // Old preview copies are disposed and dropped before being rebuilt on each move.
                foreach (PathNode item in this.previewItems)
                    item.Dispose();
                this.previewItems.Clear();

                foreach (PathNode source in this.sourceItems)
                {
                    PathNode copy = (PathNode)source.Clone();
                    // The preview clones are detached from their parents so that rotating them
                    // cannot touch the shapes in the drawing.
                    copy.SetPendingParent(null);
                    copy.SetParent(null);
                    this.previewItems.Add(copy);
                }

                // Rotation always starts from the untouched sources, so the angle is absolute, not
                // added to the last drag.
                Owner.RotateItems(this.previewItems, center, -angle);

                guide.SetEndpoints(center, pos);

                Active = true;
                Dirty = true;
            }

            return base.Drag(pos, screenPos);
        }

        /// <summary>図形操作状態を解除します。</summary>
        public override void Reset()
        {
            // Back to waiting for a centre; the next click after Complete picks a new one.
            waitingForCenter = true;
            Dirty = false;

            foreach (PathNode item in this.previewItems)
                item.Dispose();

            this.previewItems.Clear();
            this.sourceItems.Clear();

            base.Reset();
        }

        /// <summary>新たに図形を作成するのに必要な情報が揃ったとき呼び出されます。</summary>
        public override void Complete()
        {
            base.Complete();

            // The selection is captured once at Complete. Calling Complete again without Reset
            // appends the same nodes a second time.
            this.sourceItems.AddRange(Owner.GetSelectedNodes());
        }


        /// <summary>情報を返します。</summary>
        public override Hit CreateInfo()
        {
            if (waitingForCenter == true)
                return null;

            Hit info = new Hit();

            info.Text = DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681480));
            info.Enabled = true;
            info.Value = 0;

            return info;
        }

        /// <summary>指定した位置の情報を返します。</summary>
        /// <param name="pos">対象の座標。</param>
        /// <param name="node">対象の図形。</param>
        /// <returns>情報。中心が未設定の場合は null。</returns>
        public override Hit CreateInfoAt(Point3D pos, PathNode node)
        {
            if (waitingForCenter == true)
                return null;

            Hit info = new Hit();
            info.Text = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822779));
            info.Enabled = true;
            // Same 360-minus-bearing value that Update draws, but unrounded.
            info.Value = 360.0 - angle;

            return info;
        }

        internal static void SetX(ref Point3D point, double value, int key1, int key2)
        {
            point.X = value;
        }

        internal static bool IsMenuChecked(System.Windows.Controls.MenuItem item, int key1, int key2)
        {
            return item.IsChecked;
        }

        internal static void NormalizeVector(ref Vector2 vector, int key1, int key2)
        {
            vector.Normalize();
        }
    }

    /// <summary>数値を入力して使用する図形操作を扱うクラス。</summary>
    public class PromptShape : ShapeBase
    {
        private System.Collections.Generic.List<PathNode> items;
        private Point3D clickPosition;
        private int value;

        /// <summary>クリック時のカーソル座標を取り出します。設定できません。</summary>
        public new Point3D IsActive()
        {
            return clickPosition;
        }

        /// <summary>入力された値を取り出します。</summary>
        public new int IsDone()
        {
            return value;
        }

        /// <summary>値を設定します。</summary>
        /// <param name="val">設定する値。</param>
        public void SetValue(int val)
        {
            value = val;
        }

        /// <summary>The value under the name the hatch input sets it by.</summary>
        public void SetIndex(int val)
        {
            SetValue(val);
        }

        /// <summary>新しいインスタンスを初期化します。</summary>
        public PromptShape(CurvePathBuilder owner, BufferManager context)
            : base(owner, context)
        {
            items = new System.Collections.Generic.List<PathNode>();
            value = 0;
        }

        /// <summary>対象の図形データを返します。</summary>
        public override List<PathNode> GetChildren()
        {
            // The live list is returned rather than a copy, so Reset's Clear also empties what a
            // caller holds.
            return this.items;
        }

        /// <summary>図形の作成が可能になったときに呼び出されます。</summary>
        public override void Complete()
        {
            base.Complete();

            this.items.AddRange(Owner.GetSelectedNodes());
        }

        /// <summary>図形データを初期状態にします。</summary>
        public override void Reset()
        {
            // base.Reset clears these two flags as well; Dirty is not touched by either.
            Finished = false;
            Active = false;
            this.items.Clear();

            base.Reset();
        }

        /// <summary>座標を記録し、値の入力を求めます。</summary>
        /// <param name="pos">クリックした座標。</param>
        /// <returns>値が入力されたとき true を返します。</returns>
        public override bool HitTest(Point3D pos)
        {
            // Clicks are ignored until Complete has captured the selection.
            if (Finished == false)
                return false;

            // The position is recorded even if the dialog is then cancelled.
            this.clickPosition = pos;

            InputDialog2 dialog = new InputDialog2();
            dialog.SetPromptText(PageEnumerator.JoinText(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140331)), StringDecoder.DecryptString3(871140330), 782, 774));

            // The dialog opens prefilled with the previous value, 0 the first time.
            dialog.SetInputText(this.value.ToString());

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // The current value is passed as the fallback to ValueConverter.ToInt32.
                this.value = ValueConverter.ToInt32(dialog.GetInputText(), this.value);
                Active = true;
                return true;
            }

            // Cancelling keeps the old value but marks the tool inactive.
            Active = false;
            return false;
        }

        internal static System.Drawing.Pen GetBlackPen(int key1, int key2)
        {
            return System.Drawing.Pens.Black;
        }

        internal static string GetNameOrExtension(FileSystemInfo info, int key1, int key2)
        {
            // Returns the extension only when key1 XOR key2 equals 61. Otherwise the full path is
            // returned.
            return (key1 ^ key2) == 61 ? info.Extension : info.FullName;
        }

        internal static void ReleaseLock(System.Threading.Mutex mutex, int key1, int key2)
        {
            mutex.ReleaseMutex();
        }

        internal static void SetWhitespaceHandling(System.Xml.XmlTextReader reader, System.Xml.WhitespaceHandling handling, int key1, int key2)
        {
            reader.WhitespaceHandling = handling;
        }
    }
}
