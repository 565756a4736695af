/*
 * Models a circular arc from three control points: Points[0] is the start, Points[1] the centre
 * (Pivot), Points[2] the end, and isFlipped sets the sweep direction. Edits from TryUpdate,
 * SetPoint and OnPointChanged move those points, set IsInitialized and RedrawPending, then call
 * RefreshIfNeeded. RefreshIfNeeded either uploads new vertices into the existing buffers or calls
 * RefreshGeometry, which tessellates the outline, recreates the Brush and handleBuffer segments
 * and recomputes bounds. The outline list is shared state: bounds, hit tests, segments and length
 * all come from it, so it must be rebuilt after the control points move. Contains is the on-arc
 * test used by snapping, splitting and bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using TORVITRO;
using PdfSharp.Drawing;

namespace Geometry
{
	public class ArcShape3 : Shape2
	{
		#region Properties
		/// <summary>
		/// Cached distance from centre to start. BuildOutline, UpdateRadius and the cheap path of
		/// RefreshIfNeeded recompute it from Points; TryUpdate index 5 sets it directly and moves
		/// the endpoints to match.
		/// </summary>
		private double radius;
		/// <summary>
		/// Sweep direction flag passed to ArcSpan, Tessellate, CircularArc and Contains; the
		/// constructor starts it at true.
		/// </summary>
		private bool isFlipped;
		/// <summary>
		/// Tessellated polyline made by BuildOutline with Z forced to 0; vertices, hit tests,
		/// segments and ComputeBounds2 read it.
		/// </summary>
		private PointList outline;
		/// <summary>
		/// Vertex segment for the three control-point handles; RefreshGeometry recreates it next to
		/// Brush with a fixed size of 3.
		/// </summary>
		private BufferSlot handleBuffer;
		/// <summary>
		/// When true, OnPointChanged keeps a moved endpoint on the current circle instead of
		/// letting the radius change.
		/// </summary>
		private bool lockRadius;

		/// <summary>
		/// Setting the radius while Enabled rebuilds the geometry at once. Points are not moved
		/// here, and BuildOutline then sets radius from the centre-to-start distance; TryUpdate
		/// index 5 is the path that moves the endpoints to a new radius.
		/// </summary>
		public double Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
				if (Enabled)
				{
					Context.ReleaseSegment(Brush);
					RefreshGeometry();
				}
			}
		}

		public bool IsFlipped
		{
			get
			{
				return isFlipped;
			}
			set
			{
				isFlipped = value;
				if (Enabled)
				{
					Context.ReleaseSegment(Brush);
					RefreshGeometry();
				}
			}
		}

		/// <summary>
		/// Read-only alias for the centre point, used by snapping, splitting and saving.
		/// </summary>
		public Point3D Pivot
		{
			get
			{
				return Points [1];
			}
		}
		#endregion


		#region Common
		/// <summary>
		/// Box over the tessellated outline rather than the control points, so it matches the state
		/// after the last BuildOutline.
		/// </summary>
		public override Rect ComputeBounds2 ()
		{
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			foreach (Point3D point in outline)
			{
				if (point.X < minX)
					minX = point.X;
				if (point.X > maxX)
					maxX = point.X;
				if (point.Y < minY)
					minY = point.Y;
				if (point.Y > maxY)
					maxY = point.Y;
			}
			return new Rect (minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// Switches OnPointChanged between radius-preserving snapping (true) and free endpoint
		/// moves (false).
		/// </summary>
		public void ResetState(bool value)
		{
			lockRadius = value;
		}

		/// <summary>
		/// Index takes the device draw mode and LayoutState marks the shape as an arc. When Label
		/// equals one specific key string, it is replaced by a localized resource text, another
		/// string and LayoutBase.NextId(), so each new arc gets a numbered label.
		/// </summary>
		public ArcShape3 ( string name, GeometryManager manager, bool initialize = true ) : base ( name, manager, initialize ) 
		{
			Index = manager.Device().GetDrawMode();
			LayoutState = ShapeKind.Arc;
			outline = new PointList ();
			isFlipped = true;
			if (Label == StringDecoder.ResolveString3 ( 1195819591 ))
			{
				Label = Localizer.ResourceLookup.GetString ( (object)StringDecoder.DecodeString5 ( 1122166485 ) ) + StringDecoder.DecodeString5 ( 1122166634 ) + LayoutBase.NextId().ToString();
			}
			HoveredFlag = true;
		}

		#endregion

		#region Duplication
		/// <summary>
		/// Copies only radius and isFlipped; the copy's outline is the empty list from its
		/// constructor until its geometry is rebuilt.
		/// </summary>
		protected override object CreateInstance ( bool initialize = true )
		{
			var copy = new ArcShape3 ( StringDecoder.DecodeString3 ( 1419167300 ), Context, initialize );
			copy.radius = radius;
			copy.isFlipped = isFlipped;
			return copy;
		}

		/// <summary>
		/// Sources of any other type are ignored, leaving this arc's radius and flag unchanged.
		/// </summary>
		protected override void OnCopied ( Shape2 source )
		{
			if ( ! ( source is ArcShape3 ) )
				return;
			var arc = ( ArcShape3 ) source;
			this.radius = arc.radius;
			this.isFlipped = arc.isFlipped;
		}

		/// <summary>
		/// Returns a new arc on the same Context; neither radius nor flag is carried over.
		/// </summary>
		protected override Shape2 CreateSnapshot ()
		{
			return new ArcShape3 ( StringDecoder.DecodeString2 ( 673209530 ), Context, true );
		}
		#endregion

		#region Serialize
		/// <summary>
		/// Indices match GetAttribute and GetLabel: 0–2 points, 3 flag, 4 sweep, 5 radius, 7
		/// selection, 8 colour. Index 6 has no case and goes straight to the common tail. Every
		/// index except 7 ends in the tail, which marks the shape for a full rebuild, forwards to
		/// the base and returns true.
		/// </summary>
		public override bool TryUpdate ( int index, object value )
		{
			switch (index)
			{
				case 0:
					this.ApplyPointOffset ( 0, ValueConverter2.ToPoint3D ( value, Points [ 0 ] ) );
					break;

				case 1:
					this.ApplyPointOffset ( 1, ValueConverter2.ToPoint3D ( value, Points [ 1 ] ) );
					break;

				case 2:
					this.ApplyPointOffset ( 2, ValueConverter2.ToPoint3D ( value, Points [ 2 ] ) );
					break;

				case 3:
					isFlipped = ValueConverter2.ToBoolean ( value, isFlipped );
					break;

				case 4:
				{
					// OpacityValue first holds the current sweep, then the new end angle. An
					// absolute value equal to the current sweep leaves the points alone, and a
					// negative input such as -45 is treated as 45.
					OpacityValue = CurveGeometry.ArcSpan ( Points [ 0 ], Points [ 1 ], Points [ 2 ], isFlipped );
					double sweep = Math.Abs ( LayoutBase.ToDouble ( value, OpacityValue ) );
					if ( OpacityValue == sweep )
					{
						break;
					}

					// New end angle is start angle plus or minus the sweep. Example: start 30,
					// sweep 90 gives 120 when flipped and -60 otherwise; only results above 360
					// wrap, so 300 + 90 becomes 30.
					double startAngle = PointMath.Angle ( Points [ 1 ], Points [ 0 ] );
					if ( isFlipped )
					{
						OpacityValue = startAngle + sweep;
					}
					else
					{
						OpacityValue = startAngle - sweep;
					}

					if ( OpacityValue > 360.0 )
					{
						OpacityValue = OpacityValue - 360.0;
					}

					Points [ 2 ] = PointMath.Polar ( Points [ 1 ], OpacityValue, radius );
					break;
				}
				case 5:
				{
					// Zero falls back to the previous radius. Both endpoints are then pushed along
					// their rays from the centre, keeping their angles; for example, with centre
					// (0,0) and start (3,4), radius 10 puts the start at (6,8).
					double previous = radius;
					radius = Math.Abs ( LayoutBase.ToDouble ( value, radius ) );
					if ( radius == 0.0 )
					{
						radius = previous;
					}

					Points [ 0 ] = PointMath.Polar ( Points [ 1 ], PointMath.Angle ( Points [ 1 ], Points [ 0 ] ), radius );
					Points [ 2 ] = PointMath.Polar ( Points [ 1 ], PointMath.Angle ( Points [ 1 ], Points [ 2 ] ), radius );
					break;
				}
				case 7:
					// A non-bool value throws InvalidCastException. An unchanged selection returns
					// false at once, and a change also returns false after its own refresh,
					// skipping the common tail.
					if ( IsSelected == ( bool ) value )
					{
						return false;
					}

					if ( Enabled )
					{
						// OnRendered runs before the state changes and OnChanged after it, with
						// the colour taken from the Renderer when one exists.
						OnRendered ();
					}

					this.IsSelected = ( bool ) value;
					if ( this.Renderer () != null )
					{
						this.FillColor2 = this.Renderer ().GetColor ();
					}

					if ( Enabled )
					{
						OnChanged ( EventArgs.Empty );
						RefreshIfNeeded ();
					}

					return false;

				case 8:
				{
					// An unchanged colour skips the notifications but still reaches the common
					// tail.
					if ( ColorParser.Parse ( value ) == FillColor2 )
					{
						break;
					}

					if ( Enabled )
					{
						OnRendered ();
					}

					FillColor2 = ColorParser.Parse ( value );
					if ( Enabled )
					{
						OnChanged ( EventArgs.Empty );
						RefreshIfNeeded ();
					}
					break;
				}
			}

			// Marks the shape for a full rebuild, so the RefreshIfNeeded below goes through
			// RefreshGeometry.
			IsInitialized = true;
			RedrawPending = true;
			base.TryUpdate ( index, value );
			RefreshIfNeeded ();
			return true;
		}

		/// <summary>
		/// Index 5 returns the live centre-to-start distance, not the radius field. Index 6 returns
		/// RotationAngle, which BuildOutline fills with the outline length. Any index outside 0–8
		/// gives null.
		/// </summary>
		public override object GetAttribute(int index)
		{
			switch (index)
			{
				case 0:
					return Points [ 0 ];

				case 1:
					return Points [ 1 ];

				case 2:
					return Points [ 2 ];

				case 3:
					return this.isFlipped;

				case 4:
					return CurveGeometry.ArcSpan ( Points [ 0 ], Points [ 1 ], Points [ 2 ], isFlipped );

				case 5:
					return PointMath.Distance ( Points [ 1 ], Points [ 0 ] );

				case 6:
					return this.RotationAngle;

				case 7:
					return this.IsSelected;

				case 8:
					return this.FillColor2;
			}

			return null;
		}

		/// <summary>
		/// Labels run in parallel to GetAttribute's indices; any other index gets a fallback
		/// string.
		/// </summary>
		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecryptString ( 65597058 );

				case 1:
					return StringDecoder.DecodeString ( 1266591577 );

				case 2:
					return StringDecoder.ResolveString2 ( 2082974097 );

				case 3:
					return StringDecoder.Decode ( 1825513977 );

				case 4:
					return StringDecoder.ResolveString ( 1296867145 );

				case 5:
					return StringDecoder.DecryptString ( 65597059 );

				case 6:
					return StringDecoder.DecodeString ( 1266591576 );

				case 7:
					return StringDecoder.ResolveString2 ( 2082974096 );

				case 8:
					return StringDecoder.Decode ( 1825513685 );
			}

			return StringDecoder.ResolveString ( 1296867048 );
		}

		/// <summary>
		/// Attributes are numbered 0 through 8.
		/// </summary>
		public override int GetCount()
		{
			return 9;
		}

		/// <summary>
		/// When selected, the colour attribute (8) is the only outline index; GetFaceIndices does
		/// the reverse, so 8 shows in exactly one of the two lists.
		/// </summary>
		public override int[] GetOutlineIndices()
		{
			if ( this.IsSelected )
			{
				return new int[] { 8 };
			}

			return base.GetOutlineIndices ();
		}

		public override int[] GetFaceIndices()
		{
			if ( ! this.IsSelected )
			{
				return new int[] { 8 };
			}

			return base.GetFaceIndices ();
		}
		#endregion

		#region Draw Styff
		/// <summary>
		/// Single polyline built from a copy of the tessellated outline.
		/// </summary>
		public override List<PointList> GetSegments()
		{
			var list = new List<PointList> ();
			list.Add ( outline.Copy () );
			return list;
		}

		/// <summary>
		/// Returns the exact arc as one CircularArc built from the control points and flag, not the
		/// tessellation.
		/// </summary>
		public override List<List<PathSegment>> GetPolylines()
		{
			var list = new List<List<PathSegment>> ();
			var segments = new List<PathSegment> ();
			list.Add ( segments );
			segments.Add ( new CircularArc ( PointMath.ToPoint ( Points [ 0 ] ), PointMath.ToPoint ( Points [ 2 ] ), ( PointMath.ToPoint ( Points [ 1 ] ) ), isFlipped ) );
			return list;
		}

		/// <summary>
		/// Projects the point radially onto the circle. Example: centre (0,0), radius 5, point
		/// (10,0) gives (5,0) when that spot lies on the arc; otherwise the base transform is used.
		/// </summary>
		public override Point3D Transform(Point3D point)
		{
			double angle = PointMath.Angle ( Points [ 1 ], point );
			var projected = PointMath.Polar ( Points [ 1 ], angle, radius );
			if ( ! Contains ( projected ) )
			{
				return base.Transform ( point );
			}

			return projected;
		}

		#endregion

		/// <summary>
		/// Resyncs the cached radius after Points were changed elsewhere.
		/// </summary>
		public void UpdateRadius()
		{
			radius = PointMath.Distance ( Points [ 1 ], Points.FirstPoint() );
		}

		#region Working Soils
		/// <summary>
		/// Order matters: BuildOutline must run first because the vertices come from outline.
		/// RedrawPending makes BuildVertices recompute bounds. The old Brush and handleBuffer are
		/// released before new segments sized to the current outline are created and filled.
		/// </summary>
		protected override void RefreshGeometry ()
		{
			RedrawPending = true;
			BuildOutline ();
			Context.ReleaseSegment(Brush);
			Context.ReleaseSegment(handleBuffer);
			var vertices = BuildVertices ();
			Brush = Context.CreateVertexSegment(vertices.Length, Context.Device().GetVertexFormat(), true);
			Context.UploadData(Brush, vertices);
			handleBuffer = Context.CreateVertexSegment ( 3, Context.Device().GetVertexFormat (), true);
			Context.UploadData (handleBuffer, BuildHandleVertices());
			base.RefreshGeometry ();
		}

		/// <summary>
		/// IsInitialized (set by edits) forces a full rebuild. Otherwise the radius is refreshed
		/// and vertices are uploaded into the existing Brush when the vertex count equals
		/// Brush.Slot. A count mismatch or any exception during upload falls back to
		/// RefreshGeometry. BuildOutline clears IsInitialized, so later calls take the cheap path
		/// until the next edit.
		/// </summary>
		protected override void RefreshIfNeeded ()
		{
			if ( Enabled )
			{
				if ( IsInitialized )
				{
					RefreshGeometry ();
				}
				else
				{
					radius = PointMath.Distance ( Points [ 1 ], Points.FirstPoint () );
					var vertices = BuildVertices ();
					if ( vertices.Length == Brush.Slot)
					{
						try
						{
							Context.UploadNonEmpty ( Brush, BuildVertices () );
							Context.UploadNonEmpty (handleBuffer, BuildHandleVertices());
						}
						catch
						{
							RefreshGeometry ();
						}
					}
					else
					{
						RefreshGeometry ();
					}
				}
			}
			base.RefreshIfNeeded ();
		}

		/// <summary>
		/// Needs exactly three points; otherwise the old outline stays. Z from the tessellation is
		/// dropped. RotationAngle ends up holding the polyline length; for example, outline (0,0),
		/// (3,4), (6,8) gives 5 + 5 = 10.
		/// </summary>
		private void BuildOutline ()
		{
			if (Points.Count != 3)
				return;

			var start = Points.FirstPoint();
			var center = Points [ 1 ];
			var end = Points.LastPoint();
			radius = PointMath.Distance ( center, start );		// radius

			List<double[]> coordinates = CurveMath.Tessellate ( start.X, start.Y, start.Z, center.X, center.Y, end.X, end.Y, end.Z, isFlipped, Shape2.DefaultDepth () );
			outline.Clear ();
			foreach (double[] point in coordinates)
				outline.Add (new Point3D (point[0], point[1], 0.0));

			OnChanged();
			IsInitialized=false;
			RotationAngle=0;
			for (int i=0; i<outline.Count-1; ++i)
				RotationAngle+= PointMath.Distance(outline[i],outline[i+1]);
		}
		/// <summary>
		/// One vertex per outline point, all in FillColor; bounds are recomputed first when
		/// RedrawPending is set.
		/// </summary>
		private ColoredVertex [] BuildVertices ()
		{
			if ( RedrawPending )
			{
				ComputeArcBounds ();
			}

			var vertices = new ColoredVertex [ outline.Count ];
			for (int i = 0; i < outline.Count; i++)
				vertices[i] = new ColoredVertex(outline[i],FillColor);
			return vertices;
		}
		/// <summary>
		/// Three handle vertices, matching the size-3 handleBuffer created in RefreshGeometry.
		/// </summary>
		private ColoredVertex [] BuildHandleVertices ()
		{
			return new ColoredVertex []
			              {
			              	new ColoredVertex ( Points [ 0 ], Shape2.DefaultBackground ), 
							new ColoredVertex ( Points [ 1 ], Shape2.DefaultBackground ), 
							new ColoredVertex ( Points [ 2 ], Shape2.DefaultBackground ), 
			              };
		}

		/// <summary>
		/// The first call creates three adorners in start, centre, end order, which SetPoint and
		/// OnPointChanged later reach as indices 0–2, and returns without refreshing. Later calls
		/// refresh the adorners when the camera zoom differs from ScaleFactor or IsInitialized is
		/// set, and cache the new zoom.
		/// </summary>
		protected override void OnChanged()
		{
			if ( Annotations.Count == 0 )
			{
				Annotations.Add ( new ResizeAdorner ( Points.FirstPoint (), Context ) );
				Annotations.Add ( new ResizeAdorner ( Points[1], Context ) );
				Annotations.Add ( new ResizeAdorner ( Points.LastPoint (), Context ) );
				return;
			}

			if ( ScaleFactor != Context.Device().GetCamera ().GetZoom() || IsInitialized )
			{
				ScaleFactor = Context.Device().GetCamera ().GetZoom ();
				foreach (var adorner in Annotations)
				{
					adorner.Refresh ();
				}
			}
		}

		/// <summary>
		/// The box starts from the two endpoints and grows to each circle extreme (right, top,
		/// left, bottom) that Contains places on the arc. Example: centre (0,0), radius 5, arc from
		/// (5,0) to (0,5): onRight and onTop hold, minX and minY fall back to the centre's 0, maxX
		/// = 5, maxY = 5, giving Rect(0,0,5,5).
		/// </summary>
		private void ComputeArcBounds ()
		{
			var start = PointMath.ToPoint ( Points [ 0 ] );
			var center = PointMath.ToPoint ( Points [ 1 ] );
			var end = PointMath.ToPoint ( Points [ 2 ] );
			PointMath2.Distance ( center, start );
			PointMath2.Distance ( center, end );
			Point top = new Point(center.X, center.Y + Radius);
			Point left = new Point(center.X - Radius, center.Y);
			Point bottom = new Point(center.X, center.Y - Radius);
			Point right = new Point(center.X + Radius, center.Y);
			bool onRight = Contains ( PointMath2.ToPoint3D(right) );
			bool onTop = Contains ( PointMath2.ToPoint3D(top) );
			bool onLeft = Contains ( PointMath2.ToPoint3D(left) );
			bool onBottom = Contains ( PointMath2.ToPoint3D(bottom) );
			var minX = Math.Min ( start.X, end.X );		// X min
			var maxY = Math.Max ( start.Y, end.Y );		// Y max
			var maxX = Math.Max ( start.X, end.X );		// X max
			var minY = Math.Min ( start.Y, end.Y );		// Y min
			// When an extreme is missing on one side but the arc passes the perpendicular axis,
			// that side's bound widens to the centre coordinate.
			if ( onLeft )
			{
				minX = left.X;
			}
			else if ( onTop || onBottom )
			{
				minX = Math.Min ( minX, center.X );
			}
			if ( onBottom )
			{
				minY = bottom.Y;
			}
			else if ( onRight || onLeft )
			{
				minY = Math.Min ( minY, center.Y );
			}
			if ( onRight )
			{
				maxX = right.X;
			}
			else if ( onTop || onBottom )
			{
				maxX = Math.Max ( maxX, center.X );
			}
			if ( onTop )
			{
				maxY = top.Y;
			}
			else if ( onRight || onLeft )
			{
				maxY = Math.Max ( maxY, center.Y );
			}
			// Min and Abs keep the width and height non-negative; ClipRect is then cleared before
			// UpdateBounds.
			Bounds = new Rect ( Math.Min ( minX, maxX ), Math.Min ( minY, maxY ), Math.Abs ( maxX - minX ), Math.Abs ( minY - maxY ) );
			ClipRect = Rect.Empty;
			UpdateBounds ();
		}
		#endregion

		protected override void ComputeBounds ()
		{
			ComputeArcBounds ();
		}
		/// <summary>
		/// Resets handleBuffer's topology to the device draw mode only when layout is pending, a
		/// Renderer exists and Shape2.AllowLoops is set.
		/// </summary>
		public override void UpdateLayout()
		{
			base.UpdateLayout();
			if (NeedsLayout && Renderer() != null && Shape2.AllowLoops)
			{
				Context.SetTopology ( handleBuffer, Context.Device().GetDrawMode() );
			}
		}

		/// <summary>
		/// For each outline segment AB, it compares |AB| with |AP| + |PB|; the difference is zero
		/// on the segment and grows with distance. Example: A(0,0), B(10,0), P(5,1) gives 2·√26 −
		/// 10 ≈ 0.198, which must be below DefaultMargin. An outline of zero or one point never
		/// hits.
		/// </summary>
		public override bool HitTest ( Point3D point )
		{
			if ( this.outline.Count <= 0 )
			{
				return false;
			}

			var previous = this.outline.FirstPoint ( );
			for ( int i = 1; i < this.outline.Count; ++i )
			{
				var current = this.outline [ i ];
				double deviation = Math.Abs ( PointMath.Distance ( previous, current ) - ( PointMath.Distance ( point, previous ) + PointMath.Distance ( point, current ) ) );
				if (deviation < Shape2.DefaultMargin)
				{
					return true;
				}
				previous = current;
			}
			return false;
		}

		/// <summary>
		/// Control points except the one at index `excluded`, then the quadrant points at 90, -90,
		/// 180 and 0 degrees that Contains places on the arc, in that order.
		/// </summary>
		public override List<Point3D> GetPoints ( int excluded )
		{
			var list = new List<Point3D> ();
			for ( int i = 0; i < Points.Count; ++i )
			{
				if ( i == excluded )
				{
					continue;
				}

				list.Add ( Points [ i ] );
			}

			Point3D quadrant = PointMath.Polar ( Points [ 1 ], 90.0, radius );
			if ( Contains ( quadrant ) )
			{
				list.Add ( quadrant );
			}

			quadrant = PointMath.Polar ( Points [ 1 ], -90.0, radius );
			if ( Contains ( quadrant ) )
			{
				list.Add ( quadrant );
			}

			quadrant = PointMath.Polar ( Points [ 1 ], 180.0, radius );
			if ( Contains ( quadrant ) )
			{
				list.Add ( quadrant );
			}

			quadrant = PointMath.Polar ( Points [ 1 ], 0, radius );
			if ( Contains ( quadrant ) )
			{
				list.Add ( quadrant );
			}
			return list;
		}
		/// <summary>
		/// Swapping start and end while toggling isFlipped keeps the same arc, now traced in the
		/// opposite direction.
		/// </summary>
		public override void SwapNeighbours()
		{
			OnRendered();
			Point3D first = Points [ 0 ];
			Points [ 0 ] = Points [ 2 ];
			Points [ 2 ] = first;
			isFlipped = !isFlipped;
			RaiseChanged ();
			base.SwapNeighbours();
		}

		/// <summary>
		/// With Alt held on an endpoint, the target point is cast onto the circle along the ray
		/// from the centre, and the nearest intersection is kept. Example: centre (0,0), radius 5,
		/// target (6,8) gives candidates (3,4) and (-3,-4), so (3,4) wins. This path indexes
		/// Annotations directly, so the adorners must already exist.
		/// </summary>
		public override void SetPoint ( int index, Point3D delta)
		{
			base.SetPoint(index,delta);
			if ((index == 0 || index == 2) && (Keyboard.Modifiers & ModifierKeys.Alt) > ModifierKeys.None)
			{
				Point3D moved = Points [ index ];
				moved.X += delta.X;
				moved.Y += delta.Y;
				Point3D[] candidates = Line2.IntersectLineCircle ( Pivot , moved, Pivot, radius  );
				moved = CurveMath.Nearest(candidates, moved);
				if ( index == 0 )
				{
					Points [ 0 ] = moved;
					Annotations [ 0 ].SetOrigin ( moved );
				}
				else
				{
					Points [ 2 ] = moved;
					Annotations [ 2 ].SetOrigin ( moved );
				}

				IsInitialized = true;
				RedrawPending = true;
				ComputeBounds();
				RefreshIfNeeded();
			}
			else
			{
				Point3D moved = Points [ index ];
				moved.X += delta.X;
				moved.Y += delta.Y;
				ApplyPointOffset ( index, moved );
			}
		}
		/// <summary>
		/// Moving the centre keeps it on the line through the arc midpoint and the old centre, at
		/// the foot of the perpendicular from the requested point. Moving an endpoint keeps the
		/// centre's distance from the chord midpoint and puts it on the side nearer the old centre.
		/// </summary>
		protected override void OnPointChanged ( int index, Point3D point )
		{
			if ( index == 1 )
			{
				Point3D midpoint = CurveGeometry.ArcMidpoint ( Points [ 1 ], Points [ 0 ], Points [ 2 ], isFlipped );
				Line2 axis = new Line2 ( midpoint, Points [ 1 ] );
				Line2 perpendicular = axis.PerpendicularThrough ( point );
				Points [ 1 ] = axis.Intersect ( perpendicular );
			}
			else if (lockRadius)
			{
				Point3D[] candidates = Line2.IntersectLineCircle(Pivot, point, Pivot, radius  );
				Point3D snapped = CurveMath.Nearest(candidates, point);
				if ( index == 0 )
				{
					Points [ 0 ] = snapped;
				}
				else
				{
					Points [ 2 ] = snapped;
				}

				double distance = PointMath.Distance ( PointMath.Midpoint ( Points.FirstPoint (), Points.LastPoint ()), Points [ 1 ] );
				Point3D chordMiddle = PointMath.Midpoint ( Points.FirstPoint (), Points.LastPoint ());
				Point3D pivot = Points [ 1 ];
				double chordAngle = PointMath.Angle ( Points.FirstPoint (), Points.LastPoint () );
				var below = PointMath.Polar ( chordMiddle, chordAngle - 90.0, distance );
				var above = PointMath.Polar ( chordMiddle, chordAngle + 90.0, distance );
				Points [ 1 ] = ( PointMath.Distance ( below, pivot ) < PointMath.Distance ( above, pivot ) ) ? below : above;
			}
			else
			{
				// Example: start (-4,0), end (4,0), centre (0,3) gives distance 3. Moving the end
				// to (6,0) puts the chord midpoint at (1,0), so the candidates are (1,-3) and
				// (1,3), and (1,3) is kept.
				double distance = PointMath.Distance (PointMath.Midpoint (Points.FirstPoint (), Points.LastPoint () ),Points [ 1 ] );
				Points [ index ] = point;
				Point3D chordMiddle = PointMath.Midpoint ( Points.FirstPoint (), Points.LastPoint ());
				Point3D pivot = Points [ 1 ];
				double chordAngle = PointMath.Angle ( Points.FirstPoint (), Points.LastPoint () );
				Point3D below = PointMath.Polar ( chordMiddle, chordAngle - 90.0, distance );
				Point3D above = PointMath.Polar ( chordMiddle, chordAngle + 90.0, distance );
				Points [ 1 ] = ( PointMath.Distance ( below, pivot ) < PointMath.Distance ( above, pivot ) ) ? below : above;
			}

			if (Annotations.Count > 0)
			{
				Annotations [ 0 ].SetOrigin ( Points [ 0 ] ) ;
				Annotations [ 1 ].SetOrigin ( Points [ 1 ] ) ;
				Annotations [ 2 ].SetOrigin ( Points [ 2 ] ) ;
			}
			// Marks the shape for a full rebuild before notifying the base.
			IsInitialized = true;
			RedrawPending = true;
			RefreshIfNeeded ();
			base.OnPointChanged ( index, point );
		}
		/// <summary>
		/// Reads nodes until the depth drops below the starting depth, looking only at node type 0.
		/// The three point names append to Points, so their order in the archive decides start,
		/// centre and end. Other names go to LoadIndex.
		/// </summary>
		protected override void OnBeforeLoad ( IArchive archive )
		{
			var depth = archive.GetDepth ( );
			do
			{
				archive.Read ( );
				if ( archive.GetNodeType () != 0 )
				{
					continue ;
				}

				string name = archive.GetName ( );

				if (name == StringDecoder.ResolveString2 ( 2082973871 ) )
				{
					Points.Add ( archive.ReadPoint () );
					continue ;
				}

				if (name == StringDecoder.ResolveString3 ( 1195819540 ) )
				{
					Points.Add ( archive.ReadPoint () );
					continue ;
				}
				if ( name == StringDecoder.Decode ( 1825513976 ) )
				{
					Points.Add ( archive.ReadPoint () );
					continue ;
				}

				if ( name == StringDecoder.DecodeString2 ( 673209491 ) )
				{
					isFlipped = archive.ReadBoolean () ;
					continue ;
				}

				LoadIndex ( archive );
			}
			while (archive.GetDepth() >= depth);
		}
		/// <summary>
		/// Writes start, centre, end and flag in that order.
		/// </summary>
		protected override void OnAfterLoad ( IArchive archive )
		{
			archive.Write ( StringDecoder.Decode ( 1825513493 ), Points.FirstPoint () );
			archive.Write ( StringDecoder.ResolveString3 ( 1195819540 ), Pivot ); 
			archive.Write ( StringDecoder.DecodeString4 ( 877434315 ), Points.LastPoint () );
			archive.Write ( StringDecoder.ResolveString ( 1296867031 ), isFlipped);
		}
		/// <summary>
		/// Binary counterpart of the archive reader: points are appended in read order, and unknown
		/// names are ignored here.
		/// </summary>
		protected override void ReadExtra ( BinaryReader reader, string name, DrillDocument document )
		{
			if ( name == StringDecoder.ResolveString ( 1296867026 ) )
				Points.Add ( PointSerializer.ReadPoint ( reader ) );
			else if ( name == StringDecoder.DecodeString4 ( 877434314 ) )
				Points.Add ( PointSerializer.ReadPoint ( reader ) );
			else if ( name == StringDecoder.DecryptString ( 65597056 ) )
				Points.Add ( PointSerializer.ReadPoint ( reader ) );
			else if ( name == StringDecoder.DecodeString5 ( 1122166767 ) )
				isFlipped = reader.ReadBoolean (  );
		}
		/// <summary>
		/// Writes start, centre, end and flag in the same order the reader appends them.
		/// </summary>
		protected override void OnSave ( BinaryWriter writer )
		{
			PointSerializer.WritePoint ( writer, StringDecoder.DecryptString ( 65597200 ), Points.FirstPoint () );
			PointSerializer.WritePoint ( writer, StringDecoder.ResolveString2 ( 2082974103 ), Pivot );
			PointSerializer.WritePoint ( writer, StringDecoder.DecodeString3 ( 1419167701 ), Points.LastPoint () );
			PointSerializer.WriteBool ( writer, StringDecoder.DecodeString2 ( 673209491 ), isFlipped );
		}
		/// <summary>
		/// Translates the cached outline in place without touching Points, and always reports true.
		/// </summary>
		protected override bool CanAddPoint ( Point3D offset )
		{
			for ( int i = 0; i < this.outline.Count; i += 1 )
			{
				Point3D current = this.outline [ i ];
				this.outline [ i ] = new Point3D ( current.X + offset.X,  current.Y + offset.Y, current.Z + offset.Z );
			}
			return true;
		}
		/// <summary>
		/// Control points are always transformed. Short outlines (under 10 points) are rebuilt from
		/// them, while longer ones are transformed point by point. The method always returns false.
		/// </summary>
		protected override bool CanTransform ( Matrix3D matrix )
		{
			for (int i = 0; i < Points.Count; ++i)
				Points [ i ] = matrix.Transform ( Points [ i ] );
			if (this.outline.Count < 10)
				RefreshGeometry ();
			else
				for (int j = 0; j < this.outline.Count; ++j)
					this.outline [ j ] = matrix.Transform ( this.outline [ j ] );
			return false;
		}
		#region Snaps and joints
		/// <summary>
		/// Ring test first: the point must lie within DefaultSpacing of the radius. Points near
		/// either endpoint are accepted, and coincident endpoints count as a full circle. Otherwise
		/// the angle must fall in the sweep: increasing from start to end when flipped, the other
		/// way when not. Example: flipped, start 350, end 20, angle 5 passes through the wrap
		/// branch.
		/// </summary>
		public override bool Contains ( Point3D point )
		{
			double distance = PointMath.Distance ( Points [ 1 ], point );
			if ( Math.Abs ( distance - radius ) > Shape2.DefaultSpacing  )
			{
				return false;
			}

			if ( PointMath.Distance ( Points [ 0 ], point ) < Shape2.DefaultSpacing  )
			{
				return true;
			}

			if ( PointMath.Distance ( Points [ 2 ], point ) < Shape2.DefaultSpacing )
			{
				return true;
			}

			if ( Points.FirstPoint () == Points.LastPoint () )
			{
				return true;
			}

			double angle = PointMath.Angle ( Points [ 1 ], point );
			double startAngle = PointMath.Angle ( Points [ 1 ], Points.FirstPoint () );
			double endAngle = PointMath.Angle ( Points [ 1 ], Points.LastPoint () );
			if ( this.isFlipped )
			{
				if ( startAngle < endAngle && angle > startAngle && angle < endAngle )
				{
					return true;
				}

				if ( startAngle > endAngle && ( angle < endAngle || angle > startAngle ) )
				{
					return true;
				}

				return false;
			}

			if ( startAngle > endAngle && startAngle > angle && endAngle < angle )
			{
				return true;
			}

			if ( startAngle < endAngle && ( angle < startAngle || angle > endAngle ) )
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// For arcs and circles, intersections of the two full circles are kept only if both shapes
		/// contain them; i-- keeps the loop index in step after RemoveAt. Other shapes combine
		/// depth 0 and depth 2 results, filtered by this arc's Contains.
		/// </summary>
		public override List<Point3D> GetSnapPoints ( Shape2 shape )
		{
			var list = new List<Point3D> ();
			if ( shape.Layout ( ) == ShapeKind.Arc )
			{
				var crossings = new List<Point3D> ( CurveMath.IntersectCircles ( Pivot, radius, ( shape as ArcShape3 ).Pivot, ( shape as ArcShape3 ).Radius ) );
				for (int i = 0; i < crossings.Count; ++i)
				{
					if ( ! Contains ( crossings [ i ] ) || ! shape.Contains ( crossings [ i ] ) )
					{
						crossings.RemoveAt ( i-- );
					}
				}
				return crossings;
			}

			if ( shape.Layout () == ShapeKind.Circle )
			{
				var crossings = new List<Point3D> ( CurveMath.IntersectCircles ( Pivot, radius, ( shape as RoundHandle ).Center, ( shape as RoundHandle ).Radius ) );
				for (int i = 0; i < crossings.Count; ++i)
				{
					if ( ! Contains ( crossings [ i ] ) || ! shape.Contains ( crossings [ i ] ) )
					{
						crossings.RemoveAt ( i-- );
					}
				}
				return crossings;
			}

			list.AddRange ( this.GetSnapPointsFor ( shape, 0 ) );
			list.AddRange ( this.GetSnapPointsFor ( shape, 2 ) );
			for ( int i = 0; i < list.Count; i += 1 )
			{
				if ( ! this.Contains ( list [ i ] ) )
				{
					list.RemoveAt ( i );
					i -= 1;
				}
			}
			return list;
		}
		/// <summary>
		/// Line, circle and arc cases intersect full circles with no arc-range filter; callers such
		/// as GetSnapPoints filter afterwards. The segment walk for other shapes needs three points
		/// and a positive depth, and keeps crossings the other shape contains.
		/// </summary>
		public override List<Point3D> GetSnapPointsFor ( Shape2 shape, int depth)
		{
			if ( shape.Layout () == ShapeKind.None || shape.Layout () == ShapeKind.Text )
			{
				return base.GetSnapPoints ( shape );
			}

			var list = new List<Point3D> ();
			if ( shape.Layout () == ShapeKind.Line )
			{
				var line = new Line2 ( shape.Points2 () [ 0 ], shape.Points2 () [ 1 ] );
				list.AddRange ( line.IntersectCircle ( Points [ 1 ], radius ) );
				return list;
			}

			if ( shape.Layout () == ShapeKind.Circle || shape.Layout () == ShapeKind.Arc )
			{
				Point3D center;
				double otherRadius;
				if ( shape.Layout () == ShapeKind.Circle )
				{
					center = ( ( RoundHandle ) shape ).Center;
					otherRadius = ( ( RoundHandle ) shape ).Radius;
				}
				else
				{
					center = ( ( ArcShape3 ) shape ).Pivot;
					otherRadius = ( ( ArcShape3 ) shape ).Radius;
				}

				list.AddRange ( CurveMath.IntersectCircles ( Points [ 1 ], radius, center, otherRadius ) );
				return list;
			}

			if ( Points.Count <= 2 || depth <= 0 )
			{
				return list;
			}

			foreach (var segment in shape.GetSegments ())
			{
				for (int i = 0; i < segment.Count - 1; ++i)
				{
					var edge = new Line2 ( segment [ i ], segment [ i + 1 ] );
					var crossings = edge.IntersectCircle ( Points [ 1 ], radius );
					foreach (var crossing in crossings)
					{
						if ( shape.Contains ( crossing ) )
						{
							list.Add ( crossing );
						}
					}
				}
			}

			return list;
		}
		/// <summary>
		/// Splits the arc at the clicked point projected onto the circle. No split happens if the
		/// point misses the outline or lands within DefaultSpacing of either end. Each clone moves
		/// one endpoint to the split, then refits its centre from the original Pivot; the two are
		/// linked as sibling and parent.
		/// </summary>
		public override List<Shape2> FindShapesAt ( Point3D point, bool recursive = true )
		{
			if ( ! HitTest ( point ) )
			{
				return base.FindShapesAt ( point, true );
			}

			Point3D split = PointMath.Polar ( Pivot, PointMath.Angle ( Pivot, point ), radius );
			if ( ! ( PointMath.Distance ( split, Points.FirstPoint () ) > Shape2.DefaultSpacing ) || ! ( PointMath.Distance ( split, Points.LastPoint () ) > Shape2.DefaultSpacing ) )
			{
				return base.FindShapesAt ( point, true );
			}

			var first = ( ArcShape3 ) Clone ();
			var second = ( ArcShape3 ) Clone ();
			first.OnPointChanged ( 2, split );
			first.OnPointChanged ( 1, Pivot );
			second.OnPointChanged ( 0, split );
			second.OnPointChanged ( 1, Pivot );
			first.Sibling ( second );
			second.Parent ( first );
			var result = new List<Shape2> ();
			result.Add ( first );
			result.Add ( second );
			return result;
		}
		#endregion

		#region Render
		/// <summary>
		/// Skipped when the bounds miss the clip or the outline length is under one point. Y is
		/// mirrored against the page height, so both angles are negated for DrawArc, and the sweep
		/// sign follows isFlipped.
		/// </summary>
		protected override void DrawFallback(XGraphics graphics,double lineWidth, GraphicsUnit unit, double scale, Rect clip )
		{
			if (!clip.Contains(Bounds ) && !clip.IntersectsWith (Bounds ))
			{
				return ;
			}

			if (ToPoints(RotationAngle, unit) < 1)
			{
				return ;
			}

			var pen = new XPen ( XColor.FromArgb ( FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B ), lineWidth);
			double x  = Points[0].X;
			double pageHeight = graphics.PageSize.Height/scale;
			double y  = Points [ 0 ].Y;
			var start = new Point3D ( x , FromPoints(pageHeight, unit) - y , 0);		// start point
			x  = Points [ 1 ].X;
			pageHeight = graphics.PageSize.Height/scale;
			y  = Points [ 1 ].Y;
			var center = new Point3D ( x , FromPoints(pageHeight, unit) - y , 0);		// arc center
			var startAngle = PointMath.Angle(center,start);
			var sweep = CurveGeometry.ArcSpan(Points [ 0 ], Points [ 1 ], Points [ 2 ],isFlipped);			// sweep angle
			if ( isFlipped )
			{
				sweep = 0.0 - sweep;
			}
			graphics.DrawArc(pen, ToPoints(center.X-radius, unit),ToPoints(center.Y-radius,unit), ToPoints(radius*2, unit), ToPoints(radius*2, unit), 0-startAngle, 0-sweep );
		}

		#endregion

		/// <summary>
		/// Always returns the shared Gray brush.
		/// </summary>
		internal static System.Windows.Media.SolidColorBrush GetBrush(int a, int b)
		{
			return System.Windows.Media.Brushes.Gray;
		}

		/// <summary>
		/// Returns the Z component; ref passes the struct by reference.
		/// </summary>
		internal static double ExtractZ(ref Point3D point, int key1, int key2)
		{
			return point.Z;
		}

		internal static double ExtractZ(ref Vector3D vector, int key1, int key2)
		{
			return vector.Z;
		}

		internal static Matrix3D GetIdentityMatrix(int key1, int key2)
		{
			return Matrix3D.Identity;
		}

		/// <summary>
		/// GetCultureInfo returns a cached read-only culture and throws CultureNotFoundException
		/// for unknown names.
		/// </summary>
		internal static System.Globalization.CultureInfo GetCulture(string name, int key1, int key2)
		{
			return System.Globalization.CultureInfo.GetCultureInfo(name);
		}
	}

}
