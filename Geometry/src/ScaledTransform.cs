/*
 * Holds three scale factors (X, Y, Z) and exposes them through an index-based get/set/label
 * interface, where keys 0, 1 and 2 select X, Y and Z. Values written through TryApplyValue go
 * through ValueConverter into the private fields. GetScaleValue reads them back, and BuildLabel
 * supplies a catalog-based display name for each key. The explicit IFontProvider members at the
 * end only forward to these public methods.
 */
using System;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class ScaledTransform : BaseRecordSource
    {
        /// <summary>
        /// The keys pick the axis: their XOR is 78 for X and 79 for Z at every call.
        /// </summary>
        internal static void AssignVectorAxis(ref Vector3D vector, double value, int key1, int key2)
        {
            // Only an XOR of exactly 78 writes X; any other result, not only 79, writes Z, and Y
            // is never touched (e.g. key1=3, key2=77 gives 78, so X).
            if ((key2 ^ key1) == 78)
                vector.X = value;
            else
                vector.Z = value;
        }

        /// <summary>
        /// The empty constructor leaves all three scales at the double default of 0 until a write
        /// occurs.
        /// </summary>
        double scaleX;
        double scaleY;
        double scaleZ;
        public double ReadScaleX() { return scaleX; }
        public void WriteScaleX(double value) { scaleX = value; }
        public double ReadScaleY() { return scaleY; }
        public void WriteScaleY(double value) { scaleY = value; }
        public double ReadScaleZ() { return scaleZ; }
        public void WriteScaleZ(double value) { scaleZ = value; }
        
        public ScaledTransform()
        {

        }

        /// <summary>
        /// Returns a new empty array on each call; being virtual, subclasses may supply their own
        /// list.
        /// </summary>
        public virtual int[] GetIndices()
        {
            return new int[]
            {
               
            };
        }

        /// <summary>
        /// Like GetIndices, returns a fresh empty array unless overridden.
        /// </summary>
        public virtual int[] GetOffsets()
        {
            return new int[]
            {
              
            };
        }

        //change set values e.g. strings, percent, int.. here too
        public bool TryApplyValue(int key, Object value)
        {
            // The current field value is passed as ValueConverter's second argument; keys other
            // than 0–2 change nothing.
            switch (key)
            {
                case 0:
                    WriteScaleX(ValueConverter.ToDouble(value, ReadScaleX()));
                    break;
                case 1:
                    WriteScaleY(ValueConverter.ToDouble(value, ReadScaleY()));
                    break;
                case 2:
                    WriteScaleZ(ValueConverter.ToDouble(value, ReadScaleZ()));
                    break;
            }


            // The result is false for every key, whether or not a field was written.
            return false;
        }

        //change get values e.g. strings, percent, int.. here too
        public Object GetScaleValue(int key)
        {

            // The double is returned boxed as object; any key outside 0–2 yields null.
            switch (key)
            {
                case 0:
                    return ReadScaleX();
                case 1:
                    return ReadScaleY();
                case 2:
                    return ReadScaleZ();
            }
            return null;

        }

        //change names here show up in the cad gui


        public String BuildLabel(int key)
        {


            switch (key)
            {
                case 0:
                    // Each case fetches a catalog string and then replaces one substring in it
                    // with another; no field values enter the label.
                    return DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659605))
                        .Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533604));
                case 1:
                    return DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062983))
                        .Replace(StringDecoder.DecryptString(428062822), StringDecoder.DecodeString4(978986531));
                case 2:
                    return DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681415))
                        .Replace(StringDecoder.DecryptString4(1188681630), StringDecoder.DecryptString2(920046604));
                default:
                    return StringDecoder.DecodeString2(417595552);
            }

        }

        // this number should -at least- be the amount of fields you can configure in the gui
        public int GetDimensionCount()
        {
            // Matches the three keys, 0 to 2, handled by the switches above.
            return 3;
        }

        //false if you dont want live updates of the settings catcherer in cad
        public bool IsSupported()
        {
            return false;
        }

        //font for value field
        public System.Windows.Media.FontFamily CreateFontFamily(int key)
        {
            // A new default FontFamily is built on each call; the key is ignored.
            return new System.Windows.Media.FontFamily();
              
        }



        /// <summary>
        /// These explicit interface members reach the public methods above only when called through
        /// an IFontProvider reference.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TryApplyValue(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetScaleValue(index); }
        string IFontProvider.GetLabel(int index) { return this.BuildLabel(index); }
        int IFontProvider.GetCount() { return this.GetDimensionCount(); }
        bool IFontProvider.IsModified() { return this.IsSupported(); }
        System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.CreateFontFamily(index); }
        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetOffsets(); }
    };    }
