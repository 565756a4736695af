namespace Geometry
{
	public class LineBatch
	{
		private VertexBufferManager manager;

		private ResourceHandle mesh;

		private System.Collections.Generic.List<CachedArcs> arcs;

		private System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D[]> pointPairs;

		private bool uploaded;

		private bool autoRefresh;

		private System.Windows.Media.Color color;

		private bool outlineEnabled;

		[System.Runtime.CompilerServices.SpecialName]
		public void SetAutoRefresh(bool value)
		{
			this.autoRefresh = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetOutlineEnabled(bool value)
		{
			this.outlineEnabled = value;
		}

		public LineBatch(VertexBufferManager manager)
		{
			this.manager = manager;
			this.arcs = new System.Collections.Generic.List<CachedArcs>();
			this.pointPairs = new System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D[]>();
			// Arc bounds are checked on every draw unless SetAutoRefresh(false) is called.
			this.autoRefresh = true;
		}

		public void Reset()
		{
			this.ReleaseResources();
		}

		private void ReleaseResources()
		{
			this.uploaded = false;
			// Without a manager there is no mesh or arc to release, and only the uploaded flag is
			// cleared.
			if (this.manager == null)
			{
				return;
			}
			// The arcs are disposed here, but pointPairs stay, so UploadVertices can rebuild from
			// them after Reset.
			this.manager.RemoveMesh(this.mesh);
			foreach (CachedArcs arc in this.arcs)
			{
				arc.Dispose();
			}
			this.arcs.Clear();
		}

		private void AddSegment(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end)
		{
			if (PathTrace.PointsDiffer(start, end, 770, 870))
			{
				this.arcs.Add(new CachedArcs(VectorMath.Direction(start, end), end, this.color, this.manager));
			}
		}

		public void ClearAll()
		{
			// ClearAll also drops the stored pairs, while Reset keeps them.
			this.ReleaseResources();
			this.pointPairs.Clear();
		}

		public void AddPointPair(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end)
		{
			this.pointPairs.Add(new System.Windows.Media.Media3D.Point3D[2] { start, end });
		}

		public void UploadVertices()
		{
			// Cleared first so DrawStrokes skips the mesh if there are no pairs or the upload does
			// not finish.
			this.uploaded = false;
			if (this.pointPairs.Count <= 0)
			{
				return;
			}
			// The color is read again on every upload, so a settings change shows only after the
			// next UploadVertices.
			this.color = SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString2(1906432527), BufferBase.ResolveNamedColor(720, 690));
			// Two vertices per stored pair, so 3 pairs give a 6-entry array, written in pair order
			// as start then end.
			ColoredVertex[] vertices = new ColoredVertex[this.pointPairs.Count * 2];
			int vertexIndex = 0;
			for (int pairIndex = 0; pairIndex < this.pointPairs.Count; pairIndex++)
			{
				vertices[vertexIndex++] = new ColoredVertex(this.pointPairs[pairIndex][0], this.color);
				vertices[vertexIndex++] = new ColoredVertex(this.pointPairs[pairIndex][1], this.color);
				// Only pairs whose points differ get a CachedArcs entry, so arcs can be shorter
				// than pointPairs.
				this.AddSegment(this.pointPairs[pairIndex][0], this.pointPairs[pairIndex][1]);
			}
			this.mesh = this.manager.CreatePointMesh(vertices.Length, this.manager.Context.VertexFormat, true);
			this.manager.SetVertexData<ColoredVertex>(this.mesh, vertices);
			this.uploaded = true;
		}

		public void DrawStrokes()
		{
			if (!this.uploaded || !this.outlineEnabled)
			{
				return;
			}
			// The index range is set before the autoRefresh check, so strokes still draw when
			// autoRefresh is off.
			this.manager.SetIndexRange(this.mesh, this.manager.Context.GetLineListType());
			if (!this.autoRefresh)
			{
				return;
			}
			foreach (CachedArcs item in this.arcs)
			{
				item.CheckBounds();
			}
		}

		[System.Security.SecuritySafeCritical]
		static LineBatch()
		{
			// The decoder is set up before any instance can read its color key in UploadVertices.
			StringDecoder.Initialize();
		}

		internal static float GetHeight(ref System.Drawing.SizeF value, int A_1, int A_2)
		{
			return value.Height;
		}

		internal static void DrawRectangle(System.Drawing.Graphics A_0, System.Drawing.Pen A_1, int A_2, int A_3, int A_4, int A_5, int A_6, int A_7)
		{
			A_0.DrawRectangle(A_1, A_2, A_3, A_4, A_5);
		}

		internal static double GetWidth(System.Windows.Media.FormattedText A_0, int A_1, int A_2)
		{
			return A_0.Width;
		}

		internal static object CreateInstance(System.Type A_0, int A_1, int A_2)
		{
			return System.Activator.CreateInstance(A_0);
		}

		internal static void SetBorderBrush(System.Windows.Controls.Border A_0, System.Windows.Media.Brush A_1, int A_2, int A_3)
		{
			A_0.BorderBrush = A_1;
		}

		internal static char GetCharAt(string A_0, int A_1, int A_2, int A_3)
		{
			return A_0[A_1];
		}
	}
}
