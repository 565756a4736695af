/*
 * Base class for interactive shape-building tools. It keeps the builder and buffer manager given
 * at construction, plus three state flags, and offers virtual hooks that derived tools override;
 * by default these do nothing, return false, return an empty list or return null. Complete sets
 * Finished and Reset clears Active and Finished, while nothing here sets Active or Dirty. Static
 * helpers at the end show or close a WPF window and read a PdfSharp document's information.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    /// <summary>シーン中の図形や図面などを表すデータ構造。</summary>
    public class ShapeBase : IDisposable
    {
        /// <summary>この図形を作成するビルダー。</summary>
        protected CurvePathBuilder Owner;

        /// <summary>表示に使うバッファ管理。</summary>
        protected BufferManager Context;

        /// <summary>図形が作成済みかどうかを示します。</summary>
        protected bool Active = false;

        /// <summary>図形が確定されているかどうかを示します。</summary>
        protected bool Finished = false;

        /// <summary>図形が変更されたかどうかを示します。</summary>
        protected bool Dirty = false;

        /// <summary>図形が作成済みかどうかを返します。</summary>
        public bool IsActive()
        {
            // Only the base class reads this flag; SpinningShape and PromptShape hide IsActive
            // with members that return other values, so a call through a derived-type reference
            // never reaches this one.
            return Active;
        }

        /// <summary>図形が確定されているかどうか返します。</summary>
        public bool IsDone()
        {
            // Finished becomes true only through Complete and returns to false through Reset.
            return Finished;
        }

        /// <summary>新しい図形データのインスタンスを初期化します。 </summary>
        /// <param name="owner">図形を作成するビルダー。</param>
        /// <param name="context">表示に使うバッファ管理。</param>
        public ShapeBase(CurvePathBuilder owner, BufferManager context)
        {
            // Both references are stored as given, with no null check; the base class never reads
            // them, so they exist for derived tools.
            Owner = owner;
            Context = context;
        }

        /// <summary>図形が使用したリソースを解放します。</summary>
        public virtual void Dispose()
        {
        }

        /// <summary>図形作成のための、マウスの移動中などの処理を行います。</summary>
        /// <param name="pos">新しく追加中の座標。</param>
        /// <returns>処理を継続するとき true を返します。</returns>
        public virtual bool HitTest(Point3D pos)
        {
            // Returning false tells the caller to stop, so a tool that does not override HitTest
            // ends interaction at the first point it receives.
            return false;
        }

        /// <summary>図形変更のための、マウスの移動中などの処理を行います。</summary>
        /// <param name="pos">新しく追加中の座標。</param>
        /// <param name="screenPos">画面上の座標。</param>
        /// <returns>処理を継続するとき true を返します。</returns>
        public virtual bool Drag(Point3D pos, Point3D screenPos)
        {
            // As with HitTest, a tool without its own Drag stops modification at once.
            return false;
        }

        /// <summary>基準となる図形をもとに図形を構築します。</summary>
        /// <param name="node">基準となる図形。</param>
        public virtual void Attach(PathNode node)
        {
        }

        /// <summary>図形を描画します。</summary>
        public virtual void Update()
        {
        }

        /// <summary>新たに図形を作成するのに必要な情報が揃ったとき呼び出されます。</summary>
        public virtual void Complete()
        {
            // Derived tools gate their click handling on this flag: SpinningShape and PromptShape
            // ignore HitTest until Complete has run.
            Finished = true;
        }

        /// <summary>作成した図形データを返します。</summary>
        public virtual List<PathNode> GetChildren()
        {
            // A fresh empty list each call, so a caller may modify the result without affecting
            // the tool.
            return new List<PathNode>();
        }

        /// <summary>図形データを初期状態にします。</summary>
        public virtual void Reset()
        {
            // Dirty is left untouched here; a derived Reset must clear it itself, as SpinningShape
            // does.
            Active = false;
            // After Reset, IsActive and IsDone both report false, as on a newly constructed shape.
            Finished = false;
        }

        /// <summary>情報を返します。</summary>
        public virtual Hit CreateInfo()
        {
            // Null means there is no information, so callers must check the result before using
            // it.
            return null;
        }

        /// <summary>指定した位置の情報を返します。</summary>
        /// <param name="pos">対象の座標。</param>
        /// <param name="node">対象の図形。</param>
        /// <returns>情報。ない場合は null。</returns>
        public virtual Hit CreateInfoAt(Point3D pos, PathNode node)
        {
            // The base tool never finds anything at a position, whatever pos and node are.
            return null;
        }

        /// <summary>
        /// The two integer arguments are not used; the window is shown modeless.
        /// </summary>
        internal static void ShowWindow(Window window, int key1, int key2)
        {
            // Show returns immediately instead of waiting for the window to close, so the caller
            // continues while the window is open.
            window.Show();
        }

        /// <summary>
        /// The two integer arguments are ignored here too; only the document decides the result.
        /// </summary>
        internal static PdfSharp.Pdf.PdfDocumentInformation GetDocumentInfo(global::PdfSharp.Pdf.PdfDocument document, int key1, int key2)
        {
            // This returns the document's own Info object, which holds its metadata.
            return document.Info;
        }

        internal static void CloseWindow(System.Windows.Window window, int key1, int key2)
        {
            // The integer arguments are ignored, so any values close the window the same way.
            window.Close();
        }
    }
}
