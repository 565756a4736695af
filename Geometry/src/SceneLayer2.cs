/*
 * Builds a two-point linear dimension (a LinearDimension held in label) as the user supplies
 * points, and hands out a copy of it once it is queried. AddPoint feeds each click both to label
 * and to the base ToolPathBuilder's PointBuffer, whose count decides which point is being placed,
 * and sets Completed when no more input is accepted. PaintPoint drags the label's second point
 * while it is still live. QuerySegments clones the finished label into the requested group and
 * then calls ResetStepCounter, which replaces label with a fresh one so the next dimension starts
 * empty.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
namespace Geometry
{
    public class SceneLayer2 : ToolPathBuilder
    {
		private LinearDimension label;
		/// <summary>
		/// Externally supplied target exposed through Points; this class never reads it itself.
		/// </summary>
		private ClusterBuilder activeTarget;

		public ClusterBuilder Points
		{
			get { return activeTarget; }
		}

		public void SetActiveTarget (ClusterBuilder target)
		{
			activeTarget = target;
		}

		public SceneLayer2 (VertexBufferManager manager)
			: base(manager)
		{
			this.label = new LinearDimension ("line", manager, true);
		}

		public override void Dispose ()
		{
			this.label.Dispose ();
			base.Dispose ();
		}

		protected override void ResetStepCounter ()
		{
			this.label.Dispose ();
			// The old label is disposed before the field is overwritten; the new one is named
			// "plot", unlike the "line" made in the constructor.
			this.label = new LinearDimension ("plot", Context, true);
			base.ResetStepCounter ();
		}

		public override void AddPoint (Point3D point, DrawingItem item)
		{
			 // With no item picked, a label whose NeedsRedraw is already set ends input; otherwise
			 // the first and second free points build the label and any third point ends input.
			 if (item == null)
                {
                    if (this.label.NeedsRedraw != null)
                    {
                        Completed = true;
                        return;
                    }

                    if (PointBuffer.Count == 0)
                    {
                        this.label.AddPoint(point);
                        base.AddPoint(point, item);
                    }
                    else if (PointBuffer.Count == 1)
                    {
                        this.label.AddPoint(point);
                        base.AddPoint(point, item);
                        this.label.Finish();
                    }
                    else
                    {
                        Completed = true;
                    }
                    return;
                }

                // A picked item with ElementKind.Transform as the first point attaches the label
                // to that item and finishes it at once, rather than collecting two points.
                if (PointBuffer.Count == 0 && item.Transform == ElementKind.Transform)
                {
                    if (this.label.NeedsRedraw == null)
                    {
                        this.label.AttachTarget(item, point);
                        this.label.Finish();
                    }
                    else
                    {
                        Completed = true;
                    }
                    return;
                }

                    if (PointBuffer.Count == 0 && item.Transform == ElementKind.Indicator)
                    {
                        // Unlike the Transform case, an Indicator pick never sets Completed; it
                        // attaches only when NeedsRedraw or Name is null.
                        if (this.label.NeedsRedraw == null || this.label.Name == null)
                        {
                            this.label.AttachTarget(item, point);
                            this.label.Finish();
                        }
                        return;
                    }

                    // Once PointBuffer holds two or more points, a picked item falls through every
                    // branch and nothing changes.
                    if (PointBuffer.Count == 0)
                    {
                        this.label.AddPoint(point);
                        base.AddPoint(point, item);
                        return;
                    }
                    else if (PointBuffer.Count == 1)
                    {
                        this.label.AddPoint(point);
                        base.AddPoint(point, item);
                        this.label.Finish();
                        return;
                    }

        }

		public override void PaintPoint (Point3D point, System.Windows.Media.Color color, DrawingItem item)
		{
			// Point index 1 is the second end of the dimension, so it follows the cursor while the
			// label is live or highlighted.
			if (this.label.NeedsRedraw != null || this.label.IsHighlighted) {
				this.label.MovePoint (1, point);
				this.label.Reset2 ();
				this.label.Refresh2 ();
			}
        }

		public override List<DrawingItem> QuerySegments (ShapeGroup2 group)
        {
            List<DrawingItem> result = new List<DrawingItem>();
            // The clone is taken before ResetStepCounter disposes and replaces label, so the
            // returned item survives the reset.
            LinearDimension copy = (LinearDimension)this.label.Clone();

            copy.Color = group.GetTint();
            ((DrawingItem)copy).Layer = group;
            this.ResetStepCounter();
            result.Add(copy);
            return result;
		}

		internal static string[] LoadLines (string path, int key, int salt)
        {
			// Returns every line of the file at path, using File.ReadAllLines.
			return System.IO.File.ReadAllLines(path);
		}

		internal static Color PickColor (int index, int key)
        {
			// The XOR of key and index picks one of eight colours for results 95 to 102; for
			// example key 0 and index 95 gives Firebrick. Any other result returns the default
			// Color.
			int code = (key ^ index);
			if (code != 95)
			{
				if (code != 96)
				{
					if (code != 97)
					{
						if (code != 98)
						{
							if (code != 99)
							{
								if (code != 100)
								{
									if (code != 101)
									{
										if (code == 102)
										{
											return Colors.DarkBlue;
										}
									}
									else
									{
										return Colors.GreenYellow;
									}
								}
								else
								{
									return Colors.YellowGreen;
								}
							}
							else
							{
								return Colors.LightYellow;
							}
						}
						else
						{
							return Colors.DarkKhaki;
						}
					}
					else
					{
						return Colors.DarkOrange;
					}
				}
				else
				{
					return Colors.Tomato;
				}
			}
			else
			{
				return Colors.Firebrick;
			}
			return default(Color);
		}

		internal static double GetRectX (ref Rect3D rect, int key, int salt)
        {
            // Returns the X coordinate of rect.
            return rect.X;
        }

		internal static System.Windows.FontWeight GetFontWeight (System.Windows.Controls.Control control, int key, int salt)
        {
			// Returns the control's FontWeight, whatever salt and key are.
			int code = salt ^ key;
			if (code != 22)
			{
				return control.FontWeight;
			}
			return control.FontWeight;
		}
	}
}
