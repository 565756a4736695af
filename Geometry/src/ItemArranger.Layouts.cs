/*
 * Moves selected drawing items by translations computed from their combined bounds, and rebuilds
 * surface items into new surfaces from processed contours. The arrange methods select everything
 * when nothing is selected, then translate the items and refresh the view; the centered variants
 * change every item in every group and recompute the cached bounds. The three build methods share
 * one pipeline: gather contours from surface items, record a Z value from the first point, process
 * the contours with a BoundsMerger call that differs per method, wrap each result in a new surface
 * on the active group, and remove the source surfaces. Each build method runs between BeginUpdate
 * and EndUpdate, including on its early return.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
namespace Geometry
{
  public partial class ItemArranger : ModelBase
  {
    public void ArrangeFromOrigin()
    {
      // An empty selection becomes a select-all; the second check stops the method if the
      // selection is still empty after that.
      if (selectedItems.Count == 0)
        SelectAll();
      if (selectedItems.Count != 0)
      {
        Rect3D rect = GetBounds(selectedItems);
        // The translation negates values read from the combined bounds, so the items move by
        // exactly those amounts; the third component negates the sum of two reads.
        ApplyTranslation(new Vector3D(-SceneLayer2.GetRectX(ref rect, 579, 583), -Win32Api.Gdi.GetRectValue(ref rect, 545, 586), -(BinaryHelpers.GetRect3DZ(ref rect, 735, 658) + Win32Api.Gdi.GetRectValue(ref rect, 885, 793))));
        RefreshView();
      }
    }
    public void ArrangeFromCorner()
    {
      if (selectedItems.Count == 0)
        SelectAll();
      if (selectedItems.Count != 0)
      {
        Rect3D rect = GetBounds(selectedItems);
        // The third component is minus the top of the bounds, Z plus SizeZ: with Z = 2 and SizeZ =
        // 3 the items move by -5, which puts the top face at zero.
        ApplyTranslation(new Vector3D(-(SceneLayer2.GetRectX(ref rect, 219, 223) + RouteGenerator.ReadSizeX(ref rect, 865, 773)), -(Win32Api.Gdi.GetRectValue(ref rect, 971, 928) + SubmitEventArgs.GetRectHeight(ref rect, 489, 396)), -(rect.Z + rect.SizeZ)));
        RefreshView();
      }
    }
    public void ArrangeInPlace()
    {
      if (selectedItems.Count == 0)
        SelectAll();
      if (selectedItems.Count != 0)
        ArrangeCenteredDepth(selectedItems);
    }
    /// <summary>
    /// The bounds come only from the given items, but the loop passes the point to every item of
    /// every group, calling Reset2 after each AddPoint2.
    /// </summary>
    public void ArrangeCenteredDepth(List<DrawingItem> items)
    {
      BeginUpdate();
      Rect3D rect = GetBounds(items);
      // X and Y stay zero, so only the third coordinate is nonzero: one bounds read plus half of
      // another.
      Point3D center = new Point3D(0,0,BinaryHelpers.GetRect3DZ(ref rect, 654, 707)+Win32Api.Gdi.GetRectValue(ref rect, 999, 907)/2);
      foreach (ShapeGroup2 group in groups)
        foreach (DrawingItem item in group)
        {
          item.AddPoint2(center);
          item.Reset2();
        }
      // The bounds are recomputed after all items have moved and are cached in the bounds field
      // before OnChanged fires, so handlers see the new extent.
      groups.RecalculateBounds();
      bounds = groups.GetBounds3D();
      OnChanged(EventArgs.Empty);
      EndUpdate();
    }
    public void ArrangeInPlaceRow()
    {
      if (selectedItems.Count == 0)
        SelectAll();
      if (selectedItems.Count != 0)
        ArrangeCenteredX(selectedItems);
    }
    public void ArrangeCenteredX(List<DrawingItem> items)
    {
      BeginUpdate();
      Rect3D rect = GetBounds(items);
      // Only X is nonzero here: one bounds read plus half of another, which MovePoint receives for
      // every item.
      Point3D center = new Point3D(SceneLayer2.GetRectX(ref rect, 224, 228) + RouteGenerator.ReadSizeX(ref rect, 871, 771) / 2, 0, 0);
      foreach (ShapeGroup2 group in groups)
        foreach (DrawingItem item in group)
        {
          item.MovePoint(center);
          item.Reset2();
        }
      groups.RecalculateBounds();
      bounds = groups.GetBounds3D();
      OnChanged(EventArgs.Empty);
      EndUpdate();
    }
    public void ArrangeRowFromStart()
    {
      if (selectedItems.Count == 0)
        SelectAll();
      if (selectedItems.Count != 0)
        ArrangeCenteredX(selectedItems);
    }
    public override List<DrawingItem> BuildLayout(List<DrawingItem> items)
    {
      BeginUpdate();
      // consumed collects the source surfaces to delete at the end, and result holds the new
      // surfaces returned to the caller; items of other kinds are left untouched.
      List<DrawingItem> consumed = new List<DrawingItem>();
      List<DrawingItem> result = new List<DrawingItem>();
      List<Contour> contours = new List<Contour>();
      double z = 0;
      foreach (DrawingItem item in items)
      {
        if (item.Transform == ElementKind.Surface)
        {
          contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
          consumed.Add(item);
        }
      }
      // With no surfaces the method ends the update and returns an empty list.
      if (contours.Count == 0)
      {
        EndUpdate();
        return result;
      }
      // z is taken from the first point of the first contour before ApplyScaleToAll runs, and is
      // later passed to OffsetAll on every merged contour.
      Point3D start = contours[0][0].GetFirst();
      z = PrintSettings.GetPointZ(ref start, 391, 436);
      MeshExtensions.ApplyScaleToAll(contours, 0);
      contours = BoundsMerger.MergeAll(contours);
      // If merging yields no contours, result stays empty, but the source surfaces are still
      // removed below.
      if (contours.Count > 0)
      {
        foreach (Contour contour in contours)
        {
          contour.OffsetAll(z);
          // Each merged contour becomes its own surface, tinted and layered by the active group.
          SurfaceModel surface = new SurfaceModel(StringDecoder.DecodeString4(1467998781), document,true);
          surface.Points.Add(contour);
          surface.Color = GetActiveGroup().GetTint();
          var width = surface.Width;
          surface.SetReady(true);
          surface.Layer = GetActiveGroup();
          result.Add((DrawingItem)surface);
        }
      }
      RefreshView();
      RemoveItems(consumed);
      EndUpdate();
      return result;
    }
    public override List<DrawingItem> BuildStackedLayout(List<DrawingItem> items)
    {
      BeginUpdate();
      List<DrawingItem> consumed = new List<DrawingItem>();
      List<DrawingItem> result = new List<DrawingItem>();
      List<Contour> contours = new List<Contour>();
      List<Contour> baseContours = new List<Contour>();
      Double z = 0;
      foreach (DrawingItem item in items)
      {
        if (item.Transform == ElementKind.Surface)
        {
          contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
          consumed.Add(item);
        }
      }
      if (contours.Count == 0)
      {
        EndUpdate();
        return result;
      }
      Point3D start = contours[0][0].GetFirst();
      z = PrintSettings.GetPointZ(ref start, 940, 927);
      MeshExtensions.ApplyScaleToAll(contours, 0);
      // The first gathered contour is split off as the base list, and the rest go as the second
      // argument to MergeGroups; with a single contour that second list is empty.
      baseContours.Add(contours[0]);
      contours.RemoveAt(0);
      contours = BoundsMerger.MergeGroups(baseContours, contours);

      if (contours.Count > 0)
      {

        foreach (Contour contour in contours)
        {
          contour.OffsetAll(z);
          SurfaceModel surface = new SurfaceModel(StringDecoder.DecryptString2(687115555), document,true);
          surface.Points.Add(contour);
          surface.Color = GetActiveGroup().GetTint();
          var width = surface.Width;
          surface.SetReady(true);
          surface.Layer = GetActiveGroup();
          result.Add((DrawingItem)surface);
        }
      }
      RefreshView();
      RemoveItems(consumed);
      EndUpdate();
      return result;
    }
    public override List<DrawingItem> BuildGroupedLayout(List<DrawingItem> items)
    {
      BeginUpdate();
      List<DrawingItem> consumed = new List<DrawingItem>();
      List<DrawingItem> result = new List<DrawingItem>();
      List<Contour> contours = new List<Contour>();
      Double z = 0;
      foreach (DrawingItem item in items)
      {
        if (item.Transform == ElementKind.Surface)
        {
          contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));
          consumed.Add(item);
        }
      }
      if (contours.Count == 0)
      {
        EndUpdate();
        return result;
      }
      Point3D start = contours[0][0].GetFirst();
      z = PrintSettings.GetPointZ(ref start, 666, 681);
      MeshExtensions.ApplyScaleToAll(contours, 0);
      // Here the contours go through FlattenGroups instead of a merge; every other step matches
      // BuildLayout.
      contours = BoundsMerger.FlattenGroups(contours);
      if (contours.Count > 0)
      {

        foreach (Contour contour in contours)
        {
          contour.OffsetAll(z);
          SurfaceModel surface = new SurfaceModel(StringDecoder.ResolveString(1017064632), document,true);
          surface.Points.Add(contour);
          surface.Color = GetActiveGroup().GetTint();
          var width = surface.Width;
          surface.SetReady(true);
          surface.Layer = GetActiveGroup();
          result.Add((DrawingItem)surface);
        }
      }
      RefreshView();
      RemoveItems(consumed);
      EndUpdate();
      return result;
    }
  }
}
