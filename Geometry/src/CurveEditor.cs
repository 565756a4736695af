using System;

namespace Geometry
{
	/// <summary>
	/// The circle tool of the camera controller: TrajectoryView under the controller's names.
	/// Rectangular takes centre and rim, Round three points on the circle, and Adjusting the centre
	/// alone with the radius given as SegmentLength.
	/// </summary>
	public class CurveEditor : TrajectoryView
	{
		private EditorMode state;

		public CurveEditor(BufferManager manager)
			: base(manager)
		{
			state = EditorMode.Rectangular;
		}

		public new EditorMode State
		{
			get { return state; }
			set
			{
				state = value;
				if (value == EditorMode.Round)
				{
					base.State = CircleInputMode.ThreePoints;
				}
				else if (value == EditorMode.Adjusting)
				{
					base.State = CircleInputMode.CenterOnly;
				}
				else
				{
					base.State = CircleInputMode.CenterAndRim;
				}
			}
		}

		public double SegmentLength
		{
			set { Radius = value; }
		}

		internal static int SignOf(double value, int key1, int key2)
		{
			return Math.Sign(value);
		}
	}
}
