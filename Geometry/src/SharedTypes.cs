/*
 * Gathers small static helpers that each read one property, set one value or make one call on WPF,
 * Windows Forms, PdfSharp or SlimDX objects, taking two integer keys. It also holds the XAML
 * internal type helper, the interfaces shared by views, fonts and spatial lookups, and enums for
 * units, paper sizes, splines and machining. Most helpers first spin in an empty loop until key1
 * XOR key2 equals a fixed constant, so they return only for a matching pair. The static
 * constructors of GeneratedInternalTypeHelper and DrawingHelpers both call
 * InstallResourceResolver, so the resolve handler is attached before either type's members run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    public partial class StringDecoder : IInputEventHandler
    {
        /// <summary>
        /// Returns the row's ActualHeight only when key1 XOR key2 is 77. Neither key changes inside
        /// the empty loop, so any other pair never returns.
        /// </summary>
        internal static double GetRowHeight(RowDefinition row, int key1, int key2)
        {
            while ((key2 ^ key1) != 77)
            {
            }
            return row.ActualHeight;
        }

        /// <summary>
        /// Rect is a struct, so the ref parameter lets Inflate change the caller's rect. Example: a
        /// 10 by 10 rect at (0,0) inflated by 2 and 3 becomes 14 by 16 at (-2,-3). The keys must
        /// XOR to 68.
        /// </summary>
        internal static void InflateRect(ref Rect rect, double width, double height, int key1, int key2)
        {
            while ((key2 ^ key1) != 68)
            {
            }
            rect.Inflate(width, height);
        }

        /// <summary>
        /// Attaches ႣႣ to AppDomain.ResourceResolve at most once per process. It uses the flag ႣႥ
        /// with double-checked locking on the StringDecoder type object.
        /// </summary>
        [SecuritySafeCritical]
        internal static void InstallResourceResolver()
        {
            // Fast path: once the flag is set, callers skip the lock entirely.
            if (ႣႥ)
            {
                return;
            }
            Type type;
            Monitor.Enter(type = typeof(StringDecoder));
            try
            {
                // Rechecked under the lock because another thread may have installed the handler
                // between the first test and Monitor.Enter; without this the handler would be
                // attached twice.
                if (!ႣႥ)
                {
                    ႣႥ = true;
                    AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ႣႣ);
                }
            }
            finally
            {
                // Released in finally so an exception during subscription cannot leave the type
                // lock held.
                Monitor.Exit(type);
            }
        }
    }
}

namespace XamlGeneratedNamespace
{
    /// <summary>
    /// GeneratedInternalTypeHelper
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : InternalTypeHelper
    {
        /// <summary>
        /// A static constructor runs once, before first use of the type, so the resolver is in
        /// place before XAML loading calls any of these overrides.
        /// </summary>
        [SecuritySafeCritical]
        static GeneratedInternalTypeHelper()
        {
            Geometry.StringDecoder.InstallResourceResolver();
        }

        /// <summary>
        /// CreateInstance
        /// </summary>
        protected override object CreateInstance(Type type, CultureInfo culture)
        {
            // Asks for public and non-public instance constructors so that internal types
            // referenced from XAML can still be built. The two trailing numbers are a fixed key
            // pair.
            return Geometry.PdfGraphicsList.CreateInstance(type, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, culture, 588, 634);
        }

        /// <summary>
        /// GetPropertyValue
        /// </summary>
        protected override object GetPropertyValue(PropertyInfo propertyInfo, object target, CultureInfo culture)
        {
            // Hands the read to ShapeFileImporter.GetPropertyValue with default binding flags, no
            // binder or index arguments, and a fixed key pair.
            return Geometry.ShapeFileImporter.GetPropertyValue(propertyInfo, target, BindingFlags.Default, null, null, culture, 851, 780);
        }

        /// <summary>
        /// SetPropertyValue
        /// </summary>
        protected override void SetPropertyValue(PropertyInfo propertyInfo, object target, object value, CultureInfo culture)
        {
            // Forwards the write to Waypoint.SetPropertyValue with default binding flags and a
            // fixed key pair.
            Geometry.Waypoint.SetPropertyValue(propertyInfo, target, value, BindingFlags.Default, null, null, culture, 789, 880);
        }

        /// <summary>
        /// CreateDelegate
        /// </summary>
        protected override Delegate CreateDelegate(Type delegateType, object target, string handler)
        {
            // Gets the target's type through MillTool.GetObjectType, then invokes a non-public
            // instance method on the target, named by DecryptString, passing the delegate type and
            // handler name. The cast throws InvalidCastException if that method returns something
            // other than a Delegate.
            return (Delegate)Geometry.MillTool.GetObjectType(target, 50, 34).InvokeMember(Geometry.StringDecoder.DecryptString(428063420), BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, target, new object[]
			{
				delegateType,
				handler
			}, null);
        }

        /// <summary>
        /// AddEventHandler
        /// </summary>
        protected override void AddEventHandler(EventInfo eventInfo, object target, Delegate handler)
        {
            // Subscription is forwarded to PdfGraphicsList.AddHandler with two equal trailing
            // numbers.
            Geometry.PdfGraphicsList.AddHandler(eventInfo, target, handler, 797, 797);
        }

        /// <summary>
        /// Sets the Windows Forms control's BackColor once key1 XOR key2 equals 26.
        /// </summary>
        internal static void SetBackColor(System.Windows.Forms.Control control, System.Drawing.Color color, int key1, int key2)
        {
            while ((key2 ^ key1) != 26)
            {
            }
            control.BackColor = color;
        }

        /// <summary>
        /// Matrix3D is a struct, so the ref parameter lets the write to M32 (row 3, column 2) reach
        /// the caller's matrix. The keys must XOR to 35.
        /// </summary>
        internal static void SetMatrixM32(ref Matrix3D matrix, double value, int key1, int key2)
        {
            while ((key2 ^ key1) != 35)
            {
            }
            matrix.M32 = value;
        }

        /// <summary>
        /// Returns the element's Margin once the keys XOR to 66.
        /// </summary>
        internal static Thickness GetMargin(FrameworkElement element, int key1, int key2)
        {
            while ((key2 ^ key1) != 66)
            {
            }
            return element.Margin;
        }

        /// <summary>
        /// Needs key1 XOR key2 to be 1; for example, 4 and 5 pass, and 4 and 6 spin forever.
        /// </summary>
        internal static void SetWatchPath(FileSystemWatcher watcher, string path, int key1, int key2)
        {
            while ((key2 ^ key1) != 1)
            {
            }
            watcher.Path = path;
        }

        /// <summary>
        /// Reads DriverVersion from the adapter details once the keys XOR to 73.
        /// </summary>
        internal static Version GetDriverVersion(SlimDX.Direct3D9.AdapterDetails details, int key1, int key2)
        {
            while ((key2 ^ key1) != 73)
            {
            }
            return details.DriverVersion;
        }

        /// <summary>
        /// Whether the rectangle holds the other one, or crosses it, as the keys choose.
        /// </summary>
        internal static bool CompareRects(ref System.Windows.Rect rect, System.Windows.Rect other, int key1, int key2)
        {
            // No loop guard here: the keys only pick the test. Example: 40 and 1 XOR to 41, so
            // Contains is used; 40 and 2 give 42 and fall through to IntersectsWith.
            if ((key1 ^ key2) == 41)
            {
                return rect.Contains(other);
            }
            return rect.IntersectsWith(other);
        }

        /// <summary>
        /// Pure pass-through to CompareRects with the same keys.
        /// </summary>
        internal static bool RectTest(ref System.Windows.Rect rect, System.Windows.Rect other, int key1, int key2)
        {
            return CompareRects(ref rect, other, key1, key2);
        }

        /// <summary>
        /// Ignores both keys and always tests intersection, unlike CompareRects.
        /// </summary>
        internal static bool RectsIntersect(ref System.Windows.Rect rect, System.Windows.Rect other, int key1, int key2)
        {
            return rect.IntersectsWith(other);
        }

        /// <summary>
        /// Writes the PDF document-information Creator; neither key is read.
        /// </summary>
        internal static void SetCreator(PdfSharp.Pdf.PdfDocumentInformation info, string creator, int key1, int key2)
        {
            info.Creator = creator;
        }
    }
}

namespace Geometry
{
    /// <summary>
    /// Static drawing helpers; the static constructor installs the resource resolver before any of
    /// them run.
    /// </summary>
    internal sealed class DrawingHelpers
    {
        [SecuritySafeCritical]
        static DrawingHelpers()
        {
            Geometry.StringDecoder.InstallResourceResolver();
        }

        /// <summary>
        /// Returns the larger value once the keys XOR to 98; Math.Max yields NaN if either argument
        /// is NaN.
        /// </summary>
        internal static double MaxOfPair(double first, double second, int key1, int key2)
        {
            while ((key2 ^ key1) != 98)
            {
            }
            return Math.Max(first, second);
        }

        /// <summary>
        /// Maps key1 XOR key2 in the range 31 to 36 to one of six named colors; for example, 30 and
        /// 1 give 31, which returns Brown. Any other result keeps the loop spinning, since nothing
        /// in it changes the keys.
        /// </summary>
        internal static Color GetNamedColor(int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 31:
                        return Colors.Brown;
                    case 32:
                        return Colors.Salmon;
                    case 33:
                        return Colors.Peru;
                    case 34:
                        return Colors.BlanchedAlmond;
                    case 35:
                        return Colors.DarkSeaGreen;
                    case 36:
                        return Colors.MediumSeaGreen;
                }
            }
        }

        /// <summary>
        /// Draws a closed polygon through the points with the given pen, once the keys XOR to 11.
        /// </summary>
        internal static void DrawPolygonShape(XGraphics graphics, XPen pen, XPoint[] points, int key1, int key2)
        {
            while ((key2 ^ key1) != 11)
            {
            }
            graphics.DrawPolygon(pen, points);
        }
    }
}

namespace Geometry
{
    public interface IViewLifecycle
    {
        void Start();

        void Stop();
    }
}

namespace Geometry
{
    /// <summary>
    /// Lets callers check a column index and a row index separately before using them.
    /// </summary>
    public interface IIndexValidator
    {
        bool IsValidColumn(int index);

        bool IsValidRow(int index);
    }
}

namespace TORVITRO
{

    /// <summary>
    /// Member order fixes the stored numbers: Inch is 0, Millimeter is 1, Meter is 2. Inch is
    /// therefore the default of an unset field.
    /// </summary>
    public enum GraphicsUnit
    {
        Inch,
        Millimeter,
        Meter
    }
}

namespace PririTra
{

    /// <summary>
    /// Vertical is 0 and so is the default orientation of an unset field.
    /// </summary>
    public enum PrintPageOrientation
    {
        Vertical,
        Horizontal
    }
    /// <summary>
    /// Custom comes first, so an unset field of this type reads as Custom. Inserting a member
    /// shifts the numeric value of every later one.
    /// </summary>
    public enum PrintPageType
    {
        Custom,
        A0,
        A1,
        A2,
        A3,
        A4,
        A5,
        A6,
        A7,
        A8,
        A9,
        A10,
        B0,
        B1,
        B2,
        B3,
        B4,
        B5,
        B6,
        B7,
        B8,
        B9,
        B10,
        C0,
        C1,
        C2,
        C3,
        C4,
        C5,
        C6,
        C7,
        C8,
        C9,
        C10,
        D1,
        D2,
        D3,
        D4,
        D5,
        D6,
        D7,
        E3,
        E4,
        E5,
        E6,
        Cloche,
        Écolier,
        Tellière,
        CouronneÉcriture,
        CouronneÉdition,
        Roberto,
        Écu,
        Coquille,
        Carré,
        Cavalier,
        DemiRaisin,
        Raisin,
        DoubleRaisin,
        Jésus,
        Soleil,
        LeColombierAffiche,
        ColombierCommercial,
        PetitAigle,
        GrandAigle,
        GrandMonde,
        Univers,
        Quarto,
        Foolscap,
        Executive,
        GovernmentLetter,
        Letter,
        Legal,
        Ledger,
        Post,
        Crown,
        LargePost,
        Demy,
        Medium,
        Royal,
        Elephant,
        DoubleDemy,
        QuadDemy,
        STMT,
        A,
        B,
        C,
        D,
        E
    }
    /// <summary>
    /// Bezier is 0, the default of an unset field.
    /// </summary>
    public enum SplineType
    {
        Bezier,
        BSpline,
        CatmullRom,
        Lagrange,
        NaturalCubic
    }
}
namespace TORVITRO.Cam
{
    /// <summary>
    /// None is 0, so an unset cooling field means no cooling.
    /// </summary>
    public enum CoolingType
    {
        None,
        Flood,
        Mist
    }
    /// <summary>
    /// Drilling is 0 and is the default; the numbers run in declaration order up to Target at 11.
    /// </summary>
    public enum DrillOperation
    {
        Drilling,
        Tapping,
        Boring,
        Inside,
        Outside,
        OffsetInside,
        OffsetOutside,
        SpiralInside,
        SpiralOutside,
        Manual,
        PeckDrilling,
        Target
    }
    public enum Engrave3DMethod
    {
        Vertical,
        Horizontal,
        OffsetInside,
        OffsetOutside
    }
    /// <summary>
    /// Flat is 0 and is the default mill shape.
    /// </summary>
    public enum MillType
    {
        Flat,
        Ball,
        Rounded,
        Triangle,
        Plasma
    }
    public enum ToolType
    {
        Mill,
        Turn
    }
}
namespace Geometry
{
    /// <summary>
    /// Values, labels and font families are addressed by integer index. SetValue reports success as
    /// a bool, and GetCount gives the number of entries.
    /// </summary>
    public interface IFontProvider
    {
        bool SetValue(int index, object value);

        object GetValue(int index);

        string GetLabel(int index);

        int GetCount();

        bool IsModified();

        FontFamily GetFontFamily(int index);

        int[] GetIndexList();

        int[] FormatHelper();
    }
}
namespace Geometry
{
    /// <summary>
    /// Handlers for device, view, mouse and Shift-key events; StringDecoder declares that it
    /// implements this interface.
    /// </summary>
    public interface IInputEventHandler
    {
        void OnDeviceAttached(object sender, EventArgs e);

        void OnDeviceLost(object sender, EventArgs e);

        void OnDeviceRestored(object sender, EventArgs e);

        void OnViewReset(object sender, EventArgs e);

        void OnRenderFrame(object sender, EventArgs e);

        void OnMouseDownState(object sender, MouseButtonEventArgs e);

        void OnDragStarted(object sender, MouseButtonEventArgs e);

        void OnPanStarted(object sender, MouseButtonEventArgs e);

        void OnMouseUpState(object sender, MouseButtonEventArgs e);

        void OnDragEnded(object sender, MouseButtonEventArgs e);

        void OnPanEnded(object sender, MouseButtonEventArgs e);

        void OnDragMoved(object sender, MouseEventArgs e);

        void OnMouseWheel(object sender, MouseWheelEventArgs e);

        void OnMouseMove(object sender, MouseEventArgs e);

        void OnMouseLeave(object sender, MouseEventArgs e);

        void OnShiftKeyDown(object sender, KeyEventArgs e);

        void OnShiftKeyUp(object sender, KeyEventArgs e);
    }
}
namespace Geometry
{
    /// <summary>
    /// Viewport contract with read-only and settable flags, two change events, and the actions
    /// Reset, Apply, Refresh and Commit. Apply takes a SceneRenderer, the same type that Mode
    /// returns.
    /// </summary>
    public interface IViewport3D
    {
        Rect3D Bounds3D { get; }

        bool IsEnabled { get; }

        TimeSpan Timeout { get; set; }

        double Opacity { get; }

        bool IsLocked { get; }

        bool IsVisible { get; }

        bool IsSelected { get; }

        Point3D Position { get; }

        bool IsDirty { get; }

        ToolOperation State { get; }

        bool IsReadOnly { get; set; }

        bool IsExpanded { get; set; }

        bool IsChecked { get; set; }

        bool IsFocusable { get; set; }

        int Index { get; set; }

        double Scale { get; set; }

        bool IsHighlighted { get; set; }

        string Label { get; }

        SceneRenderer Mode { get; }

        bool IsAnimated { get; }

        bool IsActive { get; set; }

        event EventHandler Changed;

        event EventHandler Refreshed;

        void Reset();

        void Dispose();

        void Apply(SceneRenderer renderer);

        void Refresh();

        void Commit();
    }
}
namespace Geometry
{
    public interface IDocumentInfo
    {
        string FileName { get; set; }

        string DisplayName { get; }
    }
}
namespace Geometry
{
    public interface IDescribable
    {
        string GetDescription();
    }
}
namespace Geometry
{
    public interface IContentHolder
    {
        PropertyBag3 Content { get; }
    }
}
namespace Geometry
{
    /// <summary>
    /// Items are placed with a 2D Rect, while FindByPoint takes a Point3D. Both queries return a
    /// List of matches.
    /// </summary>
    public interface ISpatialIndex<T>
    {
        void Place(T item, Rect bounds);

        List<T> FindByRect(Rect area);

        List<T> FindByPoint(Point3D point);
    }
}
