/*
 * Hosts a 3D scene on a Direct3D surface and routes its drawing and input. HandleSceneCreated
 * takes the surface, sets render states, material, lights, the camera manipulator and the slice
 * objects. Release tears them down again on dispose or device release. RefreshOverlays draws the
 * arranger, the document and, in Sliced mode, the slice plane. Mouse and key handlers drive the
 * view manipulator, ray picking and dragging, with the mode field deciding which paths run. The
 * arranger and document are attached through the brush setters, and the arranger must be set
 * before the surface is created because Initialize calls into it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class SceneViewport : StyledTextControl, IEditable
	{
		/// <summary>
		/// Set by OnDeviceReleasing so that path calls Release at most once.
		/// </summary>
		Boolean released;
		
		/// <summary>
		/// While true, RefreshOverlays draws nothing; set through SetDirtyFlag and cleared by the
		/// reset and rebuild handlers.
		/// </summary>
		Boolean isDirty;
		/// <summary>
		/// True from the end of device setup in Initialize until Release; it gates drawing and
		/// makes a second Release do nothing.
		/// </summary>
		Boolean initialized;
		
		ItemArranger arranger;
		SlimDX.Direct3D9.Material material;
		SlimDX.Direct3D9.Light mainLight;
		SlimDX.Direct3D9.Light fillLight;

		Boolean rightButtonDown;
		Boolean leftButtonDown;
		
		Point cursorPosition;
		Point pressPosition;
		
		Point3D cursorPoint;
		
		DocumentExporter document;
		RecordCollection records;
		ElementCollection elements;

		/// <summary>
		/// Select enables ray picking and drag translation, Sliced enables the slice plane,
		/// BuildOverlay and ApplyPendingMode, and Locked blocks HandleMouseDrag.
		/// </summary>
		InteractionMode mode;
		
		/// <summary>
		/// Line renderers created on the first pick and reused afterwards, with only their two
		/// points replaced each time.
		/// </summary>
		SceneRenderer pickRay;
		SceneRenderer viewRay;
		MeshBuilder meshBuilder;
		/// <summary>
		/// Created in Initialize and refilled by UpdateBounds with the faces cut at the slice
		/// height.
		/// </summary>
		SurfaceModel sliceModel;
		Boolean gridVisible;
		Boolean axisVisible;
		
		/// <summary>
		/// Items whose Tag carries the slice offset; RebuildPointList and ClearSelectedItems null
		/// those tags before emptying the list.
		/// </summary>
		List<DrawingItem> slicedItems;
		
		EventHandler changed;

		[System.Runtime.CompilerServices.SpecialName]
		public void SetDirtyFlag ( Boolean value )
		{
			this.isDirty = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override ModelBase GetForegroundBrush ( )
		{
			return arranger;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override void SetForegroundBrush ( ModelBase value )
		{
			base.SetForegroundBrush(value);
			this.AttachArranger((ItemArranger)value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override Document2 GetBorderBrush ( )
		{
			return document;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public override void SetBorderBrush ( Document2 value )
		{
			base.SetBorderBrush(value);
			this.AttachDocument((DocumentExporter)value);
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public InteractionMode Mode ( )
		{
			return mode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Boolean IsGridVisible ( )
		{
			return this.gridVisible;
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public void SetGridVisible ( Boolean value )
		{
			if (this.gridVisible != value)
			{
				this.gridVisible = value;
				Surface.Refresh();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetAxisVisible ( Boolean value )
		{
			if (this.axisVisible != value)
			{
				this.axisVisible = value;
				Surface.Refresh();
			}
		}

		/// <summary>
		/// Lock-free add: if another thread swaps the delegate between the read and
		/// CompareExchange, the returned value differs from previous and the loop retries with the
		/// newer chain.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void AddChangedHandler ( EventHandler value )
		{
			EventHandler current = this.changed;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler combined = (EventHandler) Delegate.Combine(previous, value);
				current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Raises changed with this viewport as sender; nothing happens when no handler is
		/// attached.
		/// </summary>
		protected void OnChanged ( )
		{
			if (this.changed != null)
			{
				this.changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Device-dependent objects are not built here but in Initialize, once a surface exists;
		/// the grid starts shown and the axis hidden.
		/// </summary>
		public SceneViewport ( )
		{
			this.initialized = false;
			this.mode = InteractionMode.Idle;
			this.meshBuilder = new MeshBuilder();
			this.gridVisible = true;
			this.axisVisible = false;
			this.slicedItems = new List<DrawingItem>();
		}

		/// <summary>
		/// Lighting is switched off here and back on by SetupLights, so callers must run
		/// SetupLights after this method, as Initialize and HandleSceneRebuild do.
		/// </summary>
		private void ApplyRenderStates ( )
		{
			Surface.SetLighting(false);
			Surface.SetBlendMode(BlendMode.Subtract);
			Surface.SetDepthEnabled(true);
			Surface.SetDepthWrite(true);
			Surface.SetMinFilter(FilterMode.Anisotropic);
			Surface.SetMagFilter(FilterMode.Anisotropic);
			Surface.SetAlphaBlending(true);
			Surface.SetSourceBlend(ChartOption.InverseDestinationColor);
			Surface.SetCachedState(ChartOption.DestinationAlpha);
			Surface.SetShadeMode(ShadingMode.Flat);
		}

		/// <summary>
		/// Order matters: render states before lights, the view manipulator before the light hook
		/// that follows it, and arranger and document initialization before the mesh builder and
		/// slice model take the arranger's host.
		/// </summary>
		private void Initialize ( )
		{
			this.initialized = false;

			this.ApplyRenderStates();
			
			Surface.AddRendering(new EventHandler(this.OnDeviceReleasing));

			ViewManipulator view = new ViewManipulator(Surface);
			this.BackgroundBrush = view;
			Surface.SetView(view);

			// Keeps the main light aimed along the camera whenever the view's layout changes.
			BackgroundBrush.LayoutChanged += new EventHandler(this.OnViewChanged);
			this.ColorScheme = new GradientBar(Surface);
			// Gradient end colors come from stored settings, falling back to greys of 170 and 200.
			this.ColorScheme.SetStartColor(SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecodeString(540082085), Color.FromRgb(170, 170, 170)));
			this.ColorScheme.SetEndColor(SettingsStore2.FieldAccessor.GetColor(StringDecoder.DecryptString(1890623738), Color.FromRgb(200, 200, 200)));

			this.ColorScheme.Rebuild();

			this.SetupMaterial();
			this.SetupLights();

			arranger.Initialize(this.Surface);
			BorderBrush.Initialize(this.Surface);

			// Set before the slice objects are built, so a failure after this point still leaves
			// Release able to run.
			this.initialized = true;

			meshBuilder.Host(arranger.GetHost());
			sliceModel = new SurfaceModel(StringDecoder.DecodeString5(1434660460), arranger.GetHost(), true);

			this.UpdateLayout(false);
		}

		private void SetupMaterial ( )
		{
			material = new SlimDX.Direct3D9.Material();
			material.Ambient = new SlimDX.Color4(1.0f, 1.0f, 1.0f, 1.0f);
			material.Diffuse = new SlimDX.Color4(1.0f, 1.0f, 1.0f, 1.0f);
			Surface.SetMaterial(material);
		}

		/// <summary>
		/// SlimDX Color4 takes alpha first, so the main light is 0.75 grey and the fill light 0.25
		/// grey, both opaque; ambient is opaque black, so unlit faces get only the fill light.
		/// </summary>
		private void SetupLights ( )
		{
			Surface.SetLighting(true);
			
			mainLight = new SlimDX.Direct3D9.Light();
			mainLight.Type = SlimDX.Direct3D9.LightType.Directional;
			mainLight.Diffuse = new SlimDX.Color4(1.0f, 0.75f, 0.75f, 0.75f);
			// Only the main direction is normalized; the fill direction (-1,-1,+1) is passed as
			// is.
			mainLight.Direction = SlimDX.Vector3.Normalize(new SlimDX.Vector3(+1, -1, +1));
			Surface.SetLight(0, mainLight);

			Surface.EnableLight(0);
			
			fillLight = new SlimDX.Direct3D9.Light();
			fillLight.Type = SlimDX.Direct3D9.LightType.Directional;
			fillLight.Diffuse = new SlimDX.Color4(1.0f, 0.25f, 0.25f, 0.25f);
			fillLight.Direction = new SlimDX.Vector3(-1, -1, +1);
			Surface.SetLight(1, fillLight);

			Surface.EnableLight(1);
			
			Surface.SetAmbient(Color.FromScRgb(1, 0, 0, 0));
		}
		
		/// <summary>
		/// Points the main light along the normalized vector from target to origin; e.g. origin
		/// (0,0,10) and target (0,0,0) give (0,0,1). The fill light is not moved.
		/// </summary>
		private void OnViewChanged ( Object sender, EventArgs e )
		{
			Vector3D direction = BackgroundBrush.Origin3D - BackgroundBrush.Target3D;
			direction.Normalize();

			mainLight.Direction = new SlimDX.Vector3((Single)direction.X, (Single)direction.Y, (Single)direction.Z);

			Surface.SetLight(0, mainLight);
		}

		/// <summary>
		/// A no-op unless initialized, so the dispose event and the device release path can both
		/// call it.
		/// </summary>
		private void Release ( )
		{
			if (this.initialized)
			{
				this.initialized = false;
				if (ColorScheme != null)
				{ 
					ColorScheme.Dispose();
					ColorScheme = null;
				}
				
				arranger.ReleaseLayers();
				
				BorderBrush.Release();
				
				meshBuilder.Dispose();
				sliceModel.Dispose();
				
				Logger2.Log(StringDecoder.DecodeString6(224054152));
			}
		}
		
		/// <summary>
		/// The sender must be a D3DFontHost, otherwise the cast throws before any setup runs.
		/// </summary>
		public void HandleSceneCreated ( Object sender, EventArgs e )
		{
			Surface = (D3DFontHost)sender;
			this.Initialize();
			Surface.Refresh();
		}

		public void HandleSceneDisposing ( Object sender, EventArgs e )
		{
			this.Release();
		}

		public void HandleSceneReset ( Object sender, EventArgs e )
		{
			this.isDirty = false;
		}

		/// <summary>
		/// Re-applies device state in the same order as Initialize, so lighting ends enabled.
		/// </summary>
		public void HandleSceneRebuild ( Object sender, EventArgs e )
		{
			this.isDirty = false;

			this.ApplyRenderStates();
			this.SetupMaterial();
			this.SetupLights();
		}
		
		private void OnDeviceReleasing ( Object sender, EventArgs e )
		{
			if (this.released == false)
			{
				this.released = true;
				this.Release();
			}
		}
		
		/// <summary>
		/// Draw order is color scheme, view reset, grid, axis, document, then the slice plane. The
		/// axis pass draws the arranger again in point fill mode and leaves the fill mode at
		/// wireframe.
		/// </summary>
		public void RefreshOverlays ( Object sender, EventArgs e )
		{
			if (this.isDirty == false)
			{
				if (this.initialized == true)
				{
					if (ColorScheme != null)
					{
						ColorScheme.Refresh();
					}
					
					BackgroundBrush.Reset();
					
					if (this.gridVisible == true)
					{
						arranger.Draw();
					}
					
					if (this.axisVisible == true)
					{
						Surface.SetFillMode(FillStyle.Point);
						arranger.Draw();
						Surface.SetFillMode(FillStyle.Wireframe);
					}
					
					BorderBrush.Draw();
					
					if (this.mode == InteractionMode.Sliced)
					{
						meshBuilder.Commit();
						sliceModel.Refresh2();
					}
				}
			}
		}
		
		/// <summary>
		/// Drops both button flags and the manipulator's capture and enable, so a drag does not
		/// continue once the pointer leaves.
		/// </summary>
		public void HandleMouseLeave ( Object sender, MouseEventArgs e )
		{
			BackgroundBrush.IsCapturing = this.leftButtonDown = false;
			BackgroundBrush.IsEnabled = this.rightButtonDown = false;
		}

		public void HandleMouseMoveIdle ( Object sender, MouseEventArgs e )
		{
		}

		/// <summary>
		/// Mirrors the real button states: left drives IsCapturing and right drives IsEnabled.
		/// </summary>
		public void HandleMouseDown ( Object sender, MouseButtonEventArgs e )
		{
			BackgroundBrush.IsCapturing = this.leftButtonDown = e.LeftButton == MouseButtonState.Pressed;
			BackgroundBrush.IsEnabled = this.rightButtonDown = e.RightButton == MouseButtonState.Pressed;
		}

		public void HandleMouseUp ( Object sender, MouseButtonEventArgs e )
		{
			BackgroundBrush.IsCapturing = this.leftButtonDown = e.LeftButton == MouseButtonState.Pressed;
			BackgroundBrush.IsEnabled = this.rightButtonDown = e.RightButton == MouseButtonState.Pressed;
		}

		public void HandleRightButtonDown ( Object sender, MouseButtonEventArgs e )
		{
			BackgroundBrush.IsEnabled = this.rightButtonDown = true;
			Surface.Refresh();
		}

		public void HandleRightButtonUp ( Object sender, MouseButtonEventArgs e )
		{
			BackgroundBrush.IsEnabled = this.rightButtonDown = false;
		}

		/// <summary>
		/// The wheel delta goes to RecalculateUnitScale, then the scene is redrawn.
		/// </summary>
		public void HandleMouseWheel ( Object sender, MouseWheelEventArgs e )
		{
			BackgroundBrush.RecalculateUnitScale(e.Delta, false);
			
			Surface.Refresh();
		}

		/// <summary>
		/// Records the press in world coordinates and notifies the selected items. In Select mode
		/// it also casts a ray from the click point, highlights the nearest visible item hit, and
		/// draws the pick ray and the camera's target-origin line.
		/// </summary>
		public void HandlePointSelection ( Object sender, MouseButtonEventArgs e )
		{
			if (mode == InteractionMode.Idle || mode == InteractionMode.Sliced)
			{
				BackgroundBrush.IsCapturing = true;
			}
			this.leftButtonDown = true;
			
			foreach (DrawingItem item in this.arranger.SelectedItems())
			{
				item.OnLoaded();
			}

			Point position = e.GetPosition(sender as Control);
			SlimDX.Vector2 world = BackgroundBrush.ConvertToWorld(position.X, position.Y);
			ViewportOrigin = new Point(world.X, world.Y);
			pressPosition = ViewportOrigin;
			
			if (this.mode == InteractionMode.Select)
			{
				ViewManipulator view = BackgroundBrush as ViewManipulator;

				Vector3D projected = view.ProjectPoint((int)position.X, (int)position.Y, BackgroundBrush.MinZoom);
				// The projected point and the up vector both have Z negated, and the far end lies
				// MaxZoom units along the negated up vector from near.
				Point3D near = new Point3D(projected.X, projected.Y, -projected.Z);

				Vector3D up = view.UpVector3D;
				up.Z = -up.Z;
				Point3D far = near - BackgroundBrush.MaxZoom * up;

				Vector3D target = VectorMath.ToVector3D(BackgroundBrush.Target3D);
				Vector3D origin = VectorMath.ToVector3D(BackgroundBrush.Origin3D);
				// When view.MinZoom is true the camera points get the same Z flip before the view
				// ray is drawn.
				if (view.MinZoom)
				{
					target.Z = -target.Z;
					origin.Z = -origin.Z;
				}

				DrawingItem closest = null;
				double closestDistance = double.MaxValue;

				foreach (ShapeGroup2 group in this.ForegroundBrush.Elements())
				{
					if (group.GetVisible() == false)
					{
						continue;
					}
					
					foreach (DrawingItem item in group)
					{
						double distance = 0;
						if (!item.TryIntersect(near, far, ref distance))
						{
							continue;
						}
						
						// Strict comparison: on equal distances the first item found keeps the
						// highlight.
						if (distance >= closestDistance)
						{
							continue;
						}
					
						closest = item;
						closestDistance = distance;
					}
				}

				this.ForegroundBrush.ClearHighlight();
				if (closest != null)
				{
					this.ForegroundBrush.Highlight(closest);
				}

				if (pickRay == null)
				{
					pickRay = new SceneRenderer(StringDecoder.DecryptString(1890623625), this.ForegroundBrush.GetHost());
					pickRay.AddPoint(near);
					pickRay.AddPoint(far);
					pickRay.Color = GradientSeries.GetPaletteColor(662, 762);
				}
				pickRay.Points[0] = near;
				pickRay.Points[1] = far;
				pickRay.Finish();

				if (viewRay == null)
				{
					viewRay = new SceneRenderer(StringDecoder.DecodeString4(1467998781), this.ForegroundBrush.GetHost());
					viewRay.AddPoint(VectorMath.ToPoint3D(target));
					viewRay.AddPoint(VectorMath.ToPoint3D(origin));
					viewRay.Color = Colors.Black;
				}
				viewRay.Points[0] = VectorMath.ToPoint3D(target);
				viewRay.Points[1] = VectorMath.ToPoint3D(origin);
				viewRay.Finish();
			}

			Surface.Refresh();
		}

		/// <summary>
		/// Iterates over a copy of the selection, so OnDeselected can change the arranger's
		/// selection without disturbing the loop.
		/// </summary>
		public void CommitSelection ( Object sender, MouseButtonEventArgs e )
		{
			if (mode == InteractionMode.Idle || mode == InteractionMode.Sliced)
			{
				BackgroundBrush.IsCapturing = false;
			}
			this.leftButtonDown = false;
			
			List<DrawingItem> items = new List<DrawingItem>(arranger.SelectedItems());
			
			foreach (DrawingItem item in items)
			{
				item.OnDeselected();
			}

			Surface.Refresh();
		}
		
		/// <summary>
		/// Pans the view to the pointer and, when exactly one TrackSurface is selected in Select
		/// mode with the left button down, moves it to the projected pointer position.
		/// </summary>
		public void HandleMouseDrag ( Object sender, MouseEventArgs e )
		{
			if (mode == InteractionMode.Locked)
			{
				return;
			}

			Point position = e.GetPosition(sender as Control);

			BackgroundBrush.PanTo(position.X, position.Y);

			// Built from the cursor position of the previous move, before it is updated below.
			cursorPoint = new Point3D(cursorPosition.X, cursorPosition.Y, 0);

			if (arranger.SelectedItems().Count == 1 && this.leftButtonDown && mode == InteractionMode.Select)
			{
				if (arranger.SelectedItems()[0] is TrackSurface)
				{
					var surface = arranger.SelectedItems()[0] as TrackSurface;
					var view = BackgroundBrush as ViewManipulator;
					Vector3D start = view.ProjectPoint((int)ViewportOrigin.X, (int)ViewportOrigin.Y, BackgroundBrush.MinZoom);
					Vector3D end = view.ProjectPoint((int)position.X, (int)position.Y, BackgroundBrush.MinZoom);
					
					if (start != end)
					{
						surface.Translate3(VectorMath.ToPoint3D(end), true);
						// Resets the drag start so the next move is measured from here; an
						// unchanged projection leaves it as it was.
						ViewportOrigin = position;
					}
				}
			}

			SlimDX.Vector2 world = BackgroundBrush.ConvertToWorld(position.X, position.Y);
			cursorPosition.X = world.X;
			cursorPosition.Y = world.Y;
			
			Surface.Refresh();
		}

		/// <summary>
		/// Each key is tested on its own; P toggles the manipulator's active state using the
		/// negation of its MinZoom flag.
		/// </summary>
		public void HandleKeyDown ( Object sender, KeyEventArgs e )
		{
			if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
			{
				BackgroundBrush.IsDragging = true;
			}

			if (e.Key == Key.P)
			{
				((ViewManipulator)BackgroundBrush).SetActive(!((ViewManipulator)BackgroundBrush).MinZoom);
			}
			
			if (e.Key == Key.L)
			{
				this.BackgroundBrush.OnMouseEnter();
			}
			if (e.Key == Key.R)
			{
				this.BackgroundBrush.OnMouseLeave();
			}
			if (e.Key == Key.T)
			{
				this.BackgroundBrush.OnLostFocus();
			}
			if (e.Key == Key.B)
			{
				this.BackgroundBrush.OnGotFocus();
			}
		}

		/// <summary>
		/// Left and Right pan to one pixel either side of the surface center, nudging the view by a
		/// step.
		/// </summary>
		public void HandleKeyUp ( Object sender, KeyEventArgs e )
		{
			if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
			{
				BackgroundBrush.IsDragging = false;
			}
			
			if (e.Key == Key.Left)
			{
				BackgroundBrush.PanTo(Surface.GetWidth() / 2 - 1, Surface.GetHeight() / 2);
				Surface.Refresh();
			}
			if (e.Key == Key.Right)
			{
				BackgroundBrush.PanTo(Surface.GetWidth() / 2 + 1, Surface.GetHeight() / 2);
				Surface.Refresh();
			}
		}
		
		/// <summary>
		/// Unsubscribes the previous arranger's content, redraw and reload handlers, then
		/// subscribes the new one and registers this view with it. The value must be non-null,
		/// since Elements is called on it.
		/// </summary>
		private void AttachArranger ( ItemArranger value )
		{
			if (arranger != null)
			{
				arranger.RemoveContentChanged(new EventHandler(this.OnContentChanged));
				arranger.RemoveRedrawRequested(new EventHandler(this.OnRedrawRequested));
				arranger.RemoveReloaded(new EventHandler(this.OnArrangerReloaded));
			}

			arranger = value;
			
			elements = value.Elements();
			
			value.AddContentChanged(new EventHandler(this.OnContentChanged));
			value.AddRedrawRequested(new EventHandler(this.OnRedrawRequested));
			
			value.AddReloaded(new EventHandler(this.OnArrangerReloaded));
			
			value.AddActionRequested(new ActionHandler(this.ForwardActionRequest));
			
			value.AttachView(this);
		}

		/// <summary>
		/// The surface can be null when events arrive before HandleSceneCreated, so the redraw is
		/// skipped then.
		/// </summary>
		private void OnRedrawRequested ( Object sender, EventArgs e )
		{
			if (Surface != null)
			{
				Surface.Refresh();
			}
		}

		/// <summary>
		/// Redraws and also raises changed, so content edits reach changed subscribers.
		/// </summary>
		private void OnContentChanged ( Object sender, EventArgs e )
		{
			if (Surface != null)
			{
				Surface.Refresh();
			}
			this.OnChanged();
		}

		private void OnArrangerReloaded ( Object sender, EventArgs e )
		{
			this.RefreshSurface();
		}
		
		/// <summary>
		/// Same pattern as AttachArranger: refresh raises changed, activation only redraws.
		/// </summary>
		private void AttachDocument ( DocumentExporter value )
		{
			if (document != null)
			{
				document.RemoveRefreshed(new EventHandler(this.OnContentChanged));
				document.RemoveActivated(new EventHandler(this.OnRedrawRequested));
			}
			
			document = value;
			records = value.GetSheets();
			
			value.AddRefreshed(new EventHandler(this.OnContentChanged));
			value.AddActivated(new EventHandler(this.OnRedrawRequested));
			
			value.AddChanging(new ActionHandler(this.ForwardActionRequest));
			value.AddResized(new EventHandler(this.OnDocumentResized));
		}

		/// <summary>
		/// Clears earlier slice tags, selects everything if nothing is selected, and ignores
		/// annotation items. It raises an edit request tagged with the top Z, then slices 1% below
		/// the top; e.g. Z 0 and SizeZ 10 give tag 10 and a plane at 9.9.
		/// </summary>
		public void RebuildPointList ( )
		{
			if (slicedItems.Count > 0)
			{
				foreach (DrawingItem item in slicedItems)
				{
					item.Tag = null;
				}
				slicedItems.Clear();
			}
			
			if (arranger.SelectedItems().Count == 0)
			{
				arranger.SelectAll();
			}

			var items = new List<DrawingItem>(arranger.SelectedItems());

			for (int index = 0; index < items.Count; index++)
			{
				if (items[index].Transform == ElementKind.Annotation)
				{
					// The index is stepped back so the item shifted into the removed slot is
					// checked too.
					items.RemoveAt(index--);
				}
			}

			if (items.Count <= 0)
			{
				// With only annotations selected, the method returns before the mode changes.
				return;
			}

			var bounds = arranger.GetBounds(items);
			var args = new EditRequestArgs();
			
			args.ForceRedraw = true;
			args.IsRefresh = true;
			args.Text = Localizer.Creator.Translate(StringDecoder.ResolveString(1017064679));

			args.Tag = bounds.Z + bounds.SizeZ;
			args.IsFocused = true;
			args.IsRequested = true;
			args.ClearsSelection = false;
			args.IsSilent = true;
			args.IsRefresh = false;
			
			this.Raise(args);
			this.UpdateBounds(bounds.Z + bounds.SizeZ - bounds.SizeZ * 0.01);
			
			mode = InteractionMode.Sliced;
		}
		
		/// <summary>
		/// Rebuilds the slice plane at the given height over the selection's XY footprint, widened
		/// by a twentieth of its size on each side. For X 0 to 100, the plane spans -5 to 105.
		/// </summary>
		public void UpdateBounds ( Double height )
		{
			meshBuilder.IsEnabled(false);
			Rect3D bounds = arranger.GetBounds(arranger.SelectedItems());

			var area = new Rect(bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY);
			area.Inflate(bounds.SizeX / 20, bounds.SizeY / 20);
			
			meshBuilder.Host(arranger.GetHost());
			meshBuilder.StartPoint(new Point3D(area.X, area.Y, height));
			meshBuilder.EndPoint(new Point3D(area.X + area.Width, area.Y + area.Height, height));
			meshBuilder.Divisions(3);
			meshBuilder.Build();
			meshBuilder.IsEnabled(true);

			sliceModel.SetReady(false);
			sliceModel.Color = BufferBase.ResolveNamedColor(327, 293);
			sliceModel.Points.Clear();
			// Faces are cut by a plane through height with normal (0,0,-1).
			sliceModel.Points.AddRange(this.arranger.BuildFaces(this.arranger.SelectedItems(), new Point3D(0, 0, height), new Point3D(0, 0, -1)));
			sliceModel.get_Width();
			sliceModel.SetReady(true);

			foreach (DrawingItem item in arranger.SelectedItems())
			{
				if (slicedItems.Contains(item))
				{
					continue;
				}
				slicedItems.Add(item);
			}
			foreach (DrawingItem item in slicedItems)
			{
				// Every sliced item, old or new, gets the offset of the current height.
				item.Tag = new object[] { 0, new Point3D(0, 0, -height) };
			}
			this.Surface.Refresh();
		}

		private void OnDocumentResized ( Object sender, EventArgs e )
		{
		}
		
		private void ForwardActionRequest ( Object sender, EditRequestArgs e )
		{
			this.OnActionRequested(e);
		}

		/// <summary>
		/// Undoes the slice: tags are nulled, the list is emptied, the mode returns to Idle and a
		/// clear is requested.
		/// </summary>
		public void ClearSelectedItems ( )
		{
			foreach (DrawingItem item in slicedItems)
			{
				item.Tag = null;
			}
			slicedItems.Clear();
			mode = InteractionMode.Idle;
			this.RequestClear();
		}

		/// <summary>
		/// Like the four handlers below, it selects everything when nothing is selected, then
		/// passes ForegroundBrush to a document method.
		/// </summary>
		public void NotifySelectionAdded ( )
		{
			if (ForegroundBrush.SelectedItems().Count == 0)
			{
				ForegroundBrush.SelectAll();
			}
			document.CreateElement(ForegroundBrush);
		}

		public void NotifySelectionRemoved ( )
		{
			if (ForegroundBrush.SelectedItems().Count == 0)
			{
				ForegroundBrush.SelectAll();
			}
			document.FindOrCreate(ForegroundBrush);
		}

		public void NotifySelectionChanged ( )
		{
			if (ForegroundBrush.SelectedItems().Count == 0)
			{
				ForegroundBrush.SelectAll();
			}
			document.CreateBlock(ForegroundBrush);
		}

		public void NotifySelectionCleared ( )
		{
			if (ForegroundBrush.SelectedItems().Count == 0)
			{
				ForegroundBrush.SelectAll();
			}
			document.CreateText(ForegroundBrush);
		}

		public void NotifySelectionMoved ( )
		{
			if (ForegroundBrush.SelectedItems().Count == 0)
			{
				ForegroundBrush.SelectAll();
			}
			document.CreateSection(ForegroundBrush);
		}

		public void SetModeSelect ( )
		{
			mode = InteractionMode.Select;
		}

		public void SetModeIdle ( )
		{
			mode = InteractionMode.Idle;
		}

		public void SetModeMove ( )
		{
			mode = InteractionMode.Move;
		}

		public void ResetSelection ( )
		{
			this.ClearSelectedItems();
		}

		/// <summary>
		/// Only in Sliced mode; copies the slice points into a new model tinted and layered by the
		/// active group, which keeps it through Layer since no field here holds it.
		/// </summary>
		public void BuildOverlay ( )
		{
			if (mode != InteractionMode.Sliced)
			{
				return;
			}

			var overlay = new SurfaceModel(StringDecoder.DecodeString4(1467998781), arranger.GetHost(), true);
			overlay.Points.AddRange(sliceModel.Points);
			overlay.Color = arranger.ActiveGroup().GetTint();
			overlay.get_Width();
			overlay.SetReady(true);
			overlay.Layer = arranger.ActiveGroup();
		}

		public void ApplyPendingMode ( Object value, Boolean force = false )
		{
			if (mode != InteractionMode.Sliced || !force)
			{
				return;
			}

			double height = ValueConverter2.ToDouble(value, meshBuilder.Thickness());
			if (height != meshBuilder.Thickness())
			{
				this.UpdateBounds(height);
			}
		}
	}
}
