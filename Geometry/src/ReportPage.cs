/*
 * Holds two color settings for a page at indices 0 and 1. The constructor seeds them from the
 * shared FontFactory store, and index-based methods let callers write, read and label them. The
 * explicit IFontProvider members forward to those public methods, so GetCount reports 2 from
 * GetDisplayOrder. The static helpers at the end each wrap a single WPF or PdfSharp call behind a
 * pair of integer keys.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Media;
using PdfSharp.Drawing;

namespace Geometry
{
    public class ReportPage : FontFactory, ItemNode, IValueProvider
    {
        /// <summary>
        /// Runs once, before the first instance is built, so Bootstrap.Initialize finishes before
        /// the constructor reads the store.
        /// </summary>
        [SecuritySafeCritical]
        static ReportPage()
        {
            Bootstrap.Initialize();
        }

        public ReportPage()
        {
            // Each setting takes its value from FontFactory.Instance.ReadColor. The second
            // argument is a color that DrawingImporter.MakeColor builds, from 170s for the first
            // setting and 200s for the second.
            FontFactory store = FontFactory.Instance;
            this.SetValue(StringDecoder.ResolveString(1296867174), store.ReadColor(StringDecoder.DecryptString(65597094), DrawingImporter.MakeColor(170, 170, 170, 613, 529)));
            this.SetValue(StringDecoder.DecodeString2(673209800), store.ReadColor(StringDecoder.DecodeString4(877434347), DrawingImporter.MakeColor(200, 200, 200, 153, 237)));
        }

        public virtual int[] GetDependencies()
        {
            return new int[0];
        }

        public virtual int[] GetExcludedIds()
        {
            return new int[0];
        }

        public bool IsHidden(int index)
        {
            return false;
        }

        public bool IsReadOnly(int index)
        {
            return false;
        }

        /// <summary>
        /// Unknown indices are ignored but still return true, so a true result doesn't mean a value
        /// was stored. Both handled indices convert the incoming value with
        /// DelegateRemover.ToColor.
        /// </summary>
        public virtual bool TrySetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                    this.SetValue(StringDecoder.ResolveString3(1195819984), DelegateRemover.ToColor(value));
                    break;
                case 1:
                    this.SetValue(StringDecoder.DecodeString3(1419167549), DelegateRemover.ToColor(value));
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns the color currently stored, read through GetColor, rather than the constructor's
        /// fallback. Any index other than 0 or 1 gives null.
        /// </summary>
        public virtual object GetDefaultValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.GetColor(StringDecoder.DecodeString(1266591676));
                case 1:
                    return this.GetColor(StringDecoder.DecodeString5(1122166503));
            }
            return null;
        }

        public virtual string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString(1266591675);
                case 1:
                    return StringDecoder.ResolveString2(2082974021);
            }
            return StringDecoder.Decode(1825513560);
        }

        /// <summary>
        /// This count of 2 is what IFontProvider.GetCount reports, matching the two indices handled
        /// above.
        /// </summary>
        public virtual int GetDisplayOrder()
        {
            return 2;
        }

        public virtual bool IsAutoSized()
        {
            return false;
        }

        public virtual FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// The loop's keys never change, so the method returns window.Left only when key2 XOR key1
        /// is 17 or 18. For example, keys 1 and 16 give 17.
        /// </summary>
        internal static double GetWindowLeft(Window window, int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 17:
                    case 18:
                        return window.Left;
                }
            }
        }

        /// <summary>
        /// The rotation is applied only after the empty loop exits, which requires key2 XOR key1 to
        /// equal 13, e.g. 5 and 8.
        /// </summary>
        internal static void RotateElement(XGraphics graphics, double angle, XPoint point, int key1, int key2)
        {
            while ((key2 ^ key1) != 13)
            {
            }

            graphics.RotateAtTransform(angle, point);
        }

        /// <summary>
        /// Follows the same key rule with 69 (e.g. 64 and 5), then returns a fresh random Guid.
        /// </summary>
        internal static Guid NewUniqueId(int key1, int key2)
        {
            while ((key2 ^ key1) != 69)
            {
            }

            return Guid.NewGuid();
        }

        /// <summary>
        /// Each explicit IFontProvider member delegates one-to-one to a public virtual method, so
        /// an override in a subclass changes both call paths.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TrySetProperty(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetDefaultValue(index); }
        int IFontProvider.GetCount() { return this.GetDisplayOrder(); }
        bool IFontProvider.IsModified() { return this.IsAutoSized(); }
        int[] IFontProvider.GetIndexList() { return this.GetDependencies(); }
        int[] IFontProvider.FormatHelper() { return this.GetExcludedIds(); }
    }
}
