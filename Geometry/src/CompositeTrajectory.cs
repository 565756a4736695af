/*
 * Groups several profiles and reports a box hit if any of them hits the face. The list starts
 * empty and is filled through GetSegments.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Geometry
{
	public class CompositeTrajectory : ProfileBase
	{
		private List<ProfileBase> segments;
		[SpecialName()]
		public List<ProfileBase> GetSegments()
		{
			// The live list is returned, so callers add segments through it.
			return segments;
		}

		public CompositeTrajectory(double radius, double height) : base(radius, height)
		{
			this.segments = new List<ProfileBase>();
		}

		public override bool StepCandidate(ref Box3D box, MeshFace face)
		{
			bool hit = false;
			// No early exit: every segment gets the ref box, so each one can update it in turn. An
			// empty list returns false.
			foreach (ProfileBase segment in this.segments)
			{
				if (segment.StepCandidate(ref box, face))
				{
					hit = true;
				}
			}
			return hit;
		}

		internal static void DrawCell(Graphics graphics, System.Drawing.Brush brush, int x, int y, int width, int height, int key1, int key2)
		{
			while ((key2 ^ key1) != 66)
			{
			}
			graphics.FillRectangle(brush, x, y, width, height);
		}

		internal static FontWeight SelectFontWeight(int first, int second)
		{
			while ((second ^ first) != 120)
			{
			}
			return FontWeights.Bold;
		}
	}
}
