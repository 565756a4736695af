/*
 * Builds a circle interactively from clicked points in one of three modes: a centre with a preset
 * radius, a centre and a rim point, or three rim points. SetState picks the mode and how many
 * clicks finish the shape, and AddPoint collects those clicks through the base class. PaintPoint
 * draws a live preview. It adds the cursor position for a moment, computes the centre and radius,
 * tessellates the outline into a mesh, and then removes the cursor point again. The center and
 * radius fields are shared by the preview helpers and QuerySegments, which turns them into one
 * finished circle shape.
 */
using SlimDX;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using W = System.Windows;
using D = System.Drawing;
using System.Windows.Controls;
namespace Geometry
{
	public class CurveAnnotation : ToolPathBuilder
	{
		/// <summary>
		/// Current input mode. It decides which computation UpdatePreview and AddPoint run.
		/// </summary>
		private SplineKind state;
		private PointList outline;
		/// <summary>
		/// Set by SetSegmentLength for FixedRadius mode. FromCenterAndPoint and FromThreePoints
		/// overwrite it with the computed value.
		/// </summary>
		private double radius;
		private ResourceHandle guideMesh;
		/// <summary>
		/// True only in ThreePoints mode. It enables the polyline drawn through the clicked points.
		/// </summary>
		private bool showGuide;
		/// <summary>
		/// Centre from the latest successful computation; QuerySegments reads it.
		/// </summary>
		private Point3D center;
		private TextLayer textLayer;
		public SplineKind GetState()
		{
			return this.state;
		}

		/// <summary>
		/// StepCounter is the click count at which AddPoint sets Completed: 1 for FixedRadius, 2
		/// for CenterPoint, 3 for ThreePoints. Any other value leaves StepCounter and showGuide
		/// unchanged.
		/// </summary>
		public void SetState(SplineKind state)
		{
			this.state = state;
			if (this.state == SplineKind.FixedRadius)
			{
				showGuide = false;
				StepCounter = 1;
				return;
			}
			if (this.state == SplineKind.ThreePoints)
			{
				StepCounter = 3;
				showGuide = true;
				return;
			}
			if (this.state == SplineKind.CenterPoint)
			{
				showGuide = false;
				StepCounter = 2;
				return;
			}
		}

		/// <summary>
		/// Only FixedRadius keeps this value. In the other modes the next computation replaces it.
		/// </summary>
		public void SetSegmentLength(double length)
		{
			radius = length;
		}

		/// <summary>
		/// Starts in CenterPoint mode with two clicks to finish, and showGuide keeps its default
		/// false. Both preview meshes begin as placeholder vertices at the origin until the first
		/// preview replaces them.
		/// </summary>
		public CurveAnnotation(VertexBufferManager manager) : base(manager)
		{
			outline = new PointList();
			Options = manager.CreatePointMesh(2, manager.Context.GetVertexFormat(), true);
			manager.SetVertexData(Options, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(510, 396)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(457, 443))
			});
			guideMesh = manager.CreatePointMesh(3, manager.Context.GetVertexFormat(), true);
			manager.SetVertexData(guideMesh, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(359, 277)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(508, 398)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(196, 182))
			});
			Aborted = false;
			this.state = SplineKind.CenterPoint;
			StepCounter = 2;
			textLayer = manager.Context.CreateTextLayer(new D.Font(SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString4(1467999105), StringDecoder.DecodeString5(1434660792)), SettingsStore2.FieldAccessor.GetFloat(StringDecoder.DecodeString4(1467999104), 8f)));
		}

		public override void Dispose()
		{
			textLayer.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// In FixedRadius mode the first click is enough to compute the centre and outline. In
		/// CenterPoint mode the second click brings the count to 2, which equals StepCounter and
		/// completes the shape.
		/// </summary>
		public override void AddPoint(Point3D point, DrawingItem item)
		{
			base.AddPoint(point, item);
			// With a preset radius the single click is the centre.
			if (this.state == SplineKind.FixedRadius)
			{
				this.FromCenter();
			}
			if (StepCounter == PointBuffer.Count)
			{
				Completed = true;
			}
		}

		/// <summary>
		/// Recreates both preview meshes as origin placeholders so lines from the previous shape
		/// are not drawn again.
		/// </summary>
		protected override void ResetStepCounter()
		{
			Context.RemoveMesh(Options);
			Options = Context.CreatePointMesh(2, Context.Context.GetVertexFormat(), true);
			Context.SetVertexData(Options, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(821, 839)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(200, 186))
			});
			Context.RemoveMesh(guideMesh);
			guideMesh = Context.CreatePointMesh(3, Context.Context.GetVertexFormat(), true);
			Context.SetVertexData(guideMesh, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(733, 687)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(145, 227)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), System.Windows.Media.Colors.Black)
			});
		}

		/// <summary>
		/// Does nothing until at least one real click exists. For example, in CenterPoint mode with
		/// one click the buffer becomes [centre, cursor]. FromCenterAndPoint then sets the radius
		/// to their distance.
		/// </summary>
		private void UpdatePreview(Point3D point, System.Windows.Media.Color color)
		{
			if (PointBuffer.Count > 0)
			{
				outline.Clear();
				// The cursor is appended so the mode's computation sees it as the last point. It
				// is removed again at the end, so PointBuffer keeps only real clicks.
				PointBuffer.Add(point);
				SplineKind kind = this.state;
				if (kind != SplineKind.CenterPoint)
				{
					if (kind != SplineKind.FixedRadius)
					{
						if (kind == SplineKind.ThreePoints)
						{
							this.FromThreePoints();
						}
					}
					else
					{
						this.FromCenter();
					}
				}
				else
				{
					this.FromCenterAndPoint();
				}
				// The outline mesh is rebuilt only when the computation produced at least two
				// points. Otherwise the previous mesh stays.
				if (outline.Count > 1)
				{
					Context.RemoveMesh(Options);
					Options = Context.CreatePointMesh(outline.Count, Context.Context.GetVertexFormat(), true);
					ColoredVertex[] vertices = new ColoredVertex[outline.Count];
					for (int i = 0; i < outline.Count; i++)
					{
						vertices[i] = new ColoredVertex(outline[i], color);
					}
					Context.SetVertexData(Options, vertices);
				}
				if (showGuide)
				{
					// Two points give a single segment. Three points give a closed triangle, with
					// the first point repeated to close it.
					if (PointBuffer.Count == 2)
					{
						Context.RemoveMesh(guideMesh);
						guideMesh = Context.CreatePointMesh(2, Context.Context.GetVertexFormat(), true);
						Context.SetVertexData(guideMesh, new ColoredVertex[]
						{
							new ColoredVertex(PointBuffer[0], DrawingItem.AccentColor),
							new ColoredVertex(PointBuffer[1], DrawingItem.AccentColor)
						});
					}
					else
					{
						if (PointBuffer.Count == 3)
						{
							Context.RemoveMesh(guideMesh);
							guideMesh = Context.CreatePointMesh(4, Context.Context.GetVertexFormat(), true);
							Context.SetVertexData(guideMesh, new ColoredVertex[]
							{
								new ColoredVertex(PointBuffer[0], DrawingItem.AccentColor),
								new ColoredVertex(PointBuffer[1], DrawingItem.AccentColor),
								new ColoredVertex(PointBuffer[2], DrawingItem.AccentColor),
								new ColoredVertex(PointBuffer[0], DrawingItem.AccentColor)
							});
						}
					}
				}
				// Runs whether or not an outline was produced. Skipping it would leave the cursor
				// position stored as a click.
				PointBuffer.RemoveAt(PointBuffer.Count - 1);
				ReplTextBox.ForceCollect(733, 766);
			}
		}

		/// <summary>
		/// Draws nothing before the first click. The distance label and outline are drawn only when
		/// the preview produced outline points.
		/// </summary>
		public override void PaintPoint(Point3D location, System.Windows.Media.Color color, DrawingItem item)
		{
			if (PointBuffer.Count != 0)
			{
				this.UpdatePreview(location, color);
				if (outline.Count > 0)
				{
					Vector2 point = this.Context.Context.GetView().ConvertToScreen(CurvePath.ExtractX(ref location, 827, 862), ImageLibrary.GetY(ref location, 171, 252));
					// Places the label 5 pixels right of and below the cursor's screen position.
					Point3D point2 = new Point3D((double)(point.X + 5f), (double)(point.Y + 5f), 0.0);
					// The label shows the rounded distance from the first click to the cursor, not
					// necessarily the radius.
					double distance = ConfigRecord.RoundValue(VectorMath.Distance(PointBuffer.GetFirst(), location), 2, 858, 796);
					textLayer.DrawText(distance.ToString(), SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString5(1434660795), SubmitEventArgs.GetColor(90, 40)), point2);
					Context.SetIndexRange(Options, Context.Context.GetLineStrip());
				}
				if (showGuide)
				{
					if (PointBuffer.Count > 0)
					{
						Context.SetIndexRange(guideMesh, Context.Context.GetLineStrip());
					}
				}
			}
		}

		/// <summary>
		/// Returns exactly one circle built from the last computed center and radius. From the
		/// group it uses only the tint and the layer.
		/// </summary>
		public override System.Collections.Generic.List<DrawingItem> QuerySegments(ShapeGroup2 group)
		{
			System.Collections.Generic.List<DrawingItem> list = new System.Collections.Generic.List<DrawingItem>();
			CircleShape circle = new CircleShape(StringDecoder.DecryptString2(687115555), this.Context, true);
			circle.Points.Add(this.center);
			circle.SetRadius(this.radius);
			circle.Color = group.GetTint();
			circle.Finish();
			circle.Layer = group;
			list.Add(circle);
			return list;
		}

		/// <summary>
		/// Only in CenterPoint mode after the first click does this return an input request, with
		/// Tag 0. Every other case returns null.
		/// </summary>
		public override EditRequestArgs GetResult()
		{
			if (this.state == SplineKind.CenterPoint)
			{
				if (PointBuffer.Count == 1)
				{
					EditRequestArgs args = new EditRequestArgs();
					args.Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999229));
					args.IsRequested = true;
					args.Tag = 0;
					return args;
				}
			}
			return null;
		}

		/// <summary>
		/// Tag holds twice the centre-to-cursor distance. For example, centre (0,0,0) and point
		/// (3,4,0) give a distance of 5 and a Tag of 10.
		/// </summary>
		public override EditRequestArgs ProcessPoint(Point3D point, DrawingItem item)
		{
			if (this.state == SplineKind.CenterPoint)
			{
				if (PointBuffer.Count == 1)
				{
					EditRequestArgs args = new EditRequestArgs();
					args.Text = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115499));
					args.IsRequested = true;
					args.Tag = VectorMath.Distance(PointBuffer[0], point) * 2.0;
					return args;
				}
			}
			return null;
		}

		/// <summary>
		/// Tessellates from a point that VectorMath.Offset derives from the center and radius,
		/// around the center's X and Y. The returned Z values are dropped, so every outline point
		/// lies at z = 0.
		/// </summary>
		private void BuildOutline()
		{
			List<double[]> list;
			Point3D offset = VectorMath.Offset(this.center, 0.0, this.radius);
			list = Tolerances.TessellateCircle(CurvePath.ExtractX(ref offset, 463, 426), ImageLibrary.GetY(ref offset, 852, 771), PrintSettings.GetPointZ(ref offset, 66, 113), CurvePath.ExtractX(ref this.center, 577, 548), ImageLibrary.GetY(ref this.center, 826, 877), DrawingItem.DefaultScale);
			this.outline.Clear();
			foreach (double[] current in list)
			{
				this.outline.Add(new Point3D(current[0], current[1], 0.0));
			}
		}

		/// <summary>
		/// Acts only with exactly two points: the first is the centre and the last sets the radius.
		/// </summary>
		private void FromCenterAndPoint()
		{
			if (PointBuffer.Count == 2)
			{
				this.center = PointBuffer.GetFirst();
				this.radius = VectorMath.Distance(PointBuffer.GetFirst(), PointBuffer.GetLast());
				this.BuildOutline();
			}
		}

		/// <summary>
		/// Uses the preset radius unchanged and takes only the centre from the single point.
		/// </summary>
		private void FromCenter()
		{
			if (PointBuffer.Count == 1)
			{
				this.center = PointBuffer.GetFirst();
				this.BuildOutline();
			}
		}

		/// <summary>
		/// All three points must differ pairwise before the centre is computed. Otherwise center,
		/// radius and outline keep their earlier values. The radius is the distance from the first
		/// point to the centre.
		/// </summary>
		private void FromThreePoints()
		{
			if (PointBuffer.Count == 3)
			{
				if (PathTrace.PointsDiffer(this.PointBuffer[0], this.PointBuffer[1], 604, 568))
				{
					if (PathTrace.PointsDiffer(this.PointBuffer[0], this.PointBuffer[2], 333, 297))
					{
						if (PathTrace.PointsDiffer(this.PointBuffer[1], this.PointBuffer[2], 648, 748))
						{
							this.center = Tolerances.CircleCenter(this.PointBuffer[0], this.PointBuffer[1], this.PointBuffer[2]);
							this.radius = VectorMath.Distance(this.PointBuffer.GetFirst(), this.center);
							this.BuildOutline();
						}
					}
				}
			}
		}

        /// <summary>
        /// Runs StringDecoder.Initialize before any other member of this class is used.
        /// </summary>
        static CurveAnnotation()
        {
            StringDecoder.Initialize();
        }

		/// <summary>
		/// This helper and the ones after it act only when first XOR second equals the constant in
		/// their test. Otherwise they do nothing, and IsElementFocused returns false.
		/// </summary>
		internal static void ClearCollection(System.Collections.CollectionBase collection, int first, int second)
		{
			if ((second ^ first) == 22)
			{
				collection.Clear();
			}
		}

		internal static void SetHeight(W.FrameworkElement element, double height, int first, int second)
		{
			if ((second ^ first) == 120)
			{
				element.Height = height;
			}
		}

		internal static void SetOrientation(WrapPanel panel, Orientation orientation, int first, int second)
		{
			if ((second ^ first) == 61)
			{
				panel.Orientation = orientation;
			}
		}

		internal static bool IsElementFocused(W.UIElement element, int first, int second)
		{
			if ((second ^ first) != 115)
			{
				return false;
			}
			return element.IsFocused;
		}

		internal static void SetLayoutTransform(W.FrameworkElement element, W.Media.Transform transform, int first, int second)
		{
			if ((second ^ first) == 57)
			{
				element.LayoutTransform = transform;
			}
		}

		internal static void SetDialogValue(System.Windows.Forms.FolderBrowserDialog dialog, string value, int first, int second)
		{
			// One XOR value sets SelectedPath and another sets Description. Any other value leaves
			// the dialog untouched.
			int num = first ^ second;
			if (num == 52)
			{
				dialog.SelectedPath = value;
				return;
			}
			if (num == 51)
			{
				dialog.Description = value;
				return;
			}
		}
	}
}
