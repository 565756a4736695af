/*
 * Handles one pointer move on the selection canvas. After the guard checks, it converts the screen
 * position to world coordinates through BackgroundBrush, resets the hover and marker feedback, and
 * records the first point element hit on an active sheet. It then stores a snapped position in
 * box: either rounded to multiples of GetScale() when GeometryHelper and IsDirtyView are both set,
 * or produced by ComputeSnapPoint. Unless IsEnabledState, IsLocked or IsDirty applies, it
 * hit-tests drawing items and runs the CurrentViewMode behaviour, whose default branch drags
 * handles or moves the selection. Finally box becomes CameraTarget, ArmTrigger and Selection may
 * raise edit requests, and the Surface is redrawn.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public partial class SelectionCanvas : StyledTextControl, IEditable
  {
    public void HandlePointerInput(System.Windows.Point position, bool constrain = false)
    {
      // Leaves without touching any state when isBusy is false or the active tool reports itself
      // blocked.
      if (!isBusy || ActiveTool.IsBlocked())
      {
        return;
      }

      // These two reads run before the isRefreshing and IsUpdating guards, so they happen even
      // when those guards return early.
      ZigzagPattern.ReadModifierKeys(722, 720);
      ZigzagPattern.ReadModifierKeys(213, 215);

      if (isRefreshing)
      {
        return;
      }

      if (!IsUpdating)
      {
        return;
      }

      // The canvas IsFrozen flag is cleared on every move and may be set again further down by
      // handle hits.
      IsFrozen = false;
      BackgroundBrush.UpdateCursor(MotionDevice.GetX(ref position, 92, 56), Utilities.GetY(ref position, 362, 298));
      // world is the raw pointer position in world space and is used for all hit tests; box
      // receives it first and is then replaced by a snapped value.
      SlimDX.Vector2 world = BackgroundBrush.ScreenToWorld(MotionDevice.GetX(ref position, 648, 748), Utilities.GetY(ref position, 855, 791));

      PropertyEditorWindow2.SetPointX(ref box, world.X, 582, 607);
      ScriptFileList.SetPointY(ref box, world.Y, 426, 458);

      // BaseScale follows the current zoom through ComputeAngleOrMin, and AltScale is its square,
      // so a BaseScale of 2 gives 4.
      DrawingItem.BaseScale = PolygonShape.ComputeAngleOrMin(5d, 5d * Surface.GetView().GetZoom(), 147, 136);
      DrawingItem.AltScale = DrawingItem.BaseScale * DrawingItem.BaseScale;

      // Markers are collapsed to the origin and hidden, and HoverTracker is reset, so feedback
      // from the previous move does not linger.
      LeftMarker.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
      RightMarker.SetEndpoints(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
      LeftMarker.Visible(false);
      RightMarker.Visible(false);
      StartHandle.Visible(false);
      EndHandle.Visible(false);
      XAxis.Visible(false);
      HoverTracker = null;
      // Only active sheets are tested, and the found flag breaks both loops at the first hit, so
      // HoverTracker holds at most one element and stays null when nothing is under the pointer.
      foreach (Toolpath sheet in ((Document2)DataSource).GetSheets())
      {
        bool found = false;
        if (sheet.IsActive)
        {
          foreach (ViewElement element in sheet.Points)
          {
            if (element.HitTest(new Point3D(world.X, world.Y, 0)))
            {
              HoverTracker = element;
              found = true;
              break;
            }
          }
        }
        if (found)
        {
          break;
        }
      }

      double snapX = MotionDevice.GetX(ref box, 796, 888);
      double snapY = Utilities.GetY(ref box, 853, 789);

      XAxis.Visible(GeometryHelper);
      StartHandle.Visible(false);
      EndHandle.Visible(false);
      if (GeometryHelper && IsDirtyView)
      {
        // Each coordinate is truncated toward zero to a multiple of GetScale(), then pushed one
        // step away from zero if the remainder exceeds half a step. With a scale of 10, x = 27
        // gives 20, then 30; x = -27 gives -20, then -30; x = 25 stays 20, so exact halves round
        // toward zero.
        snapX = (int)(MotionDevice.GetX(ref box, 257, 357) / GetScale()) * GetScale();
        snapY = (int)(Utilities.GetY(ref box, 287, 351) / GetScale()) * GetScale();

        if (Tolerances.Abs(MotionDevice.GetX(ref box, 819, 855) - snapX) > GetScale() / 2d)
        {
          if (MotionDevice.GetX(ref box, 763, 671) < 0d)
          {
            snapX -= GetScale();
          }
          else
          {
            snapX += GetScale();
          }
        }

        if (Tolerances.Abs(Utilities.GetY(ref box, 549, 613) - snapY) > GetScale() / 2d)
        {
          if (Utilities.GetY(ref box, 193, 129) < 0d)
          {
            snapY -= GetScale();
          }
          else
          {
            snapY += GetScale();
          }
        }

        // box now holds the grid point, and the XAxis marker is moved onto it.
        box = new System.Windows.Point(snapX, snapY);
        XAxis.MoveTo(new Point3D(snapX, snapY, 0));
      }
      else
      {
        // Without grid snapping, ComputeSnapPoint decides the position, and the constrain flag is
        // passed through.
        box = ComputeSnapPoint(snapX, snapY, constrain);
      }

      // cursor is the unsnapped world point, used for hit tests and handle searches.
      Point3D cursor = new Point3D(world.X, world.Y, 0);

      // In these states the overlay is rebuilt from the rectangle between ViewportOrigin and box,
      // and NodeList is emptied; no item hit test or mode handling runs.
      if (IsEnabledState || IsLocked)
      {
        ActiveOverlay.BuildPoints(new Rect(ViewportOrigin, box));
        NodeList.Clear();
      }
      else if (!IsDirty)
      {
        // Marks and RootNode are reset on every move, so RootNode only names an item hit during
        // this call.
        ActiveTool.ClearMarks();
        RootNode = null;
        if (DragTracker == null)
        {
          bool picked = false;
          // Layers run from last to first, and each layer runs from its Last node backwards, so
          // the topmost items are tested first and hidden layers are skipped. Once picked is set,
          // the remaining items only get IsFrozen cleared. Because picked stays false while
          // IsDragging, every item hit during a drag is recorded, and RootNode ends as the last
          // one found.
          for (int layerIndex = CursorState.Count - 1; layerIndex >= 0; layerIndex--)
          {
            ShapeGroup2 layer = CursorState[layerIndex];
            if (!layer.GetVisible())
            {
              continue;
            }
            LinkedListNode<DrawingItem> node = layer.Last;
            while (node != null)
            {
              DrawingItem item = node.Value;

              bool inside = false;
              if (!picked)
              {
                Rect extent = item.Extent;
                // A cheap test against the item's Extent comes before the exact HitTest.
                inside = LabelShape.ContainsPoint(ref extent, world.X, world.Y, 59, 53);
              }

              if (!inside)
              {
                item.IsFrozen = false;
              }
              else
              {
                item.IsFrozen = item.HitTest(cursor);
                if (item.IsFrozen)
                {
                  RootNode = item;
                  if (!NodeList.Contains(item))
                  {
                    // A composite item is expanded through CollectItems rather than added itself;
                    // the Contains check only looks for the item, not its children.
                    if (item.Transform == ElementKind.Composite)
                    {
                      CollectItems(item as ItemGroup);
                    }
                    else
                    {
                      NodeList.Add(item);
                    }
                  }
                  picked = !IsDragging;
                }
              }
              node = node.Previous;
            }
          }
        }

        // The canvas becomes frozen if the cursor is near any index of any selected item, since
        // FindNearestIndex returns -1 when nothing is near.
        foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
        {
          IsFrozen |= item.FindNearestIndex(cursor) != -1;
        }

        // offset is box minus the previous CameraTarget, which is the movement of the snapped
        // point since the last call: box (30, 10) and CameraTarget (20, 10) give (10, 0, 0).
        Point3D offset = new Point3D(MotionDevice.GetX(ref box, 566, 594) - CurvePath.ExtractX(ref CameraTarget, 723, 694), Utilities.GetY(ref box, 388, 452) - ImageLibrary.GetY(ref CameraTarget, 389, 466), 0);

        // Only InsertPoint, Fillet, PickReference and Measure act here; Trim and the listed view
        // and draw modes do nothing; every other mode falls to the drag logic in default.
        switch (CurrentViewMode)
        {
          case ViewState.InsertPoint:
            SetFocusedNode(ActiveTool.InsertAt(RootNode, new Point3D(MotionDevice.GetX(ref box, 781, 873), Utilities.GetY(ref box, 47, 111), 0), false));
            break;
          case ViewState.Fillet:
            // CreateOffset runs only when exactly one item is selected.
            if (ActiveTool.GetSelectedDrawingItems().Count == 1)
            {
              ItemList = ActiveTool.CreateOffset(Margin, new Point3D(MotionDevice.GetX(ref box, 592, 564), Utilities.GetY(ref box, 589, 525), 0), false);
            }
            break;
          case ViewState.Trim:
            break;
          case ViewState.PickReference:
            Selection.SetReference(RootNode);
            break;
          case ViewState.Measure:
            // The second measure point comes from the raw screen position, not from world or
            // snapped coordinates.
            Selection.Measure(new Point3D(MotionDevice.GetX(ref box, 1010, 918), Utilities.GetY(ref box, 277, 341), 0), new Point3D(MotionDevice.GetX(ref position, 784, 884), Utilities.GetY(ref position, 227, 163), 0));
            break;
          case ViewState.Zoom:
          case ViewState.Pan:
          case ViewState.Rotate:
          case ViewState.DrawEllipse:
          case ViewState.DrawPolyline:
          case ViewState.DrawLine:
          case ViewState.DrawText:
          case ViewState.DrawCircle:
          case ViewState.DrawSpline:
          case ViewState.DrawPoint:
          case ViewState.DrawArc:
          case ViewState.DrawRectangle:
            break;
          default:
            // Drag handling runs only while dragging, and only if offset is nonzero in X or Y.
            if (!IsDragging)
            {
              break;
            }
            if (CurvePath.ExtractX(ref offset, 1012, 913) == 0d && ImageLibrary.GetY(ref offset, 831, 872) == 0d)
            {
              break;
            }

            IsHovering = true;
            // On the first drag step cursor is replaced by ViewportOrigin, so the handle search
            // below uses that point instead of the pointer.
            if (!IsHighlighted)
            {
              cursor = new Point3D(MotionDevice.GetX(ref ViewportOrigin, 912, 1012), Utilities.GetY(ref ViewportOrigin, 844, 780), 0);
            }
            IsHighlighted = true;

            // Handle editing needs no DragTracker, no Control key, and exactly one selected item
            // whose layer's GetEnabled is false. Composite items and handle 0 of a circle are
            // excluded.
            if (DragTracker == null && (ZigzagPattern.ReadModifierKeys(251, 249) & ModifierKeys.Control) != ModifierKeys.Control)
            {
              if (ActiveTool.GetSelectedDrawingItems().Count == 1)
              {
                DrawingItem single = ActiveTool.GetSelectedDrawingItems()[0];
                if (!single.Layer.GetEnabled())
                {
                  int index = single.FindNearestIndex(cursor);
                  if (index != -1 && single.Transform != ElementKind.Composite && (single.Transform != ElementKind.Circle || index != 0))
                  {
                    PrimaryNode = single;
                    ItemCount = index;
                    IsFrozen = true;
                  }
                }
              }

              if (PrimaryNode != null && ItemCount != -1 && !PrimaryNode.Layer.GetEnabled())
              {
                // Clearing IsHighlighted makes the code below skip the move-selection path, so
                // only the handle changes.
                IsHighlighted = false;
                // When snapping moved box away from world, offset is recomputed from the handle
                // point, so the handle lands exactly on box.
                if (MotionDevice.GetX(ref box, 60, 88) != world.X || Utilities.GetY(ref box, 121, 57) != world.Y)
                {
                  Point3D handle = PrimaryNode.GetHandlePoint(ItemCount);
                  offset = new Point3D(MotionDevice.GetX(ref box, 728, 700) - CurvePath.ExtractX(ref handle, 431, 458), Utilities.GetY(ref box, 608, 544) - ImageLibrary.GetY(ref handle, 182, 225), 0);
                }
                PrimaryNode.Invalidate();
                PrimaryNode.OnPointChanged(ItemCount, offset);
              }
            }

            if (!IsHighlighted)
            {
              break;
            }

            // A threshold in two steps. The first drag step only sets ShowTicks and records
            // Origin; later steps wait until the pointer's world position is more than 1 unit from
            // Origin.
            if (!ShowTitle && !ShowTicks)
            {
              ShowTicks = true;
              Origin = CameraTarget;
              break;
            }

            if (!ShowTitle)
            {
              SlimDX.Vector2 current = BackgroundBrush.ScreenToWorld(MotionDevice.GetX(ref position, 270, 362), Utilities.GetY(ref position, 376, 312));
              Point3D currentPoint = new Point3D(current.X, current.Y, 0);
              if (!(VectorMath.Distance(Origin, currentPoint) > 1d))
              {
                break;
              }
              ShowTitle = true;
              // box + (Origin - box) equals Origin, so box (35, 12) with Origin (30, 10) becomes
              // (30, 10). CameraTarget is then set to Origin below, and the next offset is
              // measured from there.
              box = new System.Windows.Point(MotionDevice.GetX(ref box, 370, 278) + (CurvePath.ExtractX(ref Origin, 617, 524) - MotionDevice.GetX(ref box, 879, 779)), Utilities.GetY(ref box, 896, 960) + (ImageLibrary.GetY(ref Origin, 410, 461) - Utilities.GetY(ref box, 456, 392)));
              break;
            }

            // With a DragTracker, the move is passed to OnClick only when IsFocused or the tracker
            // is a PathTrace, and no items are moved.
            if (DragTracker != null)
            {
              if (IsFocused || DragTracker is PathTrace)
              {
                DragTracker.OnClick(new Point3D(box.X, box.Y, 0));
              }
              break;
            }

            System.Windows.Point anchor = box;
            Point3D previous = CameraTarget;

            // Under grid snapping, offset runs from anchor to the handle nearest the previous
            // CameraTarget on the first item that has one. Until such a handle is found, each item
            // overwrites offset using its TransformPoint projection of that point.
            if (GeometryHelper && IsDirtyView)
            {
              int nearest = -1;
              offset = new Point3D(double.MinValue, double.MinValue, 0);
              foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
              {
                nearest = item.FindNearestIndex(previous);
                if (nearest > -1)
                {
                  Point3D handle = item.GetHandlePoint(nearest);
                  offset = new Point3D(MotionDevice.GetX(ref anchor, 990, 954) - CurvePath.ExtractX(ref handle, 730, 703), Utilities.GetY(ref anchor, 734, 670) - ImageLibrary.GetY(ref handle, 905, 990), 0);
                  break;
                }
                Point3D projected = item.TransformPoint(previous);
                offset = new Point3D(MotionDevice.GetX(ref anchor, 1006, 906) - CurvePath.ExtractX(ref projected, 308, 337), Utilities.GetY(ref anchor, 333, 269) - ImageLibrary.GetY(ref projected, 455, 400), 0);
              }

              // If no handle was found, handle 0 of the first item is shifted by offset and
              // rounded to the grid by the same rule as above into anchor. offset is then rebuilt
              // so that handle 0 lands on that grid point.
              if (nearest == -1 && ActiveTool.GetSelectedDrawingItems().Count > 0)
              {
                previous = ActiveTool.GetSelectedDrawingItems()[0].GetHandlePoint(0);
                previous = new Point3D(CurvePath.ExtractX(ref previous, 45, 72) + CurvePath.ExtractX(ref offset, 793, 892), ImageLibrary.GetY(ref previous, 58, 109) + ImageLibrary.GetY(ref offset, 868, 819), 0);
                PropertyEditorWindow2.SetPointX(ref anchor, (int)(CurvePath.ExtractX(ref previous, 304, 341) / GetScale()) * GetScale(), 665, 640);
                ScriptFileList.SetPointY(ref anchor, (int)(ImageLibrary.GetY(ref previous, 943, 1016) / GetScale()) * GetScale(), 808, 840);

                if (Tolerances.Abs(CurvePath.ExtractX(ref previous, 22, 115) - MotionDevice.GetX(ref anchor, 369, 277)) > GetScale() / 2d)
                {
                  if (CurvePath.ExtractX(ref previous, 466, 439) < 0d)
                  {
                    PropertyEditorWindow2.SetPointX(ref anchor, MotionDevice.GetX(ref anchor, 568, 604) - GetScale(), 703, 678);
                  }
                  else
                  {
                    PropertyEditorWindow2.SetPointX(ref anchor, MotionDevice.GetX(ref anchor, 427, 463) + GetScale(), 489, 496);
                  }
                }

                if (Tolerances.Abs(ImageLibrary.GetY(ref previous, 652, 731) - Utilities.GetY(ref anchor, 981, 917)) > GetScale() / 2d)
                {
                  if (ImageLibrary.GetY(ref previous, 540, 587) < 0d)
                  {
                    ScriptFileList.SetPointY(ref anchor, Utilities.GetY(ref anchor, 118, 54) - GetScale(), 12, 108);
                  }
                  else
                  {
                    ScriptFileList.SetPointY(ref anchor, Utilities.GetY(ref anchor, 410, 474) + GetScale(), 453, 421);
                  }
                }

                XAxis.MoveTo(new Point3D(MotionDevice.GetX(ref anchor, 737, 645), Utilities.GetY(ref anchor, 716, 652), 0));
                previous = ActiveTool.GetSelectedDrawingItems()[0].GetHandlePoint(0);
                offset = new Point3D(MotionDevice.GetX(ref anchor, 600, 572) - CurvePath.ExtractX(ref previous, 845, 808), Utilities.GetY(ref anchor, 818, 882) - ImageLibrary.GetY(ref previous, 521, 606), 0);
              }

              Point3D target = new Point3D(MotionDevice.GetX(ref anchor, 278, 370), anchor.Y, 0);
              // Items on layers whose GetEnabled is true are left in place; each other item is
              // invalidated before it is offset.
              foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
              {
                if (item.Layer.GetEnabled())
                {
                  continue;
                }
                item.Invalidate();
                item.Offset(offset, target);
              }
              break;
            }

            // Without grid snapping, offset comes from the first handle near the previous point,
            // which also sets IsFrozen. Otherwise it comes from the first item hit there,
            // projected through TransformPoint; if neither exists, offset keeps its value from
            // before the switch.
            foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
            {
              int index = item.FindNearestIndex(previous);
              if (index > -1)
              {
                Point3D handle = item.GetHandlePoint(index);
                offset = new Point3D(anchor.X - handle.X, anchor.Y - handle.Y, 0);
                IsFrozen = true;
                break;
              }
            }

            if (!IsFrozen)
            {
              foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
              {
                if (item.HitTest(previous))
                {
                  Point3D projected = item.TransformPoint(previous);
                  offset = new Point3D(anchor.X - projected.X, anchor.Y - projected.Y, 0);
                  break;
                }
              }
            }

            Point3D destination = new Point3D(anchor.X, anchor.Y, 0);
            foreach (DrawingItem item in ActiveTool.GetSelectedDrawingItems())
            {
              if (item.Layer.GetEnabled())
              {
                continue;
              }
              item.Invalidate();
              item.Offset(offset, destination);
            }
            break;
        }

        // The tool is refreshed after every mode branch, including those that did nothing.
        ActiveTool.Refresh();
      }

      // The snapped point is kept for the next call's offset and is handed to the request builders
      // below.
      CameraTarget = new Point3D(box.X, box.Y, 0);
      // ArmTrigger and then Selection may each produce a request; each non-null one is raised
      // separately, in that order.
      if (ArmTrigger != null)
      {
        EditRequestArgs request = ArmTrigger.CreateRequest(CameraTarget, RootNode);
        if (request != null)
        {
          OnActionRequested(request);
        }
      }
      if (Selection != null)
      {
        EditRequestArgs request = Selection.CreateRequest(CameraTarget, RootNode);
        if (request != null)
        {
          OnActionRequested(request);
        }
      }
      // When RootNode exists, the final IsFrozen is true only if a start or end handle is visible,
      // RootNode is near CameraTarget, and it is not the node being hovered as PrimaryNode.
      if (RootNode != null)
      {
        IsFrozen = false;
        if ((StartHandle.Visible() || EndHandle.Visible()) && RootNode.IsNearPoint(CameraTarget))
        {
          if (!IsHovering || RootNode != PrimaryNode)
          {
            IsFrozen = true;
          }
        }
      }
      // The redraw happens once, at the end; the early returns at the top skip it.
      Surface.Redraw();
    }
  }
}
