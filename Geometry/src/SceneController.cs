/*
 * Gathers up to two 3D points into a measurement annotation and hands back a copy of the finished
 * annotation as a new path node. AddPoint feeds each point both to the base point list and to the
 * annotation, and AddColoredPoint moves the annotation's second point for live preview.
 * SplitStroke clones the annotation onto a layer and then resets, so the next measurement starts
 * empty.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
namespace Geometry
{
	public class SceneController : PathRendererBase
	{
		/// <summary>
		/// Replaced by ResetPointCount and shared by AddPoint, AddColoredPoint and SplitStroke.
		/// </summary>
		private MeasureAnnotation measure;

		private CurvePathBuilder source;

		public CurvePathBuilder Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
			}
		}

		public SceneController(BufferManager bufferManager) : base(bufferManager)
		{
			this.measure = new MeasureAnnotation(StringDecoder.DecryptString4(1188681552), bufferManager, true);
		}

		public override void Dispose()
		{
			this.measure.Dispose();
			base.Dispose();
		}

		protected override void ResetPointCount()
		{
			this.measure.Dispose();
			// The old annotation is disposed before it is dropped, and the new one is built from
			// this.context rather than the constructor's bufferManager.
			this.measure = new MeasureAnnotation(StringDecoder.DecodeString2(417595552), this.context, true);
			base.ResetPointCount();
		}

		public override void AddPoint(Point3D point, PathNode node)
		{
			if (node != null)
			{
				// When the first click lands on a circle anchor, the annotation attaches to that
				// node and finishes at once, and the base point list stays empty.
				if (this.points.Count == 0 && node.GetAnchor() == ShapeKind.Circle)
				{
					if (this.measure.IsInitialized() != null)
					{
						this.isFinished = true;
						return;
					}
					this.measure.AttachFirst(node, point);
					this.measure.Finish();
					return;
				}
				if (this.points.Count == 0 && node.GetAnchor() == ShapeKind.Line)
				{
					if (this.measure.IsInitialized() == null || this.measure.IsRedrawPending() == null)
					{
						this.measure.AttachFirst(node, point);
						this.measure.Finish();
					}
					return;
				}
				if (this.points.Count == 0)
				{
					this.measure.AddPoint2(point);
					base.AddPoint(point, node);
					return;
				}
				// The second point closes the measurement; once Count reaches 2, further node
				// clicks are ignored.
				if (this.points.Count == 1)
				{
					this.measure.AddPoint2(point);
					base.AddPoint(point, node);
					this.measure.Finish();
					return;
				}
				return;
			}
			else
			{
				if (this.measure.IsInitialized() != null)
				{
					this.isFinished = true;
					return;
				}
				if (this.points.Count == 0)
				{
					this.measure.AddPoint2(point);
					base.AddPoint(point, node);
					return;
				}
				if (this.points.Count == 1)
				{
					this.measure.AddPoint2(point);
					base.AddPoint(point, node);
					this.measure.Finish();
					return;
				}
				// Without a node, a third point ends the stroke.
				this.isFinished = true;
				return;
			}
		}

		public override void AddColoredPoint(Point3D point, System.Windows.Media.Color color, PathNode node)
		{
			if (this.measure.IsInitialized() != null || ((PathNode)this.measure).IsInitialized())
			{
				// Index 1 is the second endpoint, so the annotation follows the cursor.
				this.measure.MovePoint(1, point);
				this.measure.Invalidate();
				this.measure.Render();
			}
		}

		public override List<PathNode> SplitStroke(Layer3 layer)
		{
			List<PathNode> list = new List<PathNode>{};
			MeasureAnnotation copy = (MeasureAnnotation)this.measure.Clone();
			copy.SetFillColor(layer.FillColor);
			copy.ApplyHostCanvas(layer);
			// The clone is taken first because the reset disposes the original.
			this.ResetPointCount();
			list.Add(copy);
			return list;
		}

		internal static int GetWheelDelta(System.Windows.Input.MouseWheelEventArgs e, int key1, int key2)
		{
			return e.Delta;
		}
	}
}
