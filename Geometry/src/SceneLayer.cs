using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Geometry
{
	/// <summary>
	/// Represents a group of faces together with their extruded copies.
	/// </summary>
	public class SceneLayer : DrawingItem
	{
		private List<FaceGroup> faces;
		private List<FaceGroup> extrudedFaces;
		private MeshBuilder2 mesh;
		private bool extrude;
		private bool isRendering;
		private bool isResetting;

		public List<FaceGroup> GetChildren()
		{
			return faces;
		}
		
		public void SetActive(bool value)
		{
			extrude = value;
		}

#region Implemented Abstract Methods
		/// <summary>
		/// Gets or sets the view port.
		/// </summary>
		public override BufferManager ViewPort
		{
			get { return view; }
			set { view = value; }
		}

#endregion
#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="name">The default name of the object.</param>
		/// <param name="context">The vertex buffer manager this object belongs to.</param>
		/// <param name="viewPort">The view port this object belongs to.</param>
		/// <param name="initialize">If true initializes the object with a default value.</param>
		public SceneLayer(string name, VertexBufferManager context, BufferManager viewPort, bool initialize = true)
		: base(name, context, viewPort, initialize)
		{
			Style = ElementKind.Faces;
			faces = new List<FaceGroup>();
			extrudedFaces = new List<FaceGroup>();
			isRendered = true;
			extrude = true;
			
			// change the default name
			if(Label == StringDecoder.DecryptString2(687115555))
				Label = Localizer.Creator.GetString(StringDecoder.Decrypt(957506144)) + StringDecoder.Decrypt(957506147) + Id;
		}
		
#endregion
#region Methods

		/// <summary>
		/// Public method to bind the object and all its faces.
		/// </summary>
		/// <param name="context">Vertex buffer manager.</param>
		/// <param name="viewPort">View port.</param>
		public override void Bind(VertexBufferManager context, BufferManager viewPort)
		{
			base.Bind(context, viewPort);
			
			foreach(FaceGroup f in faces)
			{
				f.Bind(context, viewPort);
				f.BuildVertices();
			}
			
			foreach(FaceGroup f in extrudedFaces)
			{
				f.Bind(context, viewPort);
				f.BuildVertices();
			}
		}

		
		#region Dispose methods
		public override void Dispose()
		{
			ClearFaces();
			base.Dispose();
		}

		private void ClearFaces()
		{
			foreach(FaceGroup f in faces)
				f.ResetBounds();
			
			faces.Clear();
			
			foreach(FaceGroup f in extrudedFaces)
				f.ResetBounds();
			
			extrudedFaces.Clear();
			
			if(mesh != null)
				mesh.Dispose();
		}
		#endregion

		
		protected override object CreateInstance(bool initialize)
		{
			SceneLayer item = new SceneLayer(StringDecoder.DecodeString2(1906432652), Context, view, initialize);
			// Only the base faces are cloned. The copy creates its extruded faces again when
			// Finish or GetInputs runs.
			item.extrude = extrude;
			
			foreach(FaceGroup f in faces)
				item.faces.Add(f.Clone());
			
			return item;
		}

		
		protected override void CopyExtras(DrawingItem source)
		{
			SceneLayer rhs = (SceneLayer)source;
			
			extrude = rhs.extrude;

			
			// Existing faces and extruded copies are dropped before cloning, so Finish rebuilds
			// extruded copies from the new faces only.
			ClearFaces();
			
			foreach(FaceGroup f in rhs.faces)
				faces.Add(f.Clone());
			
			Finish();
			base.CopyExtras(source);
		}
		
		
		#region Clone and Copy functions
		protected override DrawingItem CreateEmpty()
		{
			return new SceneLayer(StringDecoder.DecodeString3(1540053451), Context, view, true);
		}

		#endregion

		#region Cached matrix operations
		protected override void ComputeBounds()
		{
			Bounds3D = GetBounds3D();

			// Rebuild the highlight mesh
			if(mesh != null)
				mesh.Dispose();
			// The highlight mesh is sized to the bounds, so any change to the faces needs
			// ComputeBounds to keep the highlight aligned.
			mesh = MeshBuilder2.Build(Context, Bounds3D, MeshPart.Default, ColorConverter.ToArgb(DrawingItem.HighlightColor));
			base.ComputeBounds();
		}

		/// <summary>
		/// Recalculates the bounds of all faces.
		/// </summary>
		public override void InitializeGeometry()
		{
			foreach(FaceGroup f in faces)
				f.RecalculateBounds();

			if(extrude)
				foreach(FaceGroup f in extrudedFaces)
					f.RecalculateBounds();

			base.InitializeGeometry();
		}
		#endregion
		
		#region Operations
		/// <summary>
		/// Union of the base faces only. For example, faces spanning x 0..1 and x 3..5 give X = 0
		/// and SizeX = 5. No faces gives Rect3D.Empty.
		/// </summary>
		protected override System.Windows.Media.Media3D.Rect3D GetBounds3D()
		{
			// calculate the boundingbox
			System.Windows.Media.Media3D.Rect3D rc;
			
			if(faces.Count > 0)
				rc = faces[0].GetBounds3D();
			else
				rc = System.Windows.Media.Media3D.Rect3D.Empty;

			for(int i = 1; i < faces.Count; i++)
				rc.Union(faces[i].GetBounds3D());
			
			return rc;
		}
		
		/// <summary>
		/// Returns the faces followed by their extruded copies.
		/// </summary>
		public override System.Collections.Generic.List<FaceGroup> GetInputs()
		{
			System.Collections.Generic.List<FaceGroup> list = new List<FaceGroup>(faces.Count * 2);
			list.AddRange(faces);
			
			// Extruded copies are built lazily, only once: if extrudedFaces already has entries
			// they are reused, even if faces changed since.
			if(extrude && faces.Count > 0 && extrudedFaces.Count == 0)
			{
				foreach(FaceGroup f in faces)
				{
					FaceGroup face = new FaceGroup();
					face.Color = f.Color;
					
					foreach(Edge2 ed in f)
						face.Add(new Edge2(ed.GetStart(), ed.GetEnd(), ed.GetCenter()));
					
					face.Bind(Context, view);
					face.BuildVertices();

					extrudedFaces.Add(face);
				}
			}

			list.AddRange(extrudedFaces);
			
			return list;
		}

		/// <summary>
		/// Returns the faces.
		/// </summary>
		public override List<FaceGroup> GetOutputs()
		{
			List<FaceGroup> list = new List<FaceGroup>(faces.Count);
			list.AddRange(faces);
			return list;
		}
		
		/// <summary>
		/// Returns the extruded copies of the faces, creating them when needed.
		/// </summary>
		public override List<FaceGroup> GetLinks()
		{
			// Asking for links turns extrusion on as a side effect, so later Finish and
			// InitializeGeometry calls include extruded faces.
			extrude = true;
			List<FaceGroup> list = new List<FaceGroup>(faces.Count);
			
			if(faces.Count > 0 && extrudedFaces.Count == 0)
			{
				foreach(FaceGroup f in faces)
				{
					FaceGroup face = new FaceGroup();
					face.Color = f.Color;
					
					foreach(Edge2 ed in f)
						face.Add(new Edge2(ed.GetStart(), ed.GetEnd(), ed.GetCenter()));
					
					face.Bind(Context, view);
					face.BuildVertices();
					extrudedFaces.Add(face);
				}
			}

			list.AddRange(extrudedFaces);
			return list;
		}

		/// <summary>
		/// Public method calculate internal data.
		/// </summary>
		public override bool Finish()
		{
			foreach(FaceGroup f in faces)
			{
				f.Color = StrokeColor;
				f.RefreshItems();
				f.Bind(Context, view);
				f.BuildVertices();
			}
			
			// Existing copies are released and dropped first, so a second Finish call on the
			// same faces replaces the set. CopyExtras also clears before calling it.
			if(extrude)
			{
				FaceGroup face;
				
				foreach(FaceGroup f in extrudedFaces)
					f.ResetBounds();
				
				extrudedFaces.Clear();
				
				foreach(FaceGroup f in faces)
				{
					face = new FaceGroup();
					face.Color = f.Color;
					
					foreach(Edge2 ed in f)
						face.Add(new Edge2(ed.GetStart(), ed.GetEnd(), ed.GetCenter()));

					face.Bind(Context, view);
					face.BuildVertices();
					extrudedFaces.Add(face);
				}
			}

			// HasMatrix must be set before ComputeBounds so later layout and draw passes treat the
			// object as built.
			HasMatrix = true;
			ComputeBounds();
			return true;
		}
		
		/// <summary>
		/// Protected method to apply the current color to all faces.
		/// </summary>
		protected override void UpdateLayout()
		{
			base.UpdateLayout();

			// Before the object is built only colours are updated; vertices are rebuilt only once
			// HasMatrix is true.
			if(HasMatrix)
			{
				if(faces.Count <= 0)
					return;
				
				// The first face's colour stands for all faces. A mismatch or a dirty flag
				// recolours every face and extruded copy.
				if(faces[0].Color != StrokeColor || IsDirty)
				{
					foreach(FaceGroup f in faces)
					{
						f.Color = StrokeColor;
						f.BuildVertices();
					}
					
					foreach(FaceGroup f in extrudedFaces)
					{
						f.Color = StrokeColor;
						f.BuildVertices();
					}
				}
			}
			else
			{
				if(faces.Count <= 0)
					return;
				
				if(faces[0].Color != StrokeColor || IsDirty)
				{
					foreach(FaceGroup f in faces)
						f.Color = StrokeColor;
					
					foreach(FaceGroup f in extrudedFaces)
						f.Color = StrokeColor;
				}
			}
		}
		
		/// <summary>
		/// Protected method to apply a changed color to all faces.
		/// </summary>
		/// <returns></returns>
		protected override bool CanUpdate()
		{
			// Same rule as UpdateLayout but without rebuilding vertices; it always allows the
			// update.
			if(faces.Count > 0 && faces[0].Color != StrokeColor)
			{
				foreach(FaceGroup f in faces)
					f.Color = StrokeColor;
				
				foreach(FaceGroup f in extrudedFaces)
					f.Color = StrokeColor;
			}
			
			return true;
		}
		
		/// <summary>
		/// Waits for a running render pass before resetting.
		/// </summary>
		public override void Reset2()
		{
			isResetting = true;
			
			// Spins only off the UI thread. On the UI thread it proceeds at once, because pumping
			// there while the same thread is drawing would never see isRendering clear.
			while(isRendering && !AppInfo.IsUiThread())
				Diagnostics2.DoEvents();
			
			base.Reset2();
			isResetting = false;
		}

		
		/// <summary>
		/// Holds the instance lock for the whole pass so transforms and point edits, which take the
		/// same lock, cannot change edges mid-draw. Returns early while a reset is pending.
		/// </summary>
		protected override void OnUpdated2()
		{
			bool msRec = false;

			try
			{
				Monitor.Enter(this, ref msRec);
				if(HasMatrix == false) return;
				if(isResetting) return;
				
				// Set after the early returns, so the flag is raised only for passes that actually
				// draw. It is cleared at the end of the try block and again in the finally block, so
				// an exception while drawing does not leave it set.
				isRendering = true;
				
				bool mask = false;
				
				if(Tag != null)
				{
					// Tag as an object array means clipping: element 0 must be an int and element
					// 1 a Point3D, otherwise the casts throw. The normal passed is fixed at (0, 0,
					// 1).
					if(Tag is object[])
					{
						mask = true;
						
						int m = (int)((object[])Tag)[0];
						System.Windows.Media.Media3D.Point3D p = (System.Windows.Media.Media3D.Point3D)((object[])Tag)[1];
						
						Context.Context.SetClipPlane(m, p, new System.Windows.Media.Media3D.Point3D(0, 0, 1));
						Context.Context.EnableClipPlane(0);
					}
				}
				
				// The blend mode is saved so it can be restored after the faces are drawn with
				// blending off when extrude is set.
				BlendMode eDrawOption = Context.Context.GetBlendMode();
				if(extrude) Context.Context.SetBlendMode(BlendMode.None);
				

				foreach(FaceGroup f in faces)
					f.SyncWithOwner();
				
				foreach(FaceGroup f in extrudedFaces)
					f.SyncWithOwner();
				
				if(extrude) Context.Context.SetBlendMode(eDrawOption);
				
				if(IsHighlighted)
				{
					if(mesh != null)
					{
						// Highlight is drawn with depth testing off so it shows through other
						// geometry; the previous depth test state is restored afterwards.
						bool depthTest = Context.Context.GetDepthTest();
						Context.Context.SetDepthTest(false);
						
				        try
						{
							mesh.Refresh();
						}
				        catch
				        {
				        	// A failed refresh rebuilds the highlight mesh from the current bounds
				        	// instead of propagating the error.
				        	this.ComputeBounds();
				        }

						Context.Context.SetDepthTest(depthTest);
					}
				}
				
				if(mask)
					Context.Context.DisableClipPlane(0);
				
				isRendering = false;
			} finally
			{
				if(msRec)
				{
					isRendering = false;
					Monitor.Exit(this);
				}
			}
		}
		#endregion

		#region Rotate, Translate, Mirror and Scale Operations
		/// <summary>
		/// Transforms all faces with a matrix.
		/// </summary>
		protected override bool CanTransform(System.Windows.Media.Media3D.Matrix3D matrix)
		{
			bool _bLock = false;
			
			try
			{
				Monitor.Enter(this, ref _bLock);
				
				foreach(FaceGroup f in faces)
					f.Transform(matrix);
	
				foreach(FaceGroup f in extrudedFaces)
					f.Transform(matrix);
			}
			finally
			{
				if(_bLock)
					Monitor.Exit(this);
			}

			// Transforms are applied here directly; the false result is passed back to the base
			// class.
			return false;
		}
		
		/// <summary>
		/// Passes the specified point to all edges.
		/// </summary>
		protected override void OnPointAdded(System.Windows.Media.Media3D.Point3D point)
		{
			bool _bLock = false;
			
			try
			{
				Monitor.Enter(this, ref _bLock);
				
				foreach(FaceGroup f in faces)
					foreach(Edge2 ed in f)
						ed.AddPoint(point);
	
				foreach(FaceGroup f in extrudedFaces)
					foreach(Edge2 ed in f)
						ed.AddPoint(point);
			}
			finally
			{
				if(_bLock)
					Monitor.Exit(this);
			}
		}
		
		/// <summary>
		/// Passes the specified point to all edges.
		/// </summary>
		protected override void OnPointMoved(System.Windows.Media.Media3D.Point3D point)
		{
			bool _bLock = false;
			
			try
			{
				Monitor.Enter(this, ref _bLock);
				
				foreach(FaceGroup f in faces)
					foreach(Edge2 ed in f)
						ed.MovePoint(point);
	
				foreach(FaceGroup f in extrudedFaces)
					foreach(Edge2 ed in f)
						ed.MovePoint(point);
			}
			finally
			{
				if(_bLock)
					Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Passes the specified point to all edges.
		/// </summary>
		protected override void OnPointRemoved(System.Windows.Media.Media3D.Point3D point)
		{
			bool _bLock = false;

			try
			{
				Monitor.Enter(this, ref _bLock);
				
				foreach(FaceGroup f in faces)
					foreach(Edge2 ed in f)
						ed.RemovePoint(point);
	
				foreach(FaceGroup f in extrudedFaces)
					foreach(Edge2 ed in f)
						ed.RemovePoint(point);
			}
			finally
			{
				if(_bLock)
					Monitor.Exit(this);
			}
		}
		#endregion

		#region Hit Test methods
		public override bool TryIntersect(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end, ref double distance)
		{
			// distance is reset even when nothing is hit, so callers must check the return value.
			// It holds the smallest distance from start across both face sets.
			distance = double.MaxValue;
			bool hit = false;
			double d;
			System.Windows.Media.Media3D.Point3D pi = new System.Windows.Media.Media3D.Point3D();

			foreach(FaceGroup face in faces)
			{
				foreach(Edge2 edge in face)
				{
					if(edge.Intersects(start, end, ref pi) == true)
					{
						hit = true;

						d = VectorMath.Distance(start, pi);

						if(d < distance)
							distance = d;
					}
				}
			}
			
			foreach(FaceGroup face in extrudedFaces)
			{
				foreach(Edge2 edge in face)
				{
					if(edge.Intersects(start, end, ref pi) == true)
					{
						hit = true;

						d = VectorMath.Distance(start, pi);

						if(d < distance)
							distance = d;
					}
				}
			}

			return hit;
		}
		#endregion


		
		#region Miscellaneous methods

		public override string GetName(int index)
		{
			switch(index)
			{
				case 0:
					return StringDecoder.Decrypt(957506146);

				case 1:
					return StringDecoder.DecodeString5(1434660384);

				case 2:
					return StringDecoder.DecryptString2(687115592);

				case 3:
					return StringDecoder.DecodeString(540082084);

				case 4:
					return StringDecoder.DecryptString(1890623739);

				case 5:
					return StringDecoder.Decrypt(957506141);

				case 6:
					return StringDecoder.DecodeString5(1434660385);

				case 7:
					return StringDecoder.DecryptString2(687115595);
					
				case 8:
					return StringDecoder.DecodeString(540082083);
			}
			
			return StringDecoder.DecryptString(1890623625);
		}
		
		public override object GetValue(int index)
		{
			switch(index)
			{
				case 0:
					return Bounds3D.X;
				
				case 1:
					return Bounds3D.Y;
				
				case 2:
					return Bounds3D.Z;

				case 3:
					return Bounds3D.SizeX;

				case 4:
					return Bounds3D.SizeY;

				case 5:
					return Bounds3D.SizeZ;
				
				case 6:
					// Total of the counts of the base faces only; extruded copies are not counted.
					int n = 0;

					foreach(FaceGroup f in faces)
						n += f.Count;
					
					return n;

				case 7:
					return HasCache;
				
				case 8:
					return StrokeColor;
			}

			return null;
		}

		public override bool TryUpdate(int index, object value)
		{
			switch(index)
			{
				// Returns false without the shared dirty marking below; it refreshes colour from
				// the layer when one is set.
				case 7:
					if(HasCache == (bool)value)
						return false;

					if(HasMatrix)
						this.OnInvalidated();

					HasCache = (bool)value;
					
					if(Layer != null)
						StrokeColor = Layer.GetColor();

					if(HasMatrix)
					{
						this.OnChanged(EventArgs.Empty);
						this.UpdateLayout();
					}

					return false;

				case 8:
					if(ValueConverter.ToColor(value) != StrokeColor)
					{
						if(HasMatrix)
							this.OnInvalidated();

						StrokeColor = ValueConverter.ToColor(value);

						if(HasMatrix)
						{
							this.OnChanged(EventArgs.Empty);
							this.UpdateLayout();
						}
					}
					
					break;
			}
			
			// Runs for every index except 7, including indices that are read-only here.
			IsDirty = true;	// changes to copied objects 
			NeedsUpdate = true;	// to override the recalc condition
			base.TryUpdate(index, value);
			this.UpdateLayout();
			
			return true;
		}

		/// <summary>
		/// Public method for getting the count of data fields.
		/// </summary>
		public override int GetCount()
		{
			// Must match the number of cases in GetName and GetValue (0 to 8).
			return 9;
		}

		/// <summary>
		/// Public method for getting file data offsets.
		/// </summary>
		public override int[] GetCounts()
		{
			int[] array = null;
			
			if(HasCache == true)
			{
				// With the cache flag on, only field 8 (the colour) is listed.
				array = new int[1];
				array[0] = 8;
				return array;
			}
			
			return base.GetCounts();
		}
		#endregion
		#region Serialize methods

		/// <summary>
		/// Protected method to read data from file.
		/// </summary>
		/// <param name="reader">BinaryReader object.</param>
		/// <param name="name">Name of the property.</param>
		/// <param name="document">Document being loaded.</param>
		protected override void OnLoadProperty(System.IO.BinaryReader reader, string name, DrawingDocument document)
		{
			// Replaces the face list wholesale. Extruded copies are not stored and are not rebuilt
			// here.
			if(name == StringDecoder.DecodeString2(1906432734))
				faces = GroupExtensions.ReadGroups(reader);
			
			this.UpdateLayout();
		}

		/// <summary>
		/// Protected method to write data to file.
		/// </summary>
		/// <param name="writer">BinaryWriter object.</param>
		protected override void OnSave(System.IO.BinaryWriter writer)
		{
			// Only base faces are written; extruded copies are created again after loading.
			GroupExtensions.WriteNamedGroups(writer, StringDecoder.DecodeString4(1467998820), faces);
		}
		#endregion
#endregion
	}
}
