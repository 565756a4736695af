/*
 * Holds four numeric settings (weight, spacing, columns and margin) that a DialogWindow edits by
 * index through TrySetValue, GetValue and GetName. Complete adds the owner's current selection to
 * the child list. Reset clears that list and the finished and active flags before the base reset.
 */
using System.Collections.Generic;

namespace Geometry
{
	public class TextStyle : ShapeBase, BaseRecordSource
	{
		private List<PathNode> children;

		private int weight;

		private int columns;

		private double spacing;

		private double margin;

		/// <summary>
		/// Returns the weight, the setting at index 0, not a flag.
		/// </summary>
		public int IsActive()
		{
			return weight;
		}

		public void SetWeight(int value)
		{
			weight = value;
		}

		/// <summary>
		/// Returns the column count, the setting at index 2.
		/// </summary>
		public int IsDone()
		{
			return this.columns;
		}

		public void SetColumns(int value)
		{
			this.columns = value;
		}

		public double GetSpacing()
		{
			return spacing;
		}

		public void SetSpacing(double value)
		{
			spacing = value;
		}

		public double GetMargin()
		{
			return margin;
		}

		public void SetMargin(double value)
		{
			margin = value;
		}

		public TextStyle(CurvePathBuilder builder, BufferManager buffers)
			: base(builder, buffers)
		{
			this.children = new List<PathNode>();
			weight = 0;
			this.columns = 0;
			spacing = 0.0;
			margin = 0.0;
		}

		public override List<PathNode> GetChildren()
		{
			return this.children;
		}

		public override void Complete()
		{
			base.Complete();
			// Each call appends, so calling Complete again without Reset keeps earlier entries and
			// can add duplicates.
			this.children.AddRange(Owner.get_Selected());
		}

		public override void Reset()
		{
			Finished = false;
			Active = false;
			this.children.Clear();
			base.Reset();
		}

		public bool ShowEditor()
		{
			DialogWindow dialog = new DialogWindow();
			dialog.SetSource(this);
			bool? flag = dialog.ShowDialog();
			// ShowDialog returns a nullable bool, so both null and false give false here.
			return flag == true;
		}

		/// <summary>
		/// Index order is 0 weight, 1 spacing, 2 columns, 3 margin. A value that fails the check
		/// leaves the old one in place. The method returns true for every index, even one that
		/// changes nothing.
		/// </summary>
		public virtual bool TrySetValue(int index, object value)
		{
			switch (index)
			{
				case 0:
				{
					// Conversion falls back to the current weight. The result is kept only if it
					// is positive.
					int num = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, weight), 782, 824);
					if (num > 0)
					{
						weight = num;
					}
					break;
				}
				case 1:
				{
					// Spacing, and margin below, accept zero but not negative results.
					double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, spacing), 403, 455);
					if (num >= 0.0)
					{
						spacing = num;
					}
					break;
				}
				case 2:
				{
					int num = GeometryBuilder.ComputeAbsolute(ValueConverter.ToInt32(value, this.columns), 55, 1);
					if (num > 0)
					{
						this.columns = num;
					}
					break;
				}
				case 3:
				{
					double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, margin), 720, 644);
					if (num >= 0.0)
					{
						margin = num;
					}
					break;
				}
			}
			return true;
		}

		public virtual object GetValue(int index)
		{
			object result;
			switch (index)
			{
				case 0:
					result = weight;
					break;
				case 1:
					result = spacing;
					break;
				case 2:
					result = this.columns;
					break;
				case 3:
					result = margin;
					break;
				default:
					result = null;
					break;
			}
			return result;
		}

		public virtual string GetName(int index)
		{
			string result;
			switch (index)
			{
				case 0:
					result = StringDecoder.DecodeText(1401822780);
					break;
				case 1:
					result = StringDecoder.DecryptString3(871140329);
					break;
				case 2:
					result = StringDecoder.DecodeString(1390533135);
					break;
				case 3:
					result = StringDecoder.DecryptString(428062915);
					break;
				default:
					// Any index outside 0 to 3 gets this fallback name, while GetValue returns
					// null.
					result = StringDecoder.DecryptString2(920046895);
					break;
			}
			return result;
		}

		public virtual int GetDimensionCount()
		{
			return 4;
		}

		public virtual bool SupportsPreview()
		{
			return false;
		}

		public virtual System.Windows.Media.FontFamily GetFontFamily(int index)
		{
			return null;
		}

		public virtual int[] GetSizes()
		{
			return new int[0];
		}

		public virtual int[] GetOffsets()
		{
			return new int[0];
		}

		static TextStyle()
		{
			// Runs once before any member is used, so the names in GetName can be looked up.
			StringDecoder.Initialize();
		}
	}
}
