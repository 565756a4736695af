/*
 * Records the non-rapid moves fed to the simulator as a list of mesh segments and draws them
 * whenever pending changes are uploaded. ApplyEdit first passes each point to the base class. It
 * then either stretches the last segment, when the new point keeps its bearing and height, or
 * starts a new segment at the previously recorded point. Rapid moves only update the tracked
 * points. The segment list is shared between the building code and the draw loop in
 * UploadPendingChanges, so list additions and rebuilds of existing segments happen under a lock on
 * this instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Windows.Media.Media3D;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class SlideGroup : ToolpathSimulator
	{
		private BufferManager bufferManager;

		private BufferFactory bufferFactory;

		private List<MeshBuilder> meshes = new List<MeshBuilder>();

		/// <summary>
		/// End point of the most recent edit, rapid or not; a new segment starts here.
		/// </summary>
		private Point3D lastPoint;

		private Point3D previousPoint;

		public SlideGroup(SceneRenderer renderer)
			: base(renderer)
		{
			bufferManager = renderer.CreateStateBlock();
			bufferFactory = renderer.CreateVertexBuffer();
		}

		/// <summary>
		/// Disposes each segment, then the state block and vertex buffers, nulling those two fields
		/// so repeated calls skip them, and finally lets the base class clean up.
		/// </summary>
		public override void Dispose()
		{
			foreach (MeshBuilder item in meshes)
			{
				item.Dispose();
			}
			if (bufferManager != null)
			{
				bufferManager.Dispose();
				bufferManager = null;
			}
			if (bufferFactory != null)
			{
				bufferFactory.DisposeAll();
				bufferFactory = null;
			}
			base.Dispose();
		}

		public override void Simulate(double x, double y, double z, double w)
		{
			base.Simulate(x, y, z, w);
		}

		/// <summary>
		/// Drawing holds the same lock as list additions and rebuilds, so a segment is not drawn
		/// while it is being added or reshaped.
		/// </summary>
		protected override void UploadPendingChanges()
		{
			lock (this)
			{
				for (int i = 0; i < meshes.Count; i++)
				{
					meshes[i].Draw();
				}
			}
			base.UploadPendingChanges();
		}

		protected override void ApplyEdit(Point3D point, bool rapid)
		{
			base.ApplyEdit(point, rapid);
			// Rapid moves add no geometry but still advance the tracked points below.
			if (!rapid)
			{
				// With no segments yet, the first one starts at lastPoint, which begins at the
				// default origin; a move that changes only Z is skipped.
				if (meshes.Count <= 0)
				{
					if (lastPoint.X != point.X || lastPoint.Y != point.Y)
					{
						AddSegment(lastPoint, point);
					}
				}
				else
				{
					RotatableMeshNode last = (RotatableMeshNode)meshes[meshes.Count - 1];
					if (ItemEditorWindow.PointsDiffer(last.GetTriangles(), point, 847, 827))
					{
						// Bearings of 360 are folded to 0 so headings on the wrap-around compare
						// equal.
						double currentAngle = Point3DExtensions.Bearing(last.GetTriangles(), Point3DExtensions.VectorToPoint(last.GetDirection()));
						if (currentAngle == 360.0)
						{
							currentAngle = 0.0;
						}
						double newAngle = Point3DExtensions.Bearing(last.GetTriangles(), point);
						if (newAngle == 360.0)
						{
							newAngle = 0.0;
						}
						// For example, if the last segment heads at 90 and the new point lies on
						// that same bearing from its start at the same height, the segment is
						// re-aimed and lengthened in place rather than adding another mesh.
						if (currentAngle == newAngle && lastPoint.Z == point.Z)
						{
							last.SetDirection(Point3DExtensions.ToVector(point));
							last.Configure(1.0, 1.0, Point3DExtensions.Distance3D(last.GetTriangles(), point), false);
							last.Initialize();
							lock (this)
							{
								((MeshBuilder)last).Build();
							}
						}
						else if (lastPoint.X != point.X || lastPoint.Y != point.Y)
						{
							// A change of bearing or height starts a new segment, unless the move
							// is purely vertical.
							AddSegment(lastPoint, point);
						}
					}
				}
			}
			previousPoint = lastPoint;
			lastPoint = point;
		}

		private void AddSegment(Point3D start, Point3D end)
		{
			// The segment is placed at start, aimed at end, and given the 3D distance as its
			// length. It is built before it joins the shared list, so the draw loop never sees it
			// half built.
			RotatableMeshNode segment = new RotatableMeshNode(bufferManager);
			segment.SetPosition(start);
			segment.SetDirection(Point3DExtensions.ToVector(end));
			((MeshBuilder)segment).SetColor(Marker.ResolveColor(398, 499));
			((CircleMeshBuilder)segment).SetRingCount(1);
			((CircleMeshBuilder)segment).SetSegmentCount(16);
			segment.Configure(1.0, 1.0, Point3DExtensions.Distance3D(start, end), false);
			segment.Initialize();
			((MeshBuilder)segment).Build();
			lock (this)
			{
				meshes.Add(segment);
			}
		}

		[SecuritySafeCritical]
		static SlideGroup()
		{
			StringDecoder.Initialize();
		}

		internal static string Concatenate(string first, string second, string third, string fourth, int check1, int check2)
		{
			return first + second + third + fourth;
		}

		internal static Delegate CombineDelegates(Delegate first, Delegate second, int check1, int check2)
		{
			return Delegate.Combine(first, second);
		}

		internal static object ItemAt(ArrayList list, int index, int check1, int check2)
		{
			return list[index];
		}

		internal static Point3D SubtractVector(Point3D point, Vector3D vector, int check1, int check2)
		{
			return point - vector;
		}

		internal static SlimDX.Result TranslateMatrix(MatrixStack stack, float x, float y, float z, int check1, int check2)
		{
			return stack.Translate(x, y, z);
		}
	}
}
