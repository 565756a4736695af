/*
 * Builds nested tool paths for pocketing closed outlines, working pass by pass. A stack holds
 * lists of paths still to be offset. Each popped list is grouped into outlines with islands, and
 * each group is offset by the tool radius on the first pass, by initialStep straight after it and
 * by stepOver afterwards. The new outlines are pushed back to be offset again. Full circles, alone
 * or with one concentric circular island, are turned straight into concentric rings instead. Cut
 * paths are returned, while the horizontalSegments, rightOutline and scratchOutline fields are
 * rebuilt on each call and filled alongside.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class OutlineClipper
	{
		// Calculates cutter paths
		//
		private List<Polygon2> OffsetSegments( List<Polygon2> paths, double toolDiameter, double initialStep, double stepOver, bool keepIslands, bool firstPass, bool separateFirstPass )
		{
			double offset = 0;
			bool afterFirstPass = false;

			List<Polygon2> cutPaths;

			// Cleared first so that a cancel from an earlier run does not stop this one; it is
			// polled between groups and slicer calls, and a set flag returns the paths gathered so
			// far.
			CancelRequested = false;

			offset = ( firstPass ) ? toolDiameter / 2 : initialStep;
			afterFirstPass = false;

			cutPaths = new List<Polygon2>();
			horizontalSegments = new List<Polygon2>();
			rightOutline = new List<Polygon2>();

			Stack<List<Polygon2>> pending = new Stack<List<Polygon2>>();
			pending.Push( paths );

			scratchOutline = new List<Polygon2>();

			while ( pending.Count > 0 )
			{
				if ( CancelRequested )
					break;

				// Recomputed for every popped list. Only the first iteration has firstPass set, so
				// only it uses the tool radius; the next list popped uses initialStep, and later
				// ones use stepOver.
				offset = ( firstPass ) ? toolDiameter / 2 : stepOver;

				if ( afterFirstPass )
					offset = initialStep;

				List<Polygon2> current = pending.Pop();

				// Lists pushed by the first pass are tagged true, so they still get initialStep
				// when other pushes sit above them on the stack and they are popped later.
				if ( current.Count > 0 && current[ 0 ].Tag() != null && (bool)current[ 0 ].Tag() )
					offset = initialStep;

				List<OutlineNode> groups = WrapGroups( current );

				// Clearing the islands' own children here leaves the lifting step below with
				// nothing to move on the first pass.
				if ( firstPass && !keepIslands )
				{
					foreach ( OutlineNode group in groups )
					{
						foreach ( OutlineNode child in group.Children )
							child.Children.Clear();
					}
				}

				//
				// lift nested children up to the top level
				//
				List<OutlineNode> nested = new List<OutlineNode>();

				// Nodes two levels deep become groups of their own, so each group handled below
				// has at most one level of children, which are treated as islands.
				foreach ( OutlineNode group in groups )
				{
					foreach ( OutlineNode child in group.Children )
					{
						if ( child.Children.Count > 0 )
						{
							nested.AddRange( child.Children );
							child.Children.Clear();
						}
					}
				}

				if ( nested.Count > 0 )
					groups.AddRange( nested );

				foreach ( OutlineNode group in groups )
				{
					if ( group.Count <= 0 )
						continue;

					if ( CancelRequested )
						break;

					// A large arc with no children is taken as a full circle. With radius 10, tool
					// 2, initialStep 0.5 and stepOver 1, the rings fall at 9, 8.5, 7.5 and so on
					// down to 1.5. The next value, 0.5, is below the tool radius and ends the
					// loop.
					if ( group.First.Value.IsLargeArc && group.Children.Count == 0 )
					{
						//
						// circle without island - concentric rings
						//
						ArcSegment circle = group.First.Value;
						double radius = group.First.Value.Radius;

						radius -= toolDiameter / 2;

						bool firstRing = firstPass;

						// Makes the first decrement use initialStep; the flag is cleared after the
						// first ring, so later rings step by stepOver.
						afterFirstPass = true;

						List<Polygon2> rings = new List<Polygon2>();

						while ( radius >= toolDiameter / 2 )
						{
							Polygon2 ring = new Polygon2();

							Point3D centre = circle.GetCenterPoint();
							circle = new ArcSegment( centre.X + radius, centre.Y, centre.Z, centre.X, centre.Y, centre.Z, centre.X + radius, centre.Y, centre.Z, flipSide, circle.GetTag() );

							ring.Add( circle );

							// With separateFirstPass set, only the outermost ring of the first
							// pass goes to scratchOutline.
							if ( firstRing && separateFirstPass )
								scratchOutline.Add( ring.Clone() );
							else
								cutPaths.Add( ring.Clone() );

							horizontalSegments.Add( ring.Clone() );

							if ( afterFirstPass )
								radius -= initialStep;
							else
								radius -= stepOver;

							afterFirstPass = false;
							firstRing = false;

							rings.Add( ring );
						}

						RaiseChanged( rings );
					}
					else if ( group.First.Value.IsLargeArc &&
						group.Children.Count == 1 &&
						group.Children[ 0 ].First.Value.IsLargeArc &&
						group.First.Value.GetCenterPoint() == group.Children[ 0 ].First.Value.GetCenterPoint() )
					{
						//
						// circle with a concentric circular island
						//
						ArcSegment circle = group.First.Value;
						ArcSegment island = group.Children[ 0 ].First.Value;

						double radius = group.First.Value.Radius;
						double limit = island.Radius + toolDiameter / 2;

						// With outer radius 10, island radius 3, tool 2, initialStep 0.5 and
						// stepOver 1, limit is 4.5 and the stepped rings are 9, 8.5, 7.5, 6.5, 5.5
						// and 4.5.
						if ( initialStep != stepOver )
							limit += initialStep;

						radius -= toolDiameter / 2;

						afterFirstPass = true;

						int cutStart = cutPaths.Count;
						bool firstRing = firstPass;

						List<Polygon2> rings = new List<Polygon2>();

						while ( radius >= limit )
						{
							Polygon2 ring = new Polygon2();

							Point3D centre = circle.GetCenterPoint();
							circle = new ArcSegment( centre.X + radius, centre.Y, centre.Z, centre.X, centre.Y, centre.Z, centre.X + radius, centre.Y, centre.Z, flipSide, circle.GetTag() );

							ring.Add( circle );

							if ( firstRing && separateFirstPass )
								scratchOutline.Add( ring.Clone() );
							else
								cutPaths.Add( ring.Clone() );

							horizontalSegments.Add( ring.Clone() );

							if ( afterFirstPass )
								radius -= initialStep;
							else
								radius -= stepOver;

							afterFirstPass = false;
							firstRing = false;

							rings.Add( ring );
						}

						// Adds a ring exactly at the limit when the stepped rings stopped short of
						// it; unlike the stepped rings, it is not added to horizontalSegments.
						if ( rings.Count > 0 && rings[ rings.Count - 1 ][ 0 ].Radius > limit )
						{
							radius = limit;

							Polygon2 ring = new Polygon2();

							Point3D centre = circle.GetCenterPoint();
							circle = new ArcSegment( centre.X + radius, centre.Y, centre.Z, centre.X, centre.Y, centre.Z, centre.X + radius, centre.Y, centre.Z, flipSide, circle.GetTag() );

							ring.Add( circle );

							cutPaths.Add( ring.Clone() );
							rings.Add( ring );
						}

						// Ends with a ring that just clears the island. In the example above, the
						// last ring (4.5) is above 4, so a ring at 4 is added. When no stepped
						// ring was made, the starting radius is compared instead.
						if ( ( rings.Count > 0 ? rings[ rings.Count - 1 ][ 0 ].Radius : radius ) > island.Radius + toolDiameter / 2 )
						{
							radius = island.Radius + toolDiameter / 2;

							Polygon2 ring = new Polygon2();

							Point3D centre = circle.GetCenterPoint();
							circle = new ArcSegment( centre.X + radius, centre.Y, centre.Z, centre.X, centre.Y, centre.Z, centre.X + radius, centre.Y, centre.Z, flipSide, circle.GetTag() );

							ring.Add( circle );

							cutPaths.Add( ring.Clone() );
							rings.Add( ring );
						}

						// The innermost ring is moved from cutPaths to scratchOutline when this
						// group added one.
						if ( cutPaths.Count > cutStart )
						{
							scratchOutline.Add( cutPaths[ cutPaths.Count - 1 ] );
							cutPaths.RemoveAt( cutPaths.Count - 1 );
						}

						RaiseChanged( rings );
					}
					else
					{
						//
						// general outline with islands
						//
						List<Polygon2> offsets = new List<Polygon2>();

						List<Outline2> outlines = new List<Outline2>();
						List<Outline2> islands = new List<Outline2>();

						MeshSlicer slicer = new MeshSlicer();
						// If the offset outline comes back empty, the islands are not offset and
						// nothing is pushed, so this group produces no further passes.
						outlines.AddRange( MeshExtensions.ToRows( slicer.OffsetLeft( group.ToSegmentList(), offset ) ) ); // outline

						if ( CancelRequested )
							return cutPaths;

						if ( outlines.Count > 0 )
						{
							foreach ( OutlineNode child in group.Children )
							{
								MeshSlicer islandSlicer = new MeshSlicer();
								islands.AddRange( MeshExtensions.ToRows( islandSlicer.OffsetRight( child.ToSegmentList(), offset ) ) );

								if ( CancelRequested )
									return cutPaths;
							}

							// Overlapping offset islands are merged into one list before
							// MergeEdges combines them with the outlines.
							if ( islands.Count > 1 )
								islands = MeshExtensions.ToRows( MeshExtensions.MergeConnected( MeshExtensions.ToItems( islands ) ) );

							if ( islands.Count > 0 )
							{
								outlines = MergeEdges( outlines, islands );
								islands.Clear();
							}
						}

						if ( offset > 0 && !CancelRequested )
						{
							MeshSlicer containment = new MeshSlicer();

							// Drops any offset outline that encloses one of the group's original
							// islands. The index-- makes the loop re-read the entry that slid into
							// the removed slot.
							for ( int index = 0; index < outlines.Count; index++ )
							{
								Polygon2 outline = outlines[ index ].ToSegmentList();

								foreach ( OutlineNode child in group.Children )
								{
									if ( containment.ContainsContour( outline, child.ToSegmentList() ) )
									{
										outlines.RemoveAt( index-- );
										break;
									}

									if ( CancelRequested )
										return cutPaths;
								}
							}
						}

						foreach ( Outline2 outline in outlines )
						{
							// Closes an open outline with a segment from its end back to its
							// start, so each stored path is a closed loop.
							if ( outline.Count > 0 && outline.Last.Value.GetEndPoint() != outline.First.Value.GetStartPoint() )
								outline.AddLast( new ArcSegment( outline.Last.Value.GetEndPoint(), outline.First.Value.GetStartPoint(), null ) );

							offsets.Add( outline.ToSegmentList() );
							rightOutline.Add( outline.ToSegmentList().Clone() );

							if ( firstPass && separateFirstPass )
								scratchOutline.Add( outline.ToSegmentList().Clone() );
						}

						foreach ( Outline2 island in islands )
						{
							if ( island.Count > 0 && island.Last.Value.GetEndPoint() != island.First.Value.GetStartPoint() )
								island.AddLast( new ArcSegment( island.Last.Value.GetEndPoint(), island.First.Value.GetStartPoint(), null ) );

							offsets.Add( island.ToSegmentList() );
							horizontalSegments.Add( island.ToSegmentList().Clone() );

							if ( firstPass && separateFirstPass )
								scratchOutline.Add( island.ToSegmentList().Clone() );
						}

						RaiseChanged( offsets );

						// Tagging with firstPass is what makes these lists use initialStep when
						// popped.
						foreach ( Polygon2 path in offsets )
							path.Tag( firstPass );

						if ( offsets.Count > 0 )
						{
							// The pushed outlines come back through the loop for the next pass.
							// When the first pass is kept separate, its outlines go only to
							// scratchOutline and not to the cut paths.
							pending.Push( offsets );

							if ( !firstPass || !separateFirstPass )
								cutPaths.AddRange( MeshExtensions.ProjectItems( offsets ) );
						}
					}
				}

				// Only the iteration straight after the first sees afterFirstPass true; firstPass
				// stays false from here on.
				afterFirstPass = firstPass;
				firstPass = false;
			}

			return cutPaths;
		}
	}
}
