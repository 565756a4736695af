/*
 * Reads a property's value through reflection, passing flags, binder, index arguments and culture
 * straight to PropertyInfo.GetValue.
 */
using System.Reflection;

namespace Geometry
{
    public partial class StringDecoder : DecoderBase
    {
        internal static object ReadPropertyValue(PropertyInfo a, object b, BindingFlags c, Binder d, object[] e, System.Globalization.CultureInfo g, int h, int l)
        {
		    while (true)
		        switch (l ^ h)
		        {
		            // Reached only when l XOR h equals 118; for example h = 100 and l = 18 give
		            // 118.
		            case 118:
		                return a.GetValue(b, c, d, e, g);
		        }
        }
    }
}
