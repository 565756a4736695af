using System;
using System.Windows.Controls.Primitives;

namespace Geometry
{
    /// <summary>
    /// The options page of alternate entries under the name the older options dialog uses; the
    /// page is AlternateItemSet. The static members are helpers the obfuscator moved here; their
    /// two trailing ints are ignored.
    /// </summary>
    public class SecondSampleEntries : AlternateItemSet
    {
        /// <summary>Writes the page's entries back to the settings once the dialog is accepted.</summary>
        public void Populate()
        {
            RegisterEntries();
        }

        /// <summary>
        /// The hours of an elapsed time (key XOR 65) or its seconds (66): the parts before and after
        /// the minutes in its "h:m:s" text.
        /// </summary>
        internal static int GetTimeComponent(ref TimeSpan elapsed, int key1, int key2)
        {
            if ((key1 ^ key2) == 66)
                return elapsed.Seconds;
            return elapsed.Hours;
        }

        internal static Microsoft.Scripting.SyntaxErrorException GetException(TORVITRO.Script.Script script, int key1, int key2)
        {
            return script.Exception;
        }

        internal static int IndexOfChar(string text, char value, int key1, int key2)
        {
            return text.IndexOf(value);
        }

        internal static ScrollEventType GetScrollType(ScrollEventArgs e, int key1, int key2)
        {
            return e.ScrollEventType;
        }
    }
}
