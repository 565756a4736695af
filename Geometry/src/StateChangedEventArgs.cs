/*
 * Carries an arbitrary tag and a SketchElement along with a state-change event, and offers static
 * helpers that read a Rect3D's depth or a control's font style and set a DispatcherTimer's
 * interval or enabled flag.
 */
namespace Geometry
{
    using System;
    
    public class StateChangedEventArgs: EventArgs
    {
        
        public object Tag;
        
        public SketchElement Details;
        
        /// <summary>
        /// Taking the Rect3D struct by ref reads SizeZ without copying it.
        /// </summary>
        internal static double GetDepth(ref System.Windows.Media.Media3D.Rect3D a, int b, int c)
        {
            return a.SizeZ;
        }
        
        internal static void SetInterval(System.Windows.Threading.DispatcherTimer a, System.TimeSpan b, int c, int d)
        {
            a.Interval = b;
        }
        
        internal static System.Windows.FontStyle GetFontStyle(System.Windows.Controls.Control a, int b, int c)
        {
            return a.FontStyle;
        }
        
        internal static void SetEnabled(System.Windows.Threading.DispatcherTimer a, bool b, int c, int d)
        {
            a.IsEnabled = b;
        }
    }
}
