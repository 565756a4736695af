/*
 * Holds eleven viewer settings at indices 0 to 10: booleans, doubles and two strings. The
 * constructor seeds them from the shared FontFactory store, and OnLoad refreshes one of them when
 * it receives a particular name. Index-based methods give each setting a label, a hidden or
 * read-only flag, a validating setter and a getter. The explicit IFontProvider members forward to
 * those methods, so GetCount reports 11. The two static helpers wrap single WPF and
 * BackgroundWorker calls behind a pair of integer keys.
 */
using System.ComponentModel;
using System.Security;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Geometry
{
    public class ViewerSettings : FontFactory, ItemNode, IValueProvider
    {
        /// <summary>
        /// Runs once per type, before the first instance is built, so Bootstrap.Initialize finishes
        /// before the constructor reads the store.
        /// </summary>
        [SecuritySafeCritical]
        static ViewerSettings()
        {
            Bootstrap.Initialize();
        }

        public ViewerSettings()
        {
            // The fallbacks follow the same type order as indices 0 to 10 below: two bools, three
            // doubles, a bool, a string, a path, a double and two bools. The doubles 0.0, 0.1 and
            // 0.004 would pass the checks TrySetProperty applies at indices 2 to 4.
            FontFactory store = FontFactory.Instance;
            this.SetValue(StringDecoder.ResolveString(1296867173), store.ReadBool(StringDecoder.DecryptString(65597095), true));
            this.SetValue(StringDecoder.ResolveString2(2082974020), store.ReadBool(StringDecoder.Decode(1825513934), true));
            this.SetValue(StringDecoder.DecryptString(65597092), store.ReadDouble(StringDecoder.DecodeString(1266591674), 0.0));
            this.SetValue(StringDecoder.DecodeString(1266591297), store.ReadDouble(StringDecoder.ResolveString2(2082973791), 0.1));
            this.SetValue(StringDecoder.ResolveString2(2082973795), store.ReadDouble(StringDecoder.Decode(1825513666), 0.004));
            this.SetValue(StringDecoder.Decode(1825513933), store.ReadBool(StringDecoder.ResolveString(1296867172), true));
            this.SetValue(StringDecoder.DecodeString(1266591673), store.ReadValue(StringDecoder.ResolveString2(2082974139), StringDecoder.DecodeString4(877434034)));
            // The fallback path joins AppPaths.GetDataFolder() with a second string through
            // CuboidModel.Concat, so it follows the data folder of the running machine.
            this.SetValue(StringDecoder.DecodeString5(1122166496), store.ReadValue(StringDecoder.DecodeString3(1419167499), CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString3(1419167498), 445, 470)));
            this.SetValue(StringDecoder.DecryptString(65597093), store.ReadDouble(StringDecoder.DecodeString(1266591672), 5.0));
            this.SetValue(StringDecoder.DecodeString(1266591559), store.ReadBool(StringDecoder.ResolveString2(2082974138), true));
            this.SetValue(StringDecoder.ResolveString(1296867179), store.ReadBool(StringDecoder.DecryptString(65597364), true));
        }

        /// <summary>
        /// The name is compared, using MeshBuilder.StringEquals, with the same store key the
        /// constructor uses for its data-folder path. On a match, one setting is refreshed from
        /// store.GetString before base.OnLoad is called.
        /// </summary>
        public override void OnLoad(string name)
        {
            FontFactory store = FontFactory.Instance;
            if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167499), 564, 543))
            {
                this.SetValue(StringDecoder.ResolveString2(2082974137), store.GetString(StringDecoder.Decode(1825513932)));
            }

            base.OnLoad(name);
        }

        public virtual int[] GetDependencies()
        {
            return new int[0];
        }

        public virtual int[] GetExcludedIds()
        {
            return new int[0];
        }

        /// <summary>
        /// Only index 6 is hidden. Every other index, including out-of-range ones, reports false.
        /// </summary>
        public bool IsHidden(int index)
        {
            switch (index)
            {
                case 6:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only index 7 is read-only. TrySetProperty does not consult this flag, so callers must
        /// check it before writing index 7.
        /// </summary>
        public bool IsReadOnly(int index)
        {
            switch (index)
            {
                case 7:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true for every index, even when a value is rejected or the index is unknown, so
        /// the result can't detect a dropped write. Boolean and string cases cast directly, so the
        /// value must already have that type. A null bool throws NullReferenceException, a mistyped
        /// value throws InvalidCastException, and a null string passes the cast.
        /// </summary>
        public virtual bool TrySetProperty(int index, object value)
        {
            double angle = 0;
            double num2 = 0;
            double num3 = 0;
            switch (index)
            {
                case 0:
                    this.SetValue(StringDecoder.ResolveString3(1195819987), (bool)value);
                    break;
                case 1:
                    this.SetValue(StringDecoder.ResolveString2(2082974020), (bool)value);
                    break;
                case 2:
                    // The angle must lie in [0, 90). A value of 45 is stored, while 90 or -1 is
                    // dropped silently and the previous value stays.
                    angle = ValueConverter2.ToDouble(value, 0.0);
                    if (angle >= 0.0 && angle < 90.0)
                    {
                        this.SetValue(StringDecoder.ResolveString3(1195819986), angle);
                    }
                    break;
                case 3:
                    // The value must be strictly positive, so a conversion that yields 0.0 is
                    // rejected just like a negative input.
                    num2 = ValueConverter2.ToDouble(value, 0.0);
                    if (num2 > 0.0)
                    {
                        this.SetValue(StringDecoder.Decode(1825513931), num2);
                    }
                    break;
                case 4:
                    // The same strict rule applies here, so 0.004 is kept but 0 is not.
                    num3 = ValueConverter2.ToDouble(value, 0.0);
                    if (num3 > 0.0)
                    {
                        this.SetValue(StringDecoder.DecodeString2(673209396), num3);
                    }
                    break;
                case 5:
                    this.SetValue(StringDecoder.DecodeString5(1122166497), (bool)value);
                    break;
                case 6:
                    this.SetValue(StringDecoder.DecodeString4(877434346), (string)value);
                    break;
                case 7:
                    this.SetValue(StringDecoder.DecodeString(1266591558), (string)value);
                    break;
                case 8:
                    // Unlike indices 2 to 4, this value is stored with no range check, so 0 or a
                    // negative number is accepted.
                    this.SetValue(StringDecoder.ResolveString3(1195819989), ValueConverter2.ToDouble(value, 0.0));
                    break;
                case 9:
                    this.SetValue(StringDecoder.Decode(1825513532), (bool)value);
                    break;
                case 10:
                    this.SetValue(StringDecoder.ResolveString2(2082973779), (bool)value);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns the value currently stored, read through the getter matching each index's type,
        /// not the constructor fallback. Unknown indices give null.
        /// </summary>
        public virtual object GetDefaultValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.GetBool(StringDecoder.DecodeString(1266591557));
                case 1:
                    return this.GetBool(StringDecoder.DecodeString5(1122166498));
                case 2:
                    return this.GetDouble(StringDecoder.DecryptString(65597092));
                case 3:
                    return this.GetDouble(StringDecoder.DecodeString4(877434345));
                case 4:
                    return this.GetDouble(StringDecoder.ResolveString(1296866963));
                case 5:
                    return this.GetBool(StringDecoder.DecodeString2(673209803));
                case 6:
                    return this.GetString(StringDecoder.Decode(1825513930));
                case 7:
                    return this.GetString(StringDecoder.DecryptString(65597090));
                case 8:
                    return this.GetDouble(StringDecoder.ResolveString2(2082974136));
                case 9:
                    return this.GetBool(StringDecoder.DecodeString3(1419167548));
                case 10:
                    return this.GetBool(StringDecoder.DecodeString(1266591413));
            }

            return null;
        }

        /// <summary>
        /// Unknown indices share one fallback label instead of returning null.
        /// </summary>
        public virtual string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString5(1122166499);
                case 1:
                    return StringDecoder.DecodeString3(1419167551);
                case 2:
                    return StringDecoder.ResolveString3(1195819988);
                case 3:
                    return StringDecoder.DecodeString2(673209802);
                case 4:
                    return StringDecoder.DecodeString4(877434344);
                case 5:
                    return StringDecoder.DecodeString5(1122166508);
                case 6:
                    return StringDecoder.DecodeString3(1419167550);
                case 7:
                    return StringDecoder.ResolveString3(1195819991);
                case 8:
                    return StringDecoder.DecodeString2(673209797);
                case 9:
                    return StringDecoder.DecodeString4(877433904);
                case 10:
                    return StringDecoder.DecodeString5(1122166509);
                default:
                    return StringDecoder.DecodeString3(1419167300);
            }
        }

        /// <summary>
        /// 11 equals the number of indices (0 to 10) the other methods handle, and is what
        /// IFontProvider.GetCount reports.
        /// </summary>
        public virtual int GetDisplayOrder()
        {
            return 11;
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
        /// The keys don't change inside the loop, so range.SmallChange is set only once key2 XOR
        /// key1 equals 54, e.g. 50 and 4.
        /// </summary>
        internal static void SetSmallChange(RangeBase range, double value, int key1, int key2)
        {
            while ((key2 ^ key1) != 54)
            {
            }

            range.SmallChange = value;
        }

        /// <summary>
        /// Follows the same key rule with 12 (e.g. 8 and 4), then reports whether the worker is
        /// running an operation.
        /// </summary>
        internal static bool IsWorkerBusy(BackgroundWorker worker, int key1, int key2)
        {
            while ((key2 ^ key1) != 12)
            {
            }

            return worker.IsBusy;
        }

        /// <summary>
        /// Each explicit IFontProvider member forwards to the matching public virtual method, so a
        /// subclass override affects both call paths.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TrySetProperty(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetDefaultValue(index); }
        int IFontProvider.GetCount() { return this.GetDisplayOrder(); }
        bool IFontProvider.IsModified() { return this.IsAutoSized(); }
        int[] IFontProvider.GetIndexList() { return this.GetDependencies(); }
        int[] IFontProvider.FormatHelper() { return this.GetExcludedIds(); }
    }
}
