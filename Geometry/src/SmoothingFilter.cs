/*
 * Holds three absolute values (gain, rate, scale) and three matching ratio factors (offset,
 * threshold, weight), each ratio measured against a base captured by CaptureState. Callers address
 * all seven settings by index 0–6 through ProcessCommand, GetValue and GetLabel, and the explicit
 * interface members forward to those methods. Editing a value recomputes its ratio, and editing a
 * ratio recomputes its value. While the enabled flag is set, either kind of edit also spreads that
 * one ratio to all three pairs through ApplyUniform, so the three values scale together.
 * CaptureState has to run before the first edit, since every ratio is computed from the captured
 * bases.
 */
using System; 
using System.Text; 
using System.Windows.Media; 
using System.Windows.Media.Media3D; 
using System.Windows.Controls; 
using System.Windows; 
using System.Windows.Media.Effects; 
using System.IO; 
 
namespace Geometry
{ 
    public class SmoothingFilter: ItemNode
    { 
        /// <summary>
        /// Reference values snapshotted by CaptureState; they stay 0 until it runs, and each ratio
        /// and rescaled value is computed from them.
        /// </summary>
        double gainBase; 
        double rateBase; 
        double scaleBase; 
         
 
        private bool enabled; 

        /// <summary>
        /// Absolute values paired by position with the three ratio fields below: gain with offset,
        /// rate with threshold, scale with weight.
        /// </summary>
        private double gain; 
        private double rate; 
        private double scale; 
        private double offset; 
        private double threshold; 
        private double weight; 
 
        public bool GetEnabled()
        { 
            return enabled; 
        } 
        public void SetEnabled(bool value)
        { 
            enabled = value; 
        } 
        public double GetGain()
        { 
            return gain; 
        } 
        public void SetGain(double value)
        { 
            gain = value; 
        } 
        public double GetRate()
        { 
            return rate; 
        } 
        public void SetRate(double value)
        { 
            rate = value; 
        } 
        public double GetScale()
        { 
            return scale; 
        } 
        public void SetScale(double value)
        { 
            scale = value; 
        } 
        public double GetOffset()
        { 
            return offset; 
        } 
        public void SetOffset(double value)
        { 
            offset = value; 
        } 
        public double GetThreshold()
        { 
            return threshold; 
        } 
        public void SetThreshold(double value)
        { 
            threshold = value; 
        } 
        public double GetWeight()
        { 
            return weight; 
        } 
        public void SetWeight(double value)
        { 
            weight = value; 
        } 
 
 
        /// <summary>
        /// Starts with linking enabled and every ratio at 1; the absolute values and bases stay at
        /// the double default of 0.
        /// </summary>
        public SmoothingFilter()
        { 
            SetEnabled(true); 
            SetOffset(1); 
            SetThreshold(1); 
            SetWeight(1); 
        } 
        /// <summary>
        /// Call this after loading the absolute values so that later edits measure ratios against
        /// them; calling it again resets the reference point.
        /// </summary>
        public void CaptureState()
        { 
            gainBase = GetGain(); 
            rateBase = GetRate(); 
            scaleBase = GetScale(); 
        } 
        /// <summary>
        /// Sets all three ratios to the same factor and rescales each value from its base. For
        /// example, with bases 10, 4 and 2 and a factor of 2, this gives gain 20, rate 8 and scale
        /// 4.
        /// </summary>
        private void ApplyUniform(double factor)
        { 
            SetOffset(factor); 
            SetThreshold(factor); 
            SetWeight(factor); 
            SetGain(gainBase * factor); 
            SetRate(rateBase * factor); 
            SetScale(scaleBase * factor); 
        } 
        public virtual int[] GetIndices()
        { 
            return new int[0]; 
        } 
 
        public virtual int[] GetBreakpoints()
        { 
            return new int[0]; 
        } 
        /// <summary>
        /// Writes the setting selected by index and always returns false. An index of 7 or above,
        /// or a negative index, changes nothing.
        /// </summary>
        public bool ProcessCommand(int index, Object value)
        { 
            switch (index) 
            { 
                 
 
                case 0: 
                    // The incoming object is converted with the current gain as its fallback and
                    // then passed through MeshBuilder.AbsoluteValue. The ratio is new gain over
                    // gainBase, so with a base of 10, a gain of 20 gives an offset of 2. If the
                    // base is 0, the double division yields infinity or NaN instead of throwing.
                    SetGain(MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, GetGain()), 445, 423)); 
                    SetOffset(GetGain() / gainBase); 
                    // When linked, the new ratio overwrites threshold and weight and rescales rate
                    // and scale. Gain is recomputed as gainBase times offset, which gives back the
                    // same value.
                    if (GetEnabled()) 
                    { 
                        { 
                            ApplyUniform(GetOffset()); 
                            break; 
                        } 
 
                    } 
                    else 
                    { 
                        { 
                            break; 
                        } 
                    } 
 
                case 1: 
                    // Same pattern as case 0, applied to rate and its threshold ratio against
                    // rateBase.
                    SetRate(MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, GetRate()), 564, 558)); 
                    SetThreshold(GetRate() / rateBase); 
                    if (GetEnabled()) 
                    { 
                        { 
                            ApplyUniform(GetThreshold()); 
                            break; 
                        } 
 
                    } 
                    else 
                    { 
                        { 
                            break; 
                        } 
                    } 
 
                case 2: 
                    // Same pattern as case 0, applied to scale and its weight ratio against
                    // scaleBase.
                    SetScale(MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, GetScale()), 673, 699)); 
                    SetWeight(GetScale() / scaleBase); 
                    if (GetEnabled()) 
                    { 
                        { 
                            ApplyUniform(GetWeight()); 
                            break; 
                        } 
 
                    } 
                    else 
                    { 
                        { 
                            break; 
                        } 
                    } 
 
                case 3: 
                    // This is the reverse direction: the ratio is set directly, and gain follows
                    // as gainBase times offset, so an offset of 1.5 on a base of 10 gives a gain
                    // of 15.
                    SetOffset(MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, GetOffset()), 696, 674)); 
                    SetGain(gainBase * GetOffset()); 
                    if (GetEnabled()) 
                    { 
                        { 
                            ApplyUniform(GetOffset()); 
                            break; 
                        } 
 
                    } 
                    else 
                    { 
                        { 
                            break; 
                        } 
                    } 
 
                case 4: 
                    // Reverse direction for the rate pair: the threshold is set and the rate is
                    // derived from rateBase.
                    SetThreshold(MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, GetThreshold()), 768, 794)); 
                    SetRate(rateBase * GetThreshold()); 
                    if (GetEnabled()) 
                    { 
                        { 
                            ApplyUniform(GetThreshold()); 
                            break; 
                        } 
 
                    } 
                    else 
                    { 
                        { 
                            break; 
                        } 
                    } 
 
                case 5: 
                    // Reverse direction for the scale pair: the weight is set and the scale is
                    // derived from scaleBase.
                    SetWeight(MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, GetWeight()), 911, 917)); 
                    SetScale(scaleBase * GetWeight()); 
                    if (GetEnabled()) 
                    { 
                        { 
                            ApplyUniform(GetWeight()); 
                            break; 
                        } 
 
                    } 
                    else 
                    { 
                        { 
                            break; 
                        } 
                    } 
 
                case 6: 
                    // This is an unboxing cast. A value that is not a boxed bool throws
                    // InvalidCastException, and null throws NullReferenceException.
                    SetEnabled((bool)value); 
                    break; 
 
                default: 
                    break; 
 
            } 
            return false; 
        }
        /// <summary>
        /// Reads back by the same index layout that ProcessCommand uses. Doubles and the flag come
        /// back boxed, and any unmatched index yields null.
        /// </summary>
        public Object GetValue(int index)
        {  
            switch (index) 
            { 
                 
 
                case 0: 
                    return GetGain(); 
 
                case 1: 
                    return GetRate(); 
 
                case 2: 
                    return GetScale(); 
 
                case 3: 
                    return GetOffset(); 
 
                case 4: 
                    return GetThreshold(); 
 
                case 5: 
                    return GetWeight(); 
 
                case 6: 
                    return GetEnabled(); 
 
                case 7: 
                    return null; 
 
                default: 
                    break; 
 
            } 
            return null; 
        } 
 
        /// <summary>
        /// Builds each display label from resource lookups. Indices 0–4 go through
        /// TextFormatter.FormatText, index 5 uses a string Replace, and index 6 is a plain lookup.
        /// </summary>
        public String GetLabel(int index)
        { 
            switch (index) 
            { 
                 
 
                case 0: 
                    return TextFormatter.FormatText(Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513949)), StringDecoder.Decode(1825513623), StringDecoder.DecodeString5(1122166682), 210, 186); 
 
                case 1: 
                    return TextFormatter.FormatText(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167540)), StringDecoder.DecodeString3(1419167367), StringDecoder.ResolveString(1296867191), 72, 32); 
 
                case 2: 
                    return TextFormatter.FormatText(Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597096)), StringDecoder.DecryptString(65597394), StringDecoder.ResolveString3(1195819859), 953, 977); 
 
                case 3: 
                    return TextFormatter.FormatText(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209794)), StringDecoder.DecodeString2(673209455), StringDecoder.DecodeString(1266591561), 383, 279); 
 
                case 4: 
                    return TextFormatter.FormatText(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974135)), StringDecoder.ResolveString2(2082973935), StringDecoder.DecodeString4(877434348), 970, 930); 
 
                case 5: 
                    return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166518)).Replace(StringDecoder.DecodeString5(1122166705), StringDecoder.Decode(1825513797)); 
 
                case 6: 
                    return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296867190)); 
 
                default: 
                    break; 
 
            } 
            // Returned for any index that no case handles.
            return StringDecoder.ResolveString3(1195819591); 
        } 
        /// <summary>
        /// The count of addressable settings, matching indices 0–6 in ProcessCommand.
        /// </summary>
        public int GetDimension()
        {
            return 7;
        } 
        public bool IsClosed()
        { 
            return false; 
        } 
        public FontFamily CreateFontFamily(int index)
        { 
            return new FontFamily(); 
        } 

        /// <summary>
        /// These explicit members map the IFontProvider surface onto the public methods above, so
        /// both entry points share one implementation.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.ProcessCommand(index, value); }
        int IFontProvider.GetCount() { return this.GetDimension(); }
        bool IFontProvider.IsModified() { return this.IsClosed(); }
        FontFamily IFontProvider.GetFontFamily(int index) { return this.CreateFontFamily(index); }
        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetBreakpoints(); }

        /// <summary>
        /// Reads four bytes as a little-endian Int32 and advances the reader's stream by four,
        /// throwing EndOfStreamException if fewer bytes remain.
        /// </summary>
        internal static int ReadInt(BinaryReader reader, int key1, int key2)
        {
            return reader.ReadInt32();
        }

        /// <summary>
        /// The Rect3D struct is passed by ref, so the caller's value is read in place rather than
        /// copied.
        /// </summary>
        internal static double ReadRectX(ref Rect3D rect, int key1, int key2)
        {
            return rect.X;
        }

        /// <summary>
        /// Forwards directly to the Assimp importer, which applies the given post-processing steps
        /// while reading the file at path.
        /// </summary>
        internal static Assimp.ManagedAssimp.Scene ImportScene(string path, Assimp.ManagedAssimp.aiPostProcessSteps steps, int key1, int key2)
        {
            return Assimp.AssimpImporter.readFile(path, steps);
        }

        /// <summary>
        /// Stores the object on the AppDomain under the given name, replacing any entry that
        /// already uses that name.
        /// </summary>
        internal static void StoreData(AppDomain domain, string name, object data, int key1, int key2)
        {
            domain.SetData(name, data);
        }

        /// <summary>
        /// Detaches the handler from the Renamed event; removing a delegate that is not subscribed
        /// leaves the event unchanged.
        /// </summary>
        internal static void RemoveRenamedHandler(FileSystemWatcher watcher, RenamedEventHandler handler, int key1, int key2)
        {
            watcher.Renamed -= handler;
        }
    } 
} 
