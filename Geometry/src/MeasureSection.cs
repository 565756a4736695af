using System.IO;
using TORVITRO;

namespace Geometry
{
	/// <summary>
	/// Reads units, scale, origin and version settings into values; the unit defaults to
	/// millimetres.
	/// </summary>
	public class MeasureSection : LayoutSection
	{
		public MeasureSection(LayoutDocument document) : base(document)
		{
			this.values[StringDecoder.DecodeString(1390533538)] = GraphicsUnit.Millimeter;
		}
		public override void ReadSection(string[] lines)
		{
		}
		/// <summary>
		/// Loops until end of stream or the section end marker; DoEvents keeps the UI responsive on
		/// large files.
		/// </summary>
		public override void ReadSection(StreamReader reader)
		{
			this.ReadValue(reader);
			while (this.rawValue != null && this.rawValue != StringDecoder.DecryptString(428063087))
			{
				DispatcherPump.DoEvents();
				string key = this.rawValue;
				if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString(1390532701), 878, 772))
				{
					this.ReadValue(reader);
					// Only group code 70 selects the unit: nonzero or unparsable gives
					// millimetres, zero gives inches.
					if (this.intValue == 70)
					{
						if (ConversionHelpers.ToIntOrDefault(this.rawValue, 1) != 0)
						{
							this.values[StringDecoder.DecodeText(1401823032)] = GraphicsUnit.Millimeter;
						}
						else
						{
							this.values[StringDecoder.DecodeString4(978986690)] = GraphicsUnit.Inch;
						}
					}
				}
				else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString2(417595726), 482, 392))
				{
					// This and the next two branches each read two consecutive pairs as a pair of
					// coordinates.
					this.ReadValue(reader);
					this.values[StringDecoder.DecryptString2(920046797)] = RotatableMeshNode.ParseDouble(this.rawValue, 49, 107);
					this.ReadValue(reader);
					this.values[StringDecoder.DecodeString4(978986600)] = RotatableMeshNode.ParseDouble(this.rawValue, 972, 918);
				}
				else if (PolylineVisual3D.StringEquals(key, StringDecoder.ResolveCachedString(1265196660), 347, 305))
				{
					this.ReadValue(reader);
					this.values[StringDecoder.DecodeString3(1596659693)] = RotatableMeshNode.ParseDouble(this.rawValue, 312, 354);
					this.ReadValue(reader);
					this.values[StringDecoder.DecryptString3(871139727)] = RotatableMeshNode.ParseDouble(this.rawValue, 134, 220);
				}
				else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString3(1596659692), 1004, 902))
				{
					this.ReadValue(reader);
					this.values[StringDecoder.DecodeText(1401823132)] = RotatableMeshNode.ParseDouble(this.rawValue, 142, 212);
					this.ReadValue(reader);
					this.values[StringDecoder.DecryptString4(1188681034)] = RotatableMeshNode.ParseDouble(this.rawValue, 951, 1005);
				}
				else if (PolylineVisual3D.StringEquals(key, StringDecoder.DecodeString4(978986601), 895, 789))
				{
					this.ReadValue(reader);
					// Unlike the branches above, this uses double.Parse directly, so a malformed
					// value throws and ends the whole load.
					this.values[StringDecoder.DecodeText(1401823133)] = double.Parse(this.rawValue);
					this.ReadValue(reader);
					this.values[StringDecoder.DecryptString4(1188681037)] = double.Parse(this.rawValue);
				}
				// Advances to the next key; pairs belonging to unrecognised keys are skipped one
				// at a time.
				this.ReadValue(reader);
			}
		}
		internal static System.Windows.Media.Matrix GetIdentityMatrix(int key1, int key2)
		{
			return System.Windows.Media.Matrix.Identity;
		}
	}
}
