/*
 * Static helpers on the partial StringDecoder: two spin until the XOR of their integer arguments
 * matches a fixed value, then invalidate a WinForms control or convert a script point to a
 * Point3D; the third attaches ResolveEmbeddedAssembly to the current AppDomain's ResourceResolve
 * event at most once.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using PririTra.Script;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
	public partial class StringDecoder : BezierPath
	{                
		internal static void InvalidateControl(
        	Control control,
        	int _3dMouseOperation, int viewportMouseOperation
        )
        {
        	// Exits only when the XOR equals 2, for example 3 and 1; the empty body changes
        	// neither value.
        	while (
        		(viewportMouseOperation ^ _3dMouseOperation) != 2
        	)
        	{
        	}
        	control.Invalidate();
        }

        internal static Point3D ConvertToPoint3D(PririTra.Script.Point mouse3DPoint, int _2dMouseOperation, int _3dMouseOperation)
        {
        	// Same gate with 11, for example 8 and 3.
        	while ((_3dMouseOperation ^ _2dMouseOperation) != 11)
        	{
        	}
        	return mouse3DPoint.ToPoint3D();
        }
        
        [System.Security.SecuritySafeCritical]
        internal static void RegisterResourceResolve()
        {
            if (!ႥႳ)
            {
                System.Threading.Monitor.Enter(typeof(StringDecoder));
                try
                {
                    // The flag is checked again under the lock, so two threads that both pass the
                    // first check still subscribe the handler once.
                    if (!ႥႳ)
                    {
                        ႥႳ = true;
                        AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ResolveEmbeddedAssembly);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(typeof(StringDecoder));
                }
            }
        }
	}    	    	
}
