/*
 * Stores a 3D target point and an integer velocity, plus a guide list that Begin fills and Reset
 * empties in the same way as the motor item. TryStart acts only while the inherited pending flag
 * is set: it records the point, asks the user for the velocity in an input dialog, and sets ready
 * according to whether the dialog was confirmed.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Assimp.ManagedAssimp;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// 目標点（数値で設定）素材
    /// </summary>
    public partial class SpatialItem : Tool
    {

        /// <summary>
        /// ガイド素材リスト
        /// </summary>
        private List<DrawingItem> guides;


        /// <summary>
        /// 目標点
        /// </summary>
        private Point3D target;

        /// <summary>
        /// 三次元ベクトル(3D)の指定座標（点）を返します
        /// </summary>
        /// <returns></returns>
        public Point3D IsReady() { return target; }

        /// <summary>
        /// 速度
        /// </summary>
        private int velocity;


        /// <summary>
        /// 速度を返します
        /// </summary>
        /// <returns>速度</returns>
        public int IsPending() { return velocity; }

        /// <summary>
        /// 速度を設定します
        /// </summary>
        /// <returns>速度</returns>
        public void SetLevel(int value) { velocity = value; }

        /// <summary>
        /// 目標点（数値で設定）素材のコンストラクタ
        /// </summary>
        /// <param name="project">プロジェクト</param>
        public SpatialItem(ClusterBuilder project, VertexBufferManager manager)
            : base(project, manager)
        {
            // The target keeps the default Point3D, the origin, until TryStart assigns one;
            // IsReady returns it.
            this.guides = new List<DrawingItem>();
            velocity = 0;
        }

        /// <summary>
        /// ガイド素材リストを返します。
        /// </summary>
        /// <returns>ガイド素材リスト</returns>
        public override List<DrawingItem> CloneShapes()
        {
            return guides;
        }

        /// <summary>
        /// ガイド素材リストを作成します。
        /// </summary>
        public override void Begin()
        {
            base.Begin();
            this.guides.AddRange(scene.GetGuides());
        }

        /// <summary>
        /// 有効と更新フラグの状態を設定します。
        /// </summary>
        public override void Reset()
        {
            pending = false;
            ready = false;
            guides.Clear();
            base.Reset();
        }

        /// <summary>
        /// 座標を指定して目標点を設定します。
        /// </summary>
        /// <returns></returns>
        public override bool TryStart(Point3D point)
        {
            // Without pending, the point is ignored and ready is left as it was.
            if (!pending) return false;

            // The point is stored before the dialog, so it is kept even when the user cancels and
            // ready becomes false.
            target = point;

            InputDialog dialog = new InputDialog();
            dialog.SetCaption(Localizer.Creator.GetText("Parameter.Velocity") + "Velocity");
            dialog.SetValue(velocity.ToString());
            if (dialog.ShowDialog() == true)
            {
                // The dialog text is converted with the current velocity as the second argument,
                // and confirming marks the item ready.
                velocity = ValueConverter2.ToInt32(dialog.GetValue(), velocity);
                ready = true;
                return true;
            }

            ready = false;
            return false;
        }



    }
}
