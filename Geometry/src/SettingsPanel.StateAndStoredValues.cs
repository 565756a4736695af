/*
 * Keeps a settings panel in step with its model and its stored preferences. ApplyState takes a
 * ModelView snapshot and sets which controls are shown or enabled, from its flags, its per-item
 * levels and the panel's frameCount. InitializeHandlers must run once the panel has a layout size.
 * It waits for that size, sets up the renderer, subscribes mouse, key and controller events, and
 * then calls LoadFormValues. LoadFormValues and SaveFormValues move toggle states and numeric
 * fields between the controls and FontFactory.Api, and CommitChanges asks the renderer to update.
 */
namespace Geometry
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public partial class SettingsPanel : ContentControl
	{
		/// <summary>
		/// Applies a snapshot to the controls; a null snapshot leaves every control unchanged.
		/// </summary>
		private void ApplyState(ModelView state)
		{
			if (state == null)
			{
				return;
			}
			if (this.ExpandToggle.IsChecked != state.HasFaces)
			{
				this.ExpandToggle.IsChecked = new Boolean?(state.HasFaces);
			}
			// Each visibility pair below changes a control only when it is in the opposite state,
			// so a control that is Hidden stays Hidden whatever the flags say.
			if (state.IsFrozen)
			{
				if (this.ItemToggleTwo.Visibility == System.Windows.Visibility.Collapsed)
				{
					this.ItemToggleTwo.Visibility = System.Windows.Visibility.Visible;
				}
			}
			else if (this.ItemToggleTwo.Visibility == System.Windows.Visibility.Visible)
			{
				this.ItemToggleTwo.Visibility = System.Windows.Visibility.Collapsed;
			}
			if (state.IsOpaque)
			{
				if (this.ItemToggleThree.Visibility == System.Windows.Visibility.Collapsed)
				{
					this.ItemToggleThree.Visibility = System.Windows.Visibility.Visible;
				}
			}
			else if (this.ItemToggleThree.Visibility == System.Windows.Visibility.Visible)
			{
				this.ItemToggleThree.Visibility = System.Windows.Visibility.Collapsed;
			}
			// yEditor is shown when either IsFrozen or IsOpaque is set, and collapsed only when
			// both are clear.
			if (state.IsFrozen || state.IsOpaque)
			{
				if (this.yEditor.Visibility == System.Windows.Visibility.Collapsed)
				{
					this.yEditor.Visibility = System.Windows.Visibility.Visible;
				}
			}
			else if (this.yEditor.Visibility == System.Windows.Visibility.Visible)
			{
				this.yEditor.Visibility = System.Windows.Visibility.Collapsed;
			}
			// xEditor is switched together with ItemToggleOne, but only when ItemToggleOne's
			// visibility actually changes.
			if (state.IsLocked)
			{
				if (this.ItemToggleOne.Visibility == System.Windows.Visibility.Collapsed)
				{
					this.ItemToggleOne.Visibility = System.Windows.Visibility.Visible;
					this.xEditor.Visibility = System.Windows.Visibility.Visible;
				}
			}
			else if (this.ItemToggleOne.Visibility == System.Windows.Visibility.Visible)
			{
				this.ItemToggleOne.Visibility = System.Windows.Visibility.Collapsed;
				this.xEditor.Visibility = System.Windows.Visibility.Collapsed;
			}
			if (state.Thickness != 0d)
			{
				if (this.TitleText.Visibility == System.Windows.Visibility.Collapsed)
				{
					this.TitleText.Visibility = System.Windows.Visibility.Visible;
				}
			}
			else if (this.TitleText.Visibility == System.Windows.Visibility.Visible)
			{
				this.TitleText.Visibility = System.Windows.Visibility.Collapsed;
			}
			// An item counts as active when its MinLevel is above -1. A matching SourceKey shows
			// its effect button when the item is active and collapses it when it is not. If two
			// items share a key, the later item in the model wins.
			Boolean anyActive = false;
			Int32 index;
			for (index = 0; index < state.Model.Count(); ++index)
			{
				ShapeState item = state.Model.GetItem(index);
				if (item.MinLevel > -1)
				{
					anyActive = true;
					String key = item.SourceKey;
					if (key != null)
					{
						if (key == StringDecoder.DecodeString5(1122166682))
						{
							this.effectButton1.Visibility = System.Windows.Visibility.Visible;
						}
						else
						{
							if (key == StringDecoder.DecodeString4(877434348))
							{
								this.effectButton2.Visibility = System.Windows.Visibility.Visible;
							}
							else
							{
								if (key == StringDecoder.DecodeString2(673209785))
								{
									this.effectButton3.Visibility = System.Windows.Visibility.Visible;
								}
							}
						}
					}
				}
				else
				{
					String key = item.SourceKey;
					if (key != null)
					{
						if (key == StringDecoder.DecodeString5(1122166682))
						{
							this.effectButton1.Visibility = System.Windows.Visibility.Collapsed;
						}
						else
						{
							if (key == StringDecoder.DecodeString4(877434348))
							{
								this.effectButton2.Visibility = System.Windows.Visibility.Collapsed;
							}
							else
							{
								if (key == StringDecoder.DecodeString2(673209785))
								{
									this.effectButton3.Visibility = System.Windows.Visibility.Collapsed;
								}
							}
						}
					}
				}
			}
			// The wraps and ActionButtonTwo are shown if at least one item is active, and
			// collapsed for an empty model or one with no active item.
			if (anyActive)
			{
				this.ItemWrapOne.Visibility = System.Windows.Visibility.Visible;
				this.ItemWrapTwo.Visibility = System.Windows.Visibility.Visible;
				this.ActionButtonTwo.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.ItemWrapOne.Visibility = System.Windows.Visibility.Collapsed;
				this.ItemWrapTwo.Visibility = System.Windows.Visibility.Collapsed;
				this.ActionButtonTwo.Visibility = System.Windows.Visibility.Collapsed;
			}
			this.isClosing = state.HasVertices;
			this.isActive = state.IsTransparent;
			// Last-frame case: with no vertices and frameCount equal to FaceCount - 1 (for example
			// frameCount 4 when FaceCount is 5), enablement goes through BorderHelper2 and the
			// method returns, skipping both branches below.
			if (!state.HasVertices && this.frameCount == state.FaceCount - 1)
			{
				BorderHelper2.SetEnabled(this.ButtonOne, false, 510, 411);
				BorderHelper2.SetEnabled(this.ExpandButtonOne, false, 26, 127);
				BorderHelper2.SetEnabled(this.ExpandButtonThree, true, 44, 73);
				BorderHelper2.SetEnabled(this.ActionButtonOne, true, 1003, 910);
				BorderHelper2.SetEnabled(this.ActionButtonTwo, true, 139, 238);
				this.effectButton1.IsEnabled = true;
				this.effectButton2.IsEnabled = true;
				this.effectButton3.IsEnabled = true;
				return;
			}
			// With vertices present, ButtonOne is the only control here that is enabled.
			if (state.HasVertices)
			{
				this.ExpandButtonThree.IsEnabled = false;
				this.ExpandButtonFour.IsEnabled = false;
				this.ActionButtonOne.IsEnabled = false;
				this.ActionButtonTwo.IsEnabled = false;
				this.effectButton1.IsEnabled = false;
				this.effectButton2.IsEnabled = false;
				this.effectButton3.IsEnabled = false;
				this.ButtonOne.IsEnabled = true;
				this.ExpandButtonOne.IsEnabled = false;
				this.ButtonSeven.IsEnabled = false;
			}
			else
			{
				// ExpandButtonThree needs a frame before the current one, so it is disabled at
				// frameCount 0.
				this.ExpandButtonThree.IsEnabled = this.frameCount > 0;
				this.ButtonOne.IsEnabled = false;
				this.ExpandButtonFour.IsEnabled = state.HasFaces;
				this.ActionButtonOne.IsEnabled = state.HasFaces;
				this.ActionButtonTwo.IsEnabled = state.HasFaces;
				this.effectButton1.IsEnabled = state.HasFaces;
				this.effectButton2.IsEnabled = state.HasFaces;
				this.effectButton3.IsEnabled = state.HasFaces;
				this.ItemToggleOne.IsEnabled = state.HasFaces;
				this.ButtonFour.IsEnabled = state.HasFaces;
				this.ButtonFive.IsEnabled = state.HasFaces;
				this.ButtonSeven.IsEnabled = true;
				// ExpandButtonOne is enabled only when faces exist and a later frame remains. For
				// example, FaceCount 5 with frameCount 2 enables it. Otherwise this branch leaves
				// it as it was.
				if (state.HasFaces && this.frameCount < state.FaceCount - 1)
				{
					this.ExpandButtonOne.IsEnabled = true;
				}
			}
		}
		
		/// <summary>
		/// Sizes the renderer before the handlers are attached, so the control must already be in a
		/// visual tree that can lay it out.
		/// </summary>
		public void InitializeHandlers()
		{
			DateTime start = RectangleShape.CurrentTime(838, 797);
			// Pumps pending events until both size checks pass and both sizes are non-zero. It
			// gives up once the elapsed total exceeds 25 and goes on with whatever size it has.
			while (DrillOperationList.IsInvalid(TrailVisual.GetElementSize(this, 871, 771), 25, 59)
				|| DrillOperationList.IsInvalid(TrailVisual.GetElementSize(this, 834, 801), 393, 427)
				|| TrailVisual.GetElementSize(this, 859, 824) == 0d
				|| TrailVisual.GetElementSize(this, 748, 648) == 0d)
			{
				Initializer.ProcessEvents();
				TimeSpan elapsed = TimeMath.Difference(RectangleShape.CurrentTime(404, 463), start, 946, 906);
				if (TimeMath.Total(ref elapsed, 753, 644) > 25d)
				{
					break;
				}
			}
			// The sizes are truncated to integers by the casts.
			this.renderer.Resize((int)TrailVisual.GetElementSize(this, 342, 306), (int)TrailVisual.GetElementSize(this, 191, 220));
			this.renderer.SetController(this.controller);
			this.renderer.SetSurface(this.surfaceImage);
			// The left-button handlers are attached to both the preview and the bubbling events.
			// Under WPF routing each one can run twice per click unless an earlier handler marks
			// the event handled.
			this.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFocusedRecordMouseDown);
			this.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFocusedPlayMouseDown);
			this.PreviewMouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnFocusedMuteMouseDown);
			this.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnFocusedStopMouseDown);
			this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnFocusedPlayMouseDown);
			this.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnFocusedStopMouseDown);
			this.MouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.controller.HandleMouseWheel);
			this.MouseEnter += new System.Windows.Input.MouseEventHandler(this.controller.HandleMouseEnter);
			this.MouseLeave += new System.Windows.Input.MouseEventHandler(this.controller.HandleMouseLeave);
			this.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnPreviewMouseMove);
			this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.OnPreviewKeyDown);
			this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(this.OnPreviewKeyUp);
			// Status text is refreshed whenever the controller raises StateChanged.
			this.controller.StateChanged += new EventHandler(this.UpdateStatusText);
			this.LoadFormValues();
		}
		
		/// <summary>
		/// Each control gets its stored value, or the given default when none is stored. For
		/// example, opacityBox shows 297 and outputC shows 10 when nothing is saved. Doubles are
		/// written into the text boxes with the current culture's ToString.
		/// </summary>
		public void LoadFormValues()
		{
			this.ItemToggleFour.IsChecked = new Boolean?(FontFactory.Api.GetBool(StringDecoder.DecryptString(65597153), true));
			this.ItemToggleFive.IsChecked = new Boolean?(FontFactory.Api.GetBool(StringDecoder.ResolveString2(2082974187), true));
			this.ItemToggleSix.IsChecked = new Boolean?(FontFactory.Api.GetBool(StringDecoder.ResolveString(1296867113), true));
			this.colorToggle4.IsChecked = new Boolean?(FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591726), false));
			ControlFocusHelper.SetRangeValue(this.ItemHost, FontFactory.Api.GetDouble(StringDecoder.Decode(1825513856), 9d), 22, 22);
			this.opacityBox.Text = (FontFactory.Api.GetDouble(StringDecoder.DecodeString5(1122166119), 297d)).ToString();
			this.blurBox.Text = (FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591491), 210d)).ToString();
			this.outputC.Text = (FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419167628), 10d)).ToString();
			this.firstValueBox.Text = (FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082974186), 0d)).ToString();
			this.biasBox.Text = (FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819935), 0d)).ToString();
			this.clipBox.Text = (FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419167631), 0d)).ToString();
		}
		
		/// <summary>
		/// Delegates directly to the renderer, which InitializeHandlers has already sized and
		/// connected.
		/// </summary>
		public void CommitChanges()
		{
			this.renderer.Update();
		}
		
		/// <summary>
		/// Each boolean expression is true only when the toggle is checked; an unchecked or
		/// indeterminate (null) toggle stores false.
		/// </summary>
		public void SaveFormValues()
		{
			FontFactory.Api.SetValue(StringDecoder.DecodeString(1266591490), this.ItemToggleFour.IsChecked.GetValueOrDefault() == true && this.ItemToggleFour.IsChecked.HasValue == true);
			FontFactory.Api.SetValue(StringDecoder.DecodeString4(877434150), this.ItemToggleFive.IsChecked.GetValueOrDefault() == true && this.ItemToggleFive.IsChecked.HasValue == true);
			FontFactory.Api.SetValue(StringDecoder.Decode(1825513887), this.ItemToggleSix.IsChecked.GetValueOrDefault() == true && this.ItemToggleSix.IsChecked.HasValue == true);
			FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167630), this.colorToggle4.IsChecked.GetValueOrDefault() == true && this.colorToggle4.IsChecked.HasValue == true);
			FontFactory.Api.SetValue(StringDecoder.DecryptString(65597166), this.ItemHost.Value);
			FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209727), Normalizer.ToDouble(this.opacityBox.Text, 297d));
			FontFactory.Api.SetValue(StringDecoder.DecodeString(1266591491), Normalizer.ToDouble(this.blurBox.Text, 210d));
			FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209726), Normalizer.ToDouble(this.outputC.Text, 10d));
			// Values are only persisted by this Save call, so it has to come after all the
			// SetValue calls.
			FontFactory.Api.Save();
		}

		/// <summary>
		/// Empty handler: an event routed here is accepted and nothing happens.
		/// </summary>
		private void HandleMouseNoOpOne(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Empty handler, like the one above.
		/// </summary>
		private void HandleMouseNoOpTwo(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}
	}
}
