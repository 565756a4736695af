/*
 * Loads a 3D model file into element groups, keeps the combined bounds of its child shapes, and
 * draws three colored axis lines through the origin. Attach releases any earlier resources, then
 * takes a state object and a texture pool from the given viewport, hands both to every shape in
 * every group, and builds the axis vertex buffer. ReleaseResources tears these down in the reverse
 * order. Load chooses an import path from the lowercased file extension, rebuilds the bounds as
 * the union of all group bounds, fits the view and logs the elapsed time. Handlers for child
 * added, moved and removed events keep the bounds and each shape's renderer group up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using System.Windows.Media.Media3D;


using System.Windows.Media;




namespace Geometry
{


	public partial class AssimpModel : LayoutBase
	{
		/// <summary>
		/// Viewport passed to Attach; Render and BuildAxes read the lighting flag, topology and
		/// vertex format from it.
		/// </summary>
		private D3DViewportBase Header;
		/// <summary>
		/// State shared by every shape and by the groups BuildModel creates; Attach also stores it
		/// in the inherited geometry field.
		/// </summary>
		private GeometryManager Material;
		private BufferPool Texture;
		/// <summary>
		/// Separate state that owns only the axis vertex segment held in bufferHandle.
		/// </summary>
		private GeometryManager renderer;
		private BufferSlot bufferHandle;
		/// <summary>
		/// Running union of child bounds, returned by GetBounds.
		/// </summary>
		private Rect3D bounds;

		public override Rect3D GetBounds()
		{
			return bounds;
		}

		public override BufferPool GetBufferPool()
		{
			return Texture;
		}
		public AssimpModel()
		{
		}


		public void Attach(D3DViewportBase viewport)
		{
			// Releasing first means attaching again disposes the old shapes, state, texture pool
			// and axis buffer before new ones are created.
			ReleaseResources();
			this.Header = viewport;
			{
				this.Material = viewport.CreateState();
				this.geometry = Material;
				this.Texture = viewport.CreateTexture();

			}
			foreach (ElementGroup group in groups)
			{
				foreach (Shape2 shape in group)
				{
					shape.Initialize(Material, Texture);
				}
			}

			// Comes after Header is set, because BuildAxes creates its renderer from Header.
			BuildAxes();
		}
		public void ReleaseResources()
		{
			{
				// Shapes are disposed before the Material and Texture they were initialized with.
				foreach (ElementGroup group in groups) { foreach (Shape2 shape in group) shape.Dispose(); }
			}


			if (( this.Material != null))
			{
				this.Material.Dispose();
				Material = null;
			}
			if (( this.Texture != null))
			{
				this.Texture.DisposeAll();
				Texture = null;
			}

			ReleaseBuffer();

		}
		/// <summary>
		/// Groups are prepared first. The axes are submitted only while renderer exists, which is
		/// between Attach and ReleaseResources. Lighting is switched off for the line list and then
		/// restored to its previous value.
		/// </summary>
		public void Render()
		{
			groups.Prepare();
			if (( renderer != null))
			{
				bool lighting = Header.LightingEnabled();
				Header.LightingEnabled( false);
				renderer.SetTopology(bufferHandle, Header.LineListTopology());
				Header.LightingEnabled(lighting);
			}
		}
		private void BuildAxes()
		{
			renderer = Header.CreateState();

			Color xRedSource = PlotSeries.PickColor(846, 856);
			Color xGreenSource = PlotSeries.PickColor(1022, 1000);
			Color xBlueSource = PlotSeries.PickColor(346, 332);
			Color xAxisColor = ColorPickerBase.CreateColor(128,
				LogViewer.GetRedChannel(ref xRedSource, 798, 784),
				EditorOptions.GetColorChannel(ref xGreenSource, 156, 207),
				RootFinder.GetBlue(ref xBlueSource, 318, 343), 448, 439);

			Color yRedSource = ConvertHelper.CreateColor(936, 994);
			Color yGreenSource = ConvertHelper.CreateColor(139, 193);
			Color yBlueSource = ConvertHelper.CreateColor(912, 986);
			Color yAxisColor = ColorPickerBase.CreateColor(128,
				LogViewer.GetRedChannel(ref yRedSource, 789, 795),
				EditorOptions.GetColorChannel(ref yGreenSource, 604, 527),
				RootFinder.GetBlue(ref yBlueSource, 355, 266), 1021, 906);

			Color zRedSource = ConvertHelper.CreateColor(560, 635);
			Color zGreenSource = ConvertHelper.CreateColor(197, 142);
			Color zBlueSource = ConvertHelper.CreateColor(185, 242);
			Color zAxisColor = ColorPickerBase.CreateColor(128,
				LogViewer.GetRedChannel(ref zRedSource, 748, 738),
				EditorOptions.GetColorChannel(ref zGreenSource, 965, 918),
				RootFinder.GetBlue(ref zBlueSource, 322, 299), 68, 51);

			// The twelve vertices form six segments, taken in pairs by the line-list topology.
			// Each axis has a negative half running from -100000 to the origin in its axis color,
			// and a positive half running from the origin to +100000 in a second color.
			ColoredVertex[] vertices = new ColoredVertex[]
			{
				new ColoredVertex(new Point3D( - 100000, 0, 0), xAxisColor),
				new ColoredVertex(new Point3D(0, 0, 0), xAxisColor),
				new ColoredVertex(new Point3D(0, 0, 0), PlotSeries.PickColor(900, 914)),
				new ColoredVertex(new Point3D(100000, 0, 0), PlotSeries.PickColor(906, 924)),

				new ColoredVertex(new Point3D(0, -100000, 0), yAxisColor),
				new ColoredVertex(new Point3D(0, 0, 0), yAxisColor),
				new ColoredVertex(new Point3D(0, 0, 0), ConvertHelper.CreateColor(404, 478)),
				new ColoredVertex(new Point3D(0, 100000, 0), Colors.Green),

				new ColoredVertex(new Point3D(0, 0, -100000), zAxisColor),
				new ColoredVertex(new Point3D(0, 0, 0), zAxisColor),
				new ColoredVertex(new Point3D(0, 0, 0), Colors.Blue),
				new ColoredVertex(new Point3D(0, 0, 100000), Colors.Blue)
			};
			bufferHandle = renderer.CreateVertexSegment(vertices.Length, Header.ColoredVertexFormat(), false); renderer.UploadData<ColoredVertex>(bufferHandle, vertices);
		}
		private void ReleaseBuffer()
		{
			// The null check makes a second call, or a call before Attach, do nothing.
			if (( renderer != null))
			{
				renderer.ReleaseSegment(bufferHandle);
				renderer.Dispose();
				renderer = null;
			}
		}


		/// <summary>
		/// While childCount is at most 1, the child's box replaces bounds outright, so the union
		/// starts from that child and not from an earlier value. After that, each new box is merged
		/// into bounds. The child is then recorded and its change and render events are hooked.
		/// </summary>
		protected override void OnCollectionChanged(object sender, EntityEventArgs e)
		{
			base.OnCollectionChanged(sender, e);
			if (( childCount > 1))
			{
				TrueTypeInterop.UnionInto(ref this.bounds, e.Target().Bounds3D2(), 973, 902);
			}
			else
			{
				this.bounds = e.Target().Bounds3D2();
			}
			this.children.Add(e.Target());
			e.Target().AddChanged( new EventHandler(this.OnChildBoundsChanged));
			e.Target().AddRendered( new EventHandler(this.OnChildRemoved));
			OnBoundsChanged(EventArgs.Empty);

		}
		/// <summary>
		/// Passes the removed shape to its own renderer group, or to the default group when it has
		/// none.
		/// </summary>
		protected override void OnChildRemoved(object sender, EventArgs e)
		{
			base.OnChildRemoved(sender, e);
			var shape = (Shape2)(sender);
			if (( shape.Renderer() != null))
			{
				shape.Renderer().OnElementRemoved(shape);
			}
			else
			{
				this.DefaultGroup().OnElementRemoved(shape);
			}
		}
		/// <summary>
		/// Detaches the two handlers attached in OnCollectionChanged.
		/// </summary>
		protected override void OnItemsRemoved(object sender, EntityEventArgs e)
		{
			base.OnItemsRemoved(sender, e);
			e.Target().RemoveChanged( new EventHandler(this.OnChildBoundsChanged));
			e.Target().RemoveRendered( new EventHandler(this.OnChildRemoved));
			OnBoundsChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Does nothing until isLoaded is set. Bounds are fully recomputed only when the shape
		/// needs a redraw, but listeners are notified either way, and the owning group is told the
		/// shape moved.
		/// </summary>
		protected override void OnChildBoundsChanged(object sender, EventArgs e)
		{
			base.OnChildBoundsChanged(sender, e);
			if (( !isLoaded))
			{
				return;
			}
			var shape = (Shape2)(sender);
			{
				if (( shape.NeedsRedraw()))
				{
					bounds = groups.ComputeBounds();
				}
				OnBoundsChanged(EventArgs.Empty);
				if (( shape.Renderer() != null))
				{
					shape.Renderer().OnElementMoved(shape);
				}
				else
				{
					this.DefaultGroup().OnElementMoved(shape);
				}
			}

		}

		public override void Load(string fileName)
		{
			var started = RectangleShape.CurrentTime(765, 678);
			this.SetTitle(PathHelper.GetFileName(fileName));
			BoundsMath.Reset();
			this.DefaultGroup().SetColor(FontFactory.Api.ReadColor(StringDecoder.DecodeString4(877434109), ColorConverter.DefaultColor(845, 809)));

			// This check is a separate if and not part of the else-if chain below. An extension
			// matching it runs BuildModel and is then also tested against the other three, each of
			// which leads to ImportFile.
			if (( MeshBuilder.StringEquals(Encoder.ToLower(PathHelper.GetExtension(fileName), 931, 1023), StringDecoder.Decode(1825513516), 139, 160)))
			{
				BuildModel(fileName);
			}
			if (( MeshBuilder.StringEquals(Encoder.ToLower(PathHelper.GetExtension(fileName), 173, 241), StringDecoder.Decode(1825513515), 772, 815)))
			{
				ImportFile(fileName);
			}
			else if (( MeshBuilder.StringEquals(Encoder.ToLower(PathHelper.GetExtension(fileName), 839, 795), StringDecoder.DecodeString2(673209587), 934, 909)))
			{
				ImportFile(fileName);
			}
			else if ((MeshBuilder.StringEquals(Encoder.ToLower(PathHelper.GetExtension(fileName), 207, 147), StringDecoder.ResolveString(1296867005), 620, 583)))
			{
				ImportFile(fileName);
			}

			// Bounds start empty and stay empty when there are no groups. For example, group boxes
			// spanning x 0..1 and x 2..3 give x 0..3.
			bounds = PageSelectionWindow.GetEmptyBounds(743, 655);
			groups.Refresh();
			if ((groups.Count > 0))
			{
				bounds = groups[0].GetBounds3D();
				for (int index = 1; index < groups.Count; index++)
				{
					TrueTypeInterop.UnionInto(ref bounds, groups[index].GetBounds3D(), 726, 669);
				}
			}

			this.FitView();
			this.Viewport().Invalidate();
			OnBoundsChanged(EventArgs.Empty);

			EndUpdate();
			// TimeSpan components are logged separately: 75.2 seconds is logged as 1 minute, 15
			// seconds and 200 milliseconds.
			TimeSpan elapsed = TimeMath.Subtract(RectangleShape.CurrentTime(301, 374), started, 704, 760);
			Logger.Info(PathHelper.GetExtension(fileName).ToUpper() + StringDecoder.DecodeString2(673209586) + elapsed.Minutes + StringDecoder.ResolveString(1296867004) + elapsed.Seconds + StringDecoder.DecodeString4(877434108) + elapsed.Milliseconds);
		}

		/// <summary>
		/// Reads points from the path into one RenderBatch inside a new ModelGroup that uses the
		/// shared Material and Texture. The group gets the default group as its renderer before it
		/// is committed. A named group is added only when none exist yet.
		/// </summary>
		private void BuildModel(string path)
		{
			PointCloudReader reader = default(PointCloudReader);
			ModelGroup group = default(ModelGroup);
			RenderBatch batch = default(RenderBatch);

			reader = new PointCloudReader();
			group = new ModelGroup(StringDecoder.DecryptString(65597238), Material, Texture, true);
			batch = new RenderBatch();
			group.GetChildren().Add(batch);
			batch.AddRange(reader.LoadPoints(path));
			group.Renderer(this.DefaultGroup());
			group.Commit();
			if (( groups.Count == 0))
			{
				this.AddGroup(this.CreateGroup(CuboidModel.Concat(Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866947)), StringDecoder.ResolveString(1296866946), 59, 80)));
			}
		}
		private void ImportFile(string path)
		{
			ImportScene( path);
		}
		/// <summary>
		/// Imports with triangulation and sort-by-primitive-type, so ProcessNode receives meshes
		/// made of triangles and grouped by primitive type. Any exception is logged and not
		/// rethrown, so Load still computes bounds from whatever groups exist.
		/// </summary>
		private void ImportScene(string path)
		{
			Assimp.ManagedAssimp.Scene scene = default(Assimp.ManagedAssimp.Scene);
			Assimp.ManagedAssimp.aiMatrix4x4 transform = default(Assimp.ManagedAssimp.aiMatrix4x4);
			float scaleW = default(float), scaleZ = default(float), scaleY = default(float);

			try
			{
				if (( groups.Count == 0))
				{
					this.AddGroup(this.CreateGroup(CuboidModel.Concat(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591464)), StringDecoder.DecodeString(1266591479), 829, 854)));
				}

				scene = SmoothingFilter.ImportScene(path, Assimp.ManagedAssimp.aiPostProcessSteps.aiProcess_Triangulate | Assimp.ManagedAssimp.aiPostProcessSteps.aiProcess_SortByPType, 913, 901);

				transform = new Assimp.ManagedAssimp.aiMatrix4x4();
				// The chained assignments set the diagonal a1, b2, c3 and d4 to 1, leaving every
				// other entry 0, which gives an identity root transform.
				transform.d4 = scaleW = 1f;
				transform.c3 = scaleZ = scaleW;
				transform.b2 = scaleY = scaleZ;
				transform.a1 = scaleY;
				this.ProcessNode(scene, ItemListView.GetRootNode(scene, 332, 350), transform);
				this.ApplyTransforms();
				this.AddRightFace(90);
				SplitFront();
				FitView();
			}
			catch (Exception ex)
			{
				Logger.Error(new object[] { ex });
			}
		}

		/// <summary>
		/// key1 XOR key2 of 89 sets the element's Tag; any other (90) its tool tip.
		/// </summary>
		internal static void ApplyElementMetadata(System.Windows.FrameworkElement element, object value, int key1, int key2)
		{
			// For example, key1 80 and key2 9 XOR to 89, so value becomes the Tag.
			switch (key2 ^ key1)
			{
				case 89:
					element.Tag = value;
					break;
				default:
					element.ToolTip = value;
					break;
			}
		}

		/// <summary>
		/// int.Parse throws on null, on non-numeric text, or on values outside the int range.
		/// </summary>
		internal static int ParseIntValue(string text, int key1, int key2)
		{
			return int.Parse(text);
		}
	}









}
