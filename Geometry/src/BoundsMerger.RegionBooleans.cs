/*
 * Converts contour lists to outlines, combines overlapping outlines pairwise, and converts the
 * results back, dropping empty shapes along the way. MergeGroups pairs outlines from two lists
 * through CombinePair. FlattenGroups and CollapseGroups work within one list, through
 * IntersectPair and ExclusivePair respectively. Each combining routine first orders its outlines
 * by insertion using PolygonShape.RectValue of their bounds. It then replaces an outline with the
 * first piece returned for an overlapping partner, appends any further pieces and removes the
 * partner.
 */
using System.Collections.Generic;
using System.Windows;
namespace Geometry
{
public partial class BoundsMerger
{
/// <summary>
/// There is no single-item shortcut here, so every non-empty contour of both lists makes the
/// outline round trip.
/// </summary>
public static List<Contour> MergeGroups(List<Contour> first,List<Contour> second)
{
List<Outline> outlines = new List<Outline>();
List<Outline> others;
foreach (Contour contour in first)
{
if(contour.Count > 0) outlines.Add(contour.ToChain());
}
others = new List<Outline>();
foreach (Contour contour in second)
{
if(contour.Count > 0) others.Add(contour.ToChain());
}
outlines = MergeRegions(outlines,others);
List<Contour> result = new List<Contour>();
foreach (Outline outline in outlines)
{
if(outline.Count > 0) result.Add(outline.ToContour());
}
return result;
}
public static List<Outline> MergeRegions(List<Outline> first,List<Outline> second)
{
// The copies keep the caller's lists from being reordered, but the Outline objects inside are
// shared with the caller.
List<Outline> firstItems = new List<Outline>(first);
List<Outline> pending = new List<Outline>(second);
List<Outline> result = new List<Outline>();
List<Outline> sortedSecond = new List<Outline>();
// Either list may be empty; the first element of each is read only when there is one.
if(pending.Count > 0) sortedSecond.Add(pending[0]);
// Each item goes before the first entry whose RectValue, computed with a second argument pair,
// exceeds the item's own RectValue; if no entry qualifies, the item is appended.
for (int index = 1;index < pending.Count;index++)
{
bool append = true;
Outline item = pending[index];
for (int position = 0;position < sortedSecond.Count;position++)
{
Rect itemBounds = item.ReadBounds();
Rect otherBounds = sortedSecond[position].ReadBounds();
if (PolygonShape.RectValue(ref itemBounds,308,276) < PolygonShape.RectValue(ref otherBounds,522,554))
{
sortedSecond.Insert(position,item);
append = false;
break;
}
}
if(append) sortedSecond.Add(item);
}
List<Outline> combined;
pending = new List<Outline>();
if(firstItems.Count > 0) pending.Add(firstItems[0]);
for (int index = 1;index < firstItems.Count;index++)
{
bool append = true;
Outline item = firstItems[index];
for (int position = 0;position < pending.Count;position++)
{
Rect itemBounds = item.ReadBounds();
Rect otherBounds = pending[position].ReadBounds();
if (PolygonShape.RectValue(ref itemBounds,357,325) < PolygonShape.RectValue(ref otherBounds,327,359))
{
pending.Insert(position,item);
append = false;
break;
}
}
if(append) pending.Add(item);
}
// Pieces appended to pending are reached later by the outer loop. Because pending[outer] is
// replaced in place, later second outlines are tested against the merged result. A null or empty
// result leaves both outlines as they were.
for (int outer = 0;outer < pending.Count;outer++)
{
for (int inner = 0;inner < sortedSecond.Count;inner++)
{
if (pending[outer].OverlapsWith(sortedSecond[inner]))
{
combined = CombinePair(pending[outer],sortedSecond[inner]);
if(combined != null)
{
if (combined.Count > 0)
{
pending[outer] = combined[0];
for (int extra = 1;extra < combined.Count;extra++)
{
pending.Add(combined[extra]);
}
// Decrementing inner keeps the outline that shifts into this slot from being skipped.
sortedSecond.RemoveAt(inner--);
}
}
}
}
}
// Second outlines that never combined follow the processed first outlines.
result.AddRange(pending);
result.AddRange(sortedSecond);
return result;
}
public static List<Outline> CombinePair(Outline first,Outline second)
{
// These calls act on the same objects the caller's lists hold, so any change they make outlasts
// this method.
first.WriteClockwise(true);
second.WriteClockwise(false);
return Clip(first,second);
}

public static List<Contour> FlattenGroups(List<Contour> contours)
{
// A single contour comes back as the same list, without the empty-contour filtering applied
// otherwise.
if(contours.Count == 1) return contours;
List<Outline> outlines = new List<Outline>();
foreach (Contour contour in contours)
{
if(contour.Count > 0) outlines.Add(contour.ToChain());
}
outlines = SweepRegions(outlines);
List<Contour> result = new List<Contour>();
foreach (Outline outline in outlines)
{
if(outline.Count > 0) result.Add(outline.ToContour());
}
return result;
}

public static List<Outline> SweepRegions(List<Outline> outlines)
{
List<Outline> items = new List<Outline>(outlines);
List<Outline> result = new List<Outline>();
// An empty list gives an empty result, and a single outline comes back as it is.
if(items.Count > 0)
{
List<Outline> sorted = new List<Outline>();
sorted.Add(items[0]);
for (int index = 1;index < items.Count;index++)
{
Outline item = items[index];
bool append = true;
for (int position = 0;position < sorted.Count;position++)
{
Rect itemBounds = item.ReadBounds();
Rect otherBounds = sorted[position].ReadBounds();
if (PolygonShape.RectValue(ref itemBounds,120,88) < PolygonShape.RectValue(ref otherBounds,442,410))
{
sorted.Insert(position,item);
append = false;
break;
}
}
if(append) sorted.Add(item);
}

// Each pair is tested once, since inner starts after outer. Pieces appended at the end are also
// compared with later outlines.
for (int outer = 0;outer < sorted.Count;outer++)
{
for (int inner = outer + 1;inner < sorted.Count;inner++)
{
if (sorted[outer].OverlapsWith(sorted[inner]))
{
List<Outline> combined;
combined = IntersectPair(sorted[outer],sorted[inner]);
if(combined != null)
{
if (combined.Count > 0)
{
sorted[outer] = combined[0];
for (int extra = 1;extra < combined.Count;extra++)
{
sorted.Add(combined[extra]);
}
// The removed index is above outer, so sorted[outer] stays valid.
sorted.RemoveAt(inner--);
}
}
}
}
}
for (int index = 0;index < sorted.Count;index++)
{
result.Add(sorted[index]);
}
}
return result;
}
public static List<Contour> CollapseGroups(List<Contour> contours)
{
// As in FlattenGroups, one contour returns the same list unchanged.
if(contours.Count == 1) return contours;
List<Outline> outlines = new List<Outline>();
foreach (Contour contour in contours)
{
if(contour.Count > 0) outlines.Add(contour.ToChain());
}
outlines = ResolveRegions(outlines);
List<Contour> result = new List<Contour>();
foreach (Outline outline in outlines)
{
if(outline.Count > 0) result.Add(outline.ToContour());
}
return result;
}

public static List<Outline> ResolveRegions(List<Outline> outlines)
{
List<Outline> items = new List<Outline>(outlines);
List<Outline> result = new List<Outline>();
if(items.Count > 0)
{
List<Outline> sorted = new List<Outline>();
sorted.Add(items[0]);
for (int index = 1;index < items.Count;index++)
{
Outline item = items[index];
bool append = true;
for (int position = 0;position < sorted.Count;position++)
{
Rect itemBounds = item.ReadBounds();
Rect otherBounds = sorted[position].ReadBounds();
if (PolygonShape.RectValue(ref itemBounds,978,1010) < PolygonShape.RectValue(ref otherBounds,914,946))
{
sorted.Insert(position,item);
append = false;
break;
}
}
if(append) sorted.Add(item);
}
for (int outer = 0;outer < sorted.Count;outer++)
{
for (int inner = outer + 1;inner < sorted.Count;inner++)
{
if (sorted[outer].OverlapsWith(sorted[inner]))
{
List<Outline> combined;
// An empty list from ExclusivePair leaves the pair in place, because the Count check skips it.
combined = ExclusivePair(sorted[outer],sorted[inner]);
if(combined != null)
{
if (combined.Count > 0)
{
sorted[outer] = combined[0];
for (int extra = 1;extra < combined.Count;extra++)
{
sorted.Add(combined[extra]);
}
sorted.RemoveAt(inner--);
}
}
}
}
}
for (int index = 0;index < sorted.Count;index++)
{
result.Add(sorted[index]);
}
}
return result;
}
public static List<Outline> IntersectPair(Outline first,Outline second)
{
first.WriteClockwise(true);
second.WriteClockwise(true);
return CombineContours(first,second);
}

public static List<Outline> ExclusivePair(Outline first,Outline second)
{
first.WriteClockwise(true); second.WriteClockwise(false);
// The second CombineContours call swaps both the argument order and the WriteClockwise flags.
List<Outline> parts = CombineContours(first,second);
second.WriteClockwise(true);first.WriteClockwise(false);
// If either call returns null, every piece is discarded and an empty list is returned, even when
// the first call produced some.
if(parts == null)
{
return new List<Outline>();
}
List<Outline> rest = CombineContours(second,first);
if(rest == null) return new List<Outline>();
parts.AddRange(rest);
return parts;
}
}
}
