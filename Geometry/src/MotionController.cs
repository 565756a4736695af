/*
 * Keeps a 3D size (PosX/Y/Z) and a per-axis scale (PosU/V/W), both tied to a reference size
 * captured by SaveStartPosition, and exposes them and the IsBottom flag as indexed entries 0–6.
 * Writing a size through RunStep recomputes that axis's scale as size divided by reference.
 * Writing a scale recomputes that axis's size as reference times scale. While IsBottom is true,
 * each such write is spread to all three axes by ScaleUniform, so proportions are kept. GetValue,
 * GetName and GetAxisCount share the same index layout as RunStep, so the four must change
 * together.
 */
using System;
using System.Windows.Media;

namespace Geometry
{
    public partial class MotionController : BaseRecordSource
    {
        /// <summary>
        /// size saved as reference for the scale
        /// </summary>
        double startX, startY, startZ;

        private bool bot;
        /// <summary>
        /// While true, any size or scale edit through RunStep is applied to all three axes at once.
        /// </summary>
        public bool IsBottom
        {
            get { return bot; }
            set { bot = value; }
        }

        /// <summary>
        /// size of the region in x,y,z
        /// </summary>
        private double posX, posY, posZ;
        public double PosX
        {
            get { return this.posX; }
            set { this.posX = value; }
        }
        public double PosY
        {
            get { return this.posY; }
            set { this.posY = value; }
        }
        public double PosZ
        {
            get { return posZ; }
            set { posZ = value; }
        }

        /// <summary>
        /// scale in x,y,z
        /// </summary>
        private double posU, posV, posW;
        public double PosU
        {
            get { return this.posU; }
            set { this.posU = value; }
        }
        public double PosV
        {
            get { return this.posV; }
            set { this.posV = value; }
        }
        public double PosW
        {
            get { return this.posW; }
            set { this.posW = value; }
        }

        /// <summary>
        /// Starts in uniform mode with unit scales; sizes and reference sizes stay zero until set,
        /// so a scale edit before SaveStartPosition yields zero sizes.
        /// </summary>
        public MotionController() 
        {
            this.IsBottom = true;
            this.PosU = 1.0;
            this.PosV = 1.0;
            this.PosW = 1.0;
        }

        /// <summary>
        /// remember the current size as reference for the scale
        /// </summary>
        public void SaveStartPosition()
        {
            // Call after the sizes are set and before RunStep edits. PosU/V/W are not reset here,
            // so after re-basing the stored scales may not equal size divided by reference until
            // the next edit.
            this.startX = this.PosX;
            this.startY = this.PosY;
            this.startZ = this.PosZ;
        }

        /// <summary>
        /// scale with uniform ratio
        /// </summary>
        private void ScaleUniform(double scale)
        {
            // Every scale gets the same value and every size is rebuilt from its reference, e.g.
            // reference (10, 20, 4) with scale 1.5 gives sizes (15, 30, 6); earlier per-axis
            // differences are discarded.
            this.PosU = scale;
            this.PosV = scale;
            this.PosW = scale;
            this.PosX = this.startX * scale;
            this.PosY = this.startY * scale;
            this.PosZ = this.startZ * scale;
        }

        /// <summary>
        /// Returns a new empty array; it is virtual so derived classes can supply codes, and
        /// IFontProvider.GetIndexList forwards here.
        /// </summary>
        public virtual int[] GetAxisCodes()
        {
            return new int[] { };
        }

        public virtual int[] GetHeightCodes()
        {
            return new int[] { };
        }

        /// <summary>
        /// Indices 0–2 write a size, 3–5 a scale and 6 the mode; other indices change nothing, and
        /// the result is false on every path.
        /// </summary>
        public bool RunStep(int index, object value)
        {
            switch (index)
            {
                case 0:
                    this.PosX = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PosX), 24, 76);
                    // With startX 10 and a stored PosX of 15, PosU becomes 1.5; if startX is still
                    // zero the double division gives infinity or NaN instead of throwing.
                    this.PosU = this.PosX / this.startX;
                    // In uniform mode the ratio is copied to V and W and Y and Z are rebuilt; PosX
                    // is rewritten as startX times PosU, the value it already holds.
                    if (this.IsBottom)
                        this.ScaleUniform(this.PosU);
                    break;
                case 1:
                    this.PosY = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PosY), 181, 225);
                    this.PosV = this.PosY / this.startY;
                    if (this.IsBottom)
                        this.ScaleUniform(this.PosV);
                    break;
                case 2:
                    this.PosZ = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PosZ), 535, 579);
                    this.PosW = this.PosZ / this.startZ;
                    if (this.IsBottom)
                        this.ScaleUniform(this.PosW);
                    break;
                case 3:
                    this.PosU = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PosU), 111, 59);
                    // Here the scale leads and the size follows, e.g. startX 10 and PosU 2 give
                    // PosX 20.
                    this.PosX = this.startX * this.PosU;
                    if (this.IsBottom)
                        this.ScaleUniform(this.PosU);
                    break;
                case 4:
                    this.PosV = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PosV), 177, 229);
                    this.PosY = this.startY * this.PosV;
                    if (this.IsBottom)
                        this.ScaleUniform(this.PosV);
                    break;
                case 5:
                    this.PosW = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PosW), 148, 192);
                    this.PosZ = this.startZ * this.PosW;
                    if (this.IsBottom)
                        this.ScaleUniform(this.PosW);
                    break;
                case 6:
                    // Unboxing cast: a value that is not a boxed bool throws InvalidCastException.
                    // Turning the mode on does not rescale anything until the next size or scale
                    // edit.
                    this.IsBottom = (bool)value;
                    break;
            }
            return false;
        }
        /// <summary>
        /// Returns the boxed value for the same indices RunStep writes; any other index gives null.
        /// </summary>
        public object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    return this.PosX;
                case 1:
                    return this.PosY;
                case 2:
                    return this.PosZ;
                case 3:
                    return this.PosU;
                case 4:
                    return this.PosV;
                case 5:
                    return this.PosW;
                case 6:
                    return this.IsBottom;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Labels for indices 0–6 come from DocumentManager.Catalog lookups, most followed by a
        /// text replacement; other indices fall through to the fixed string after the switch.
        /// </summary>
        public string GetName(int index)
        {
            switch (index)
            {
                case 0:
                    return TextRendererBase.ReplaceText(DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871139896)), StringDecoder.DecryptString3(871140200), StringDecoder.ResolveCachedString(1265196680), 335, 316);
                case 1:
                    return TextRendererBase.ReplaceText(DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659605)), StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533623), 345, 298);
                case 2:
                    return TextRendererBase.ReplaceText(DocumentManager.Catalog.GetString(StringDecoder.DecryptString(428062983)), StringDecoder.DecryptString(428062822), StringDecoder.DecodeString4(978986673), 670, 749);
                case 3:
                    return TextRendererBase.ReplaceText(DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681439)), StringDecoder.DecryptString4(1188681630), StringDecoder.DecryptString2(920046720), 370, 257);
                case 4:
                    return TextRendererBase.ReplaceText(DocumentManager.Catalog.GetString(StringDecoder.DecodeText(1401823222)), StringDecoder.DecodeText(1401822902), StringDecoder.DecodeString2(417595877), 196, 183);
                case 5:
                    return DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196551)).Replace(StringDecoder.ResolveCachedString(1265196864), StringDecoder.DecryptString3(871140012));
                case 6:
                    return DocumentManager.Catalog.GetString(StringDecoder.DecodeString(1390533616));
            }
            return StringDecoder.DecodeString4(978986909);
        }
        /// <summary>
        /// Must equal the number of indices handled by RunStep, GetValue and GetName.
        /// </summary>
        public int GetAxisCount()
        {
            return 7;
        }
        public bool HasFeature()
        {
            return false;
        }
        public FontFamily GetDisplayFont(int index)
        {
            return new FontFamily();
        }

        /// <summary>
        /// Each interface member forwards one-to-one to a public method, so callers through
        /// IFontProvider see the same index layout; FormatHelper returns the height codes.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.RunStep(index, value); }
        string IFontProvider.GetLabel(int index) { return this.GetName(index); }
        int IFontProvider.GetCount() { return this.GetAxisCount(); }
        bool IFontProvider.IsModified() { return this.HasFeature(); }
        System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetDisplayFont(index); }
        int[] IFontProvider.GetIndexList() { return this.GetAxisCodes(); }
        int[] IFontProvider.FormatHelper() { return this.GetHeightCodes(); }
    }
}
