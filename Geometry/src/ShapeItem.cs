/*
 * Holds four numeric motor settings (drive axis, rotation direction, initial and terminal
 * velocity) and a list of guide items, and exposes the settings as a four-row property table.
 * ApplyValue, GetValue and GetLabel all switch on the same rows 0 to 3, and GetTypeCode reports
 * that count, so a row added to one of them must be added to all. Begin fills the guide list from
 * the scene, and Reset empties it and clears the pending and ready flags. EditProperties opens
 * ConfigWindow over this item.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Drawing;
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
    /// モーター素材
    /// </summary>
    public partial class ShapeItem : Tool, IPathElement
    {

        /// <summary>
        /// ガイド素材リスト
        /// </summary>
        private List<DrawingItem> guides;

        /// <summary>
        /// 駆動軸
        /// </summary>
        private int driveAxis;

        /// <summary>
        /// 駆動軸を返します
        /// </summary>
        /// <returns>駆動軸</returns>
        public int IsReady() { return driveAxis; }

        /// <summary>
        /// 駆動軸を設定します
        /// </summary>
        /// <returns>駆動軸</returns>
        public void SetOrder(int value) { driveAxis = value; }

        /// <summary>
        /// 回転方向座標
        /// </summary>
        private int rotationDirection;


        /// <summary>
        /// 回転方向を返します
        /// </summary>
        /// <returns>回転方向</returns>
        public int IsPending() { return rotationDirection; }

        /// <summary>
        /// 回転方向を設定します
        /// </summary>
        /// <returns>回転方向</returns>
        public void SetDepth(int value) { rotationDirection = value; }


        

        /// <summary>
        /// 初速
        /// </summary>
        private double initialVelocity;

        /// <summary>
        /// 初速度を返します
        /// </summary>
        /// <returns>初速度</returns>
        public double GetWidth() { return initialVelocity; }

        /// <summary>
        /// 初速度を設定します
        /// </summary>
        /// <returns>初速度</returns>
        public void SetWidth(double value) { initialVelocity = value; }

        /// <summary>
        /// 終速
        /// </summary>
        private double terminalVelocity;

        /// <summary>
        /// 終速を返します
        /// </summary>
        /// <returns>終速</returns>
        public double GetHeight() { return terminalVelocity; }

        /// <summary>
        /// 終速を設定します
        /// </summary>
        /// <returns>終速</returns>
        public void SetHeight(double value) { terminalVelocity = value; }

        /// <summary>
        /// モーター素材のコンストラクタ
        /// </summary>
        /// <param name="project">プロジェクト</param>
        public ShapeItem(ClusterBuilder project, VertexBufferManager manager)
            : base(project, manager)
        {
            // ApplyValue never stores zero for the drive axis or rotation direction, but SetOrder
            // and SetDepth can, so zero there does not always mean the value is unset.
            this.guides = new List<DrawingItem>();
            driveAxis = 0;
            rotationDirection = 0;
            initialVelocity = 0;
            terminalVelocity = 0;
        }


        /// <summary>
        /// ガイド素材リストを返します。
        /// </summary>
        /// <returns>ガイド素材リスト</returns>
        public override List<DrawingItem> CloneShapes()
        {
            // Returns the field itself rather than a copy, so callers that add or remove items
            // change the list that Begin fills and Reset clears.
            return guides;
        }

        /// <summary>
        /// ガイド素材リストを作成します。
        /// </summary>
        public override void Begin()
        {
            base.Begin();
            // AddRange appends to whatever the list already holds; Reset is where this class
            // empties it.
            this.guides.AddRange(scene.GetGuides());
        }

        /// <summary>
        /// 有効と更新フラグの状態を設定します。
        /// </summary>
        public override void Reset()
        {
            // Both inherited flags are cleared here, along with the guide list owned by this
            // class, before the base reset runs.
            pending = false;
            ready = false;
            guides.Clear();
            base.Reset();
        }


        /// <summary>
        /// 速度変更モードダイアログを表示します。
        /// </summary>
        /// <returns>true:成功、false:失敗</returns>
        public bool EditProperties()
        {
            ConfigWindow window = new ConfigWindow();
            window.SetModel(this);
            // ShowDialog returns a nullable bool, so a null result counts as failure together with
            // false.
            if (window.ShowDialog() == true)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 指定行の指定カラムに値を設定します。
        /// </summary>
        /// <param name="row">行番号</param>
        /// <param name="value">値</param>
        /// <returns>true:成功、false:失敗</returns>
        public virtual bool ApplyValue(int row, object value)
        {
            // Every path returns true, including unknown rows and rejected values, so the result
            // does not tell the caller whether anything was stored.
            switch (row)
            {
                case 0:  //駆動軸
                    // The current drive axis is passed as the converter's second argument and the
                    // result is made non-negative; for example -3 stores 3, while 0 leaves the
                    // previous axis unchanged.
                    int axis = Math.Abs(ValueConverter2.ToInt32(value, driveAxis));
                    if (axis > 0)
                    {
                        driveAxis = axis;
                    }                   
                    break;

                case 1:  //初速
                    // Negative input is stored as its magnitude, so -1.5 becomes 1.5; unlike the
                    // integer rows, zero is accepted.
                    double initial = Math.Abs(ValueConverter2.ToDouble(value, initialVelocity));
                    if (initial >= 0)
                    {
                        initialVelocity = initial;
                    }
                    break;

                case 2:  //回転方向
                    // Same rule as the drive axis: the magnitude is stored only when above zero,
                    // so 0 keeps the previous direction.
                    int direction = Math.Abs(ValueConverter2.ToInt32(value, rotationDirection));
                    if (direction > 0)
                    {
                        this.rotationDirection = direction;
                    }
                    break;

                case 3:  //終速                 
                    // Same rule as the initial velocity: the magnitude is kept and zero is
                    // allowed.
                    double terminal = Math.Abs(ValueConverter2.ToDouble(value, terminalVelocity));
                    if (terminal >= 0)
                    {
                        terminalVelocity = terminal;
                    }
                    break;

                default:

                    break;

            }
            return true;
        }

        /// <summary>
        /// 指定行のカラムの値を返します。
        /// </summary>
        /// <param name="row">行番号</param>
        /// <returns>結果配列</returns>
        public virtual object GetValue(int row)
        {
            // Row numbers match ApplyValue and GetLabel; the two integer rows come back boxed as
            // int and the two velocities as double.
            switch (row)
            {
                case 0:  //駆動軸
                    return driveAxis;

                case 1:  //初速度
                    return initialVelocity;

                case 2:  //回転方向
                    return rotationDirection;

                case 3:  //終速度
                    return terminalVelocity;

            }
            // Rows outside 0 to 3 yield null rather than an exception.
            return null;
        }

        /// <summary>
        /// 指定行のカラム名を返します。
        /// </summary>
        /// <param name="row">行番号</param>
        /// <returns>結果配列</returns>
        public virtual string GetLabel(int row)
        {
            switch (row)
            {
                case 0:  //駆動軸
                    return "Drive wheels";

                case 1:  //初速度
                    return "Initial velocity";

                case 2:  //回転方向
                    return "Rotational direction";

                case 3:  //終速度
                    return "Terminal velocity";
            }
            // Unknown rows get an empty label, the counterpart of the null value from GetValue.
            return "";
        }

        /// <summary>
        /// プロパティの行数を返します。
        /// </summary>
        /// <returns>行数</returns>
        public virtual int GetTypeCode()
        {
            // Must equal the number of rows handled in the switches above, 0 to 3.
            return 4;
        }

        /// <summary>
        /// プロパティ値が更新であるかを返します。
        /// </summary>
        /// <returns>true：プロパティ値が更新がされている</returns>
        public virtual bool IsLocked()
        {
            return false;
        }

        /// <summary>
        /// プロパティ値の更新に使用するフォントを返します。
        /// </summary>
        /// <param name="row">更新フラグ</param>
        /// <returns></returns>
        public virtual System.Windows.Media.FontFamily GetFontFamily(int row)
        {
            return null;
        }

        /// <summary>
        /// プロパティの編集可能な手前の有効色のRGB値を返します。
        /// </summary>
        /// <returns>RGB値</returns>
        public virtual int[] GetSelectedIndices()
        {
            // Returns a new empty array on each call rather than null.
            return new int[0];
        }

        /// <summary>
        /// プロパティの編集可能な後ろの有効色のRGB値を返します。
        /// </summary>
        /// <returns>RGB値</returns>
        public virtual int[] GetHiddenIndices()
        {
            return new int[0];
        }
    }
}
