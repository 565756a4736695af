/*
 * Builds toolpaths over a set of source path nodes. It gathers their input layers, keeps a box
 * (origin, width, length, depth) around them, and samples concentric rings of points centred at
 * origin plus half the width and length. Each point is probed against the parts' facets with the
 * current tool, and touched points are chained into paths held by a SceneModel. Edits go through
 * numbered properties 0–16, which mark the box and isDirty so RenderSegments or RefreshView can
 * update the scenes, and persistence uses name-tagged records. Removal and change events from host
 * layers drop parts, rebuild inputs and call RebuildScenes. WriteDiagnostics drives a run, and
 * CollectResults then copies the first scene's paths for GenerateHatchLines.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ShapeBody : ShapeElement
	{
		/// <summary>
		/// Maps each record name to its case number in ReadState. It is shared by all instances and
		/// built once, on the first ReadState call that has a non-null name.
		/// </summary>
		private static Dictionary<string, int> stateKeys;
		
		/// <summary>
		/// Source path nodes. AddPart skips a node that is already present, so the list holds no
		/// duplicates.
		/// </summary>
		private List<PathNode> parts;
		
		/// <summary>
		/// Distinct host canvases whose Removed, Replaced and Changed events this instance is
		/// subscribed to. DetachLayers unsubscribes from all of them and empties the list.
		/// </summary>
		private List<Layer3> hostLayers;
		
		/// <summary>
		/// Union of the parts' input layers, without duplicates. It stays null until the first
		/// AddFaces call, and UpdateScenes and RebuildScenes return early while it is null.
		/// </summary>
		private List<Layer2> inputs;
		
		/// <summary>
		/// Scenes that hold the generated geometry. RebuildScenes creates one only when the list is
		/// empty and otherwise reuses the first. ReadState can add several.
		/// </summary>
		private List<SceneModel> scenes;
		
		/// <summary>
		/// Points at the PathGroups of the last scene processed. GenerateToolpath removes empty
		/// paths from it after each scene.
		/// </summary>
		private List<List<List<Polygon2>>> pathGroups;
		
		/// <summary>
		/// Flattened copies of the first scene's paths. CollectResults fills it and
		/// GenerateHatchLines reads it, so it is null until CollectResults has run.
		/// </summary>
		private List<Polygon2> results;
		
		/// <summary>
		/// Box corner. Ring points are offset by origin X plus half the width and origin Y plus
		/// half the length, and origin Z is the floor that generated segments are clamped to.
		/// </summary>
		private Point3D origin;
		
		private Rect3D inputBounds;
		
		private Color color;
		
		/// <summary>
		/// Radial distance between successive rings. UpdateState sets it to a quarter of the tool's
		/// safe height, and SetProperty only accepts positive values.
		/// </summary>
		private double stepOver;
		
		private double width;
		
		private double length;
		
		private double depth;
		
		/// <summary>
		/// Fallback used when property 2 cannot be converted to a number.
		/// </summary>
		private double defaultZOffset;
		
		/// <summary>
		/// Applied to every cloned result in GenerateHatchLines. UpdateState clears it for certain
		/// tool states.
		/// </summary>
		private bool closeContours;
		
		private MillTool tool;
		
		/// <summary>
		/// When set, a ring point that touches no facet still yields a path point at origin Z
		/// instead of ending the current path.
		/// </summary>
		private bool fillGaps;
		
		private bool boundsChanged;
		
		/// <summary>
		/// Set while GenerateToolpath runs so that RenderSegments returns without taking the lock
		/// or rebuilding.
		/// </summary>
		private bool isGenerating;
		
		/// <summary>
		/// Non-null after ReadState. The next WriteDiagnostics call then clears it and only renders
		/// the loaded scenes instead of regenerating them.
		/// </summary>
		private List<long> loadedIds;
		
		private BufferManager owner;
		
		/// <summary>
		/// True while RenderSegments holds the lock. WriteDiagnostics pumps dispatcher events until
		/// it is false.
		/// </summary>
		private bool isBusy;
		
		private bool needsRegeneration;
		
		private Rect3D sceneBounds;
		
		private double elapsedTime;
		
		private int pointIndex;
		
		private int pointCount;
		
		/// <summary>
		/// Depth copied from depth in UpdateScenes and persisted. RebuildScenes uses it as its
		/// first choice for scene depth.
		/// </summary>
		private double sliceHeight;
		
		/// <summary>
		/// Marks that the scenes no longer match the inputs or the box. RenderSegments calls
		/// RebuildScenes while it is set, and RebuildScenes and GenerateToolpath clear it.
		/// </summary>
		private bool isDirty;
		
		/// <summary>
		/// Amount added to the Z of every segment endpoint after generation. Only values of zero or
		/// more are accepted.
		/// </summary>
		private double zOffset;
		
		/// <summary>
		/// Lowest Z over all generated segment endpoints, returned by GetExtent. It is reset to
		/// double.MaxValue when generation starts, so it stays there if no scene produces segments.
		/// </summary>
		private double minZ;
		
		/// <summary>
		/// For Center, Inside and Outside, UpdateScenes derives anchorOffset from the tool. For
		/// Custom, the value the user entered is kept.
		/// </summary>
		private AnchorMode anchorMode;
		
		private double anchorOffset;
		
		private double baseLevel;
		
		private double margin;
		
		private double halfMinSize;
		
		/// <summary>
		/// Spacing of sampled points along each ring. ApplyDefaults sets it from a setting, falling
		/// back to 0.1 for millimetre units and 0.004 otherwise.
		/// </summary>
		private double resolution;
		
		/// <summary>
		/// Chooses which facet sets of each part GenerateToolpath probes: outputs, anchors, or
		/// both.
		/// </summary>
		private Mode mode;
		
		/// <summary>
		/// When set, GenerateHatchLines passes every path through an extra Ⴐ step with start and
		/// stepOver-based arguments; otherwise paths are returned as they are.
		/// </summary>
		private bool applyOffset;
		
		public void SetSolid(MillTool solid)
		{
			this.tool = solid;
		}
		
		public override bool IsClosed()
		{
			return true;
		}
		
		/// <summary>
		/// Returns minZ, so the value is only meaningful after GenerateToolpath or ReadState has
		/// set it.
		/// </summary>
		public override double GetExtent()
		{
			return this.minZ;
		}
		
		public override double GetSpacing()
		{
			return this.stepOver;
		}
		
		[System.Security.SecuritySafeCritical]
		static ShapeBody()
		{
			StringDecoder.ႣႷ();
		}
		
		/// <summary>
		/// Starts with contour closing and gap filling on, a 0.5 fallback Z offset, empty parts,
		/// scenes and host lists, and isDirty set so the first render rebuilds. The inputs list
		/// stays null until parts add faces.
		/// </summary>
		public ShapeBody(BufferManager owner) : base(owner)
		{
			this.abq = ChartState.Relief;
			this.closeContours = true;
			this.defaultZOffset = 0.5;
			this.fillGaps = true;
			this.boundsChanged = true;
			this.loadedIds = null;
			this.ace = true;
			this.owner = owner;
			this.abr = JoinThree(DocumentManager.Catalog.Ⴄ((object)StringDecoder.ResolveCachedString(1265196822)), StringDecoder.ResolveCachedString(1265196950), Workbook.NextId().ToString(), 369, 265);
			this.needsRegeneration = true;
			this.elapsedTime = 0.0;
			this.pointIndex = 0;
			this.pointCount = 0;
			this.sliceHeight = 0.0;
			this.scenes = new List<SceneModel>();
			this.isDirty = true;
			this.zOffset = 0.0;
			this.parts = new List<PathNode>();
			this.hostLayers = new List<Layer3>();
			this.applyOffset = true;
		}
		
		/// <summary>
		/// Unsubscribes every part and host layer before the scenes are flushed, so no event can
		/// call RebuildScenes on a disposed instance.
		/// </summary>
		public override void Dispose()
		{
			foreach (PathNode part in this.parts)
			{
				part.UnsubscribeChanged(new EventHandler(this.OnPartChanged));
			}
			this.DetachLayers();
			this.ResetSegments();
			base.Dispose();
		}
		
		/// <summary>
		/// Each scene's pending shapes are flushed before the list is cleared and the base reset
		/// runs.
		/// </summary>
		public override void ResetSegments()
		{
			foreach (SceneModel scene in this.scenes)
			{
				scene.FlushPendingShapes();
			}
			this.scenes.Clear();
			base.ResetSegments();
		}
		
		public override BufferManager GetOwner()
		{
			return base.GetOwner();
		}
		
		/// <summary>
		/// Pushes the new owner into every existing scene's Renderer. Scenes created later get abw
		/// in RebuildScenes or ReadState.
		/// </summary>
		public override void AttachOwner(BufferManager newOwner)
		{
			base.AttachOwner(newOwner);
			foreach (SceneModel scene in this.scenes)
			{
				scene.Renderer = newOwner;
			}
		}
		
		/// <summary>
		/// The copy is built only from abw; parts, box and settings are not carried over here.
		/// </summary>
		protected override ShapeElement CreateCopy()
		{
			return new ShapeBody(this.abw);
		}
		
		/// <summary>
		/// Label for the current anchor mode. A value outside the four known modes falls back to a
		/// separate fixed string.
		/// </summary>
		private string GetAnchorText()
		{
			if (this.anchorMode == AnchorMode.Center)
			{
				return StringDecoder.DecodeString3(1596659301);
			}
			if (this.anchorMode == AnchorMode.Inside)
			{
				return StringDecoder.DecodeString(1390533159);
			}
			if (this.anchorMode == AnchorMode.Outside)
			{
				return StringDecoder.DecodeString3(1596659302);
			}
			if (this.anchorMode == AnchorMode.Custom)
			{
				return StringDecoder.DecodeString(1390533158);
			}
			return StringDecoder.DecryptString(428062858);
		}
		
		/// <summary>
		/// Inverse of the anchor labels. Inside and Outside are matched through StringEquals and
		/// Custom through ==, and any other text yields Center.
		/// </summary>
		private AnchorMode ParseAnchorMode(string text)
		{
			if (PolylineVisual3D.StringEquals(text, DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString3(871140340)), 397, 487))
			{
				return AnchorMode.Inside;
			}
			if (PolylineVisual3D.StringEquals(text, DocumentManager.Catalog.Ⴄ((object)StringDecoder.ResolveCachedString(1265197033)), 55, 93))
			{
				return AnchorMode.Outside;
			}
			if (text == DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString3(871140107)))
			{
				return AnchorMode.Custom;
			}
			return AnchorMode.Center;
		}
		
		/// <summary>
		/// Index 13 (baseLevel) is always listed. Index 11 (anchorOffset) is added only when the
		/// anchor mode is not Custom; in Custom mode it moves to GetExtendedOrder.
		/// </summary>
		public override int[] GetDisplayOrder()
		{
			List<int> list = new List<int>();
			list.Add(13);
			if (this.anchorMode != AnchorMode.Custom)
			{
				list.Add(11);
			}
			return list.ToArray();
		}
		
		/// <summary>
		/// Custom mode puts index 11 ahead of the base class's extended entries, so anchorOffset
		/// appears in exactly one of the two lists.
		/// </summary>
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (this.anchorMode == AnchorMode.Custom)
			{
				list.Add(11);
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}
		
		/// <summary>
		/// Index mapping shared with GetPropertyName and SetProperty. Indices 0–16 are handled here
		/// and any other index goes to the base class.
		/// </summary>
		public override object GetPropertyValue(int index)
		{
			switch (index)
			{
				case 0:
				return this.closeContours;
				case 1:
				return this.fillGaps;
				case 2:
				return this.zOffset;
				case 3:
				return this.stepOver;
				case 4:
				return this.width;
				case 5:
				return this.length;
				case 6:
				return this.depth;
				case 7:
				return ScriptPanel2.ReadPointX(ref this.origin, 867, 838);
				case 8:
				return PropertyEditorWindow.ReadPointY(ref this.origin, 997, 981);
				case 9:
				return PageSummaryComparer.GetZ(ref this.origin, 841, 804);
				// Choice-list form: the current anchor label first, followed by the four
				// selectable labels.
				case 10:
				return new string[]
				{
					DocumentManager.Catalog.Ⴄ((object)this.GetAnchorText()),
					DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecodeString(1390533153)),
					DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecodeText(1401822744)),
					DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString(428062750)),
					DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString3(871140107))
				};
				case 11:
				return this.anchorOffset;
				case 12:
				return this.margin;
				case 13:
				return this.baseLevel;
				case 14:
				return this.resolution;
				case 15:
				{
					// The first slot holds the label for the current mode. It stays null when mode
					// is none of the three listed values, and the other three slots are the
					// choices.
					string[] result = new string[4];
					switch (this.mode)
					{
						case Mode.Anchors:
						result[0] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString(428062751));
						break;
						case Mode.Outputs:
						result[0] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString(428062956));
						break;
						case Mode.Both:
						result[0] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString(428062748));
						break;
					}
					result[1] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString3(871140110));
					result[2] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString2(920046936));
					result[3] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecodeString(1390533152));
					return result;
				}
				case 16:
				return this.applyOffset;
			}
			return base.GetPropertyValue(index);
		}
		
		public override string GetPropertyName(int index)
		{
			switch (index)
			{
				case 0:
				return StringDecoder.DecodeString(1390533155);
				case 1:
				return StringDecoder.DecryptString(428062749);
				case 2:
				return StringDecoder.DecryptString2(920046939);
				case 3:
				return StringDecoder.DecodeText(1401822954);
				case 4:
				return StringDecoder.DecryptString3(871140120);
				case 5:
				return StringDecoder.DecodeString(1390533154);
				case 6:
				return StringDecoder.DecryptString(428062946);
				case 7:
				return StringDecoder.DecryptString2(920046938);
				case 8:
				return StringDecoder.DecodeText(1401822955);
				case 9:
				return StringDecoder.DecryptString3(871140127);
				case 10:
				return StringDecoder.DecodeString(1390533341);
				case 11:
				return StringDecoder.DecryptString(428062738);
				case 12:
				return StringDecoder.DecryptString2(920047013);
				case 13:
				return StringDecoder.DecodeText(1401822956);
				case 14:
				return StringDecoder.DecryptString3(871140126);
				case 15:
				return StringDecoder.DecodeString(1390533340);
				case 16:
				return StringDecoder.DecryptString(428062739);
			}
			return base.GetPropertyName(index);
		}
		
		/// <summary>
		/// Covers indices 0 through 16, matching the switch cases in the three property methods.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 17;
		}
		
		/// <summary>
		/// Returns true only for the boolean indices 0, 1 and 16. Numeric and choice edits return
		/// false even when they change a value, and size, origin, anchor, margin and base-level
		/// changes call RefreshView themselves.
		/// </summary>
		public override bool SetProperty(int index, object value)
		{
			switch (index)
			{
				case 0:
				this.closeContours = (bool)value;
				return true;
				case 1:
				this.fillGaps = (bool)value;
				this.isDirty = true;
				return true;
				case 2:
				{
					// Only a non-negative value that differs from the current one is stored; for
					// example, -1 leaves zOffset unchanged.
					double offset = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.defaultZOffset), 407, 451);
					if (offset >= 0.0 && offset != this.zOffset)
					{
						this.zOffset = offset;
					}
					return false;
				}
				case 3:
				{
					double step = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.stepOver), 811, 895);
					if (step > 0.0 && step != this.stepOver)
					{
						this.stepOver = step;
					}
					return false;
				}
				case 4:
				{
					// Width, length and depth accept only positive values that differ from the
					// current one. A change marks the box and isDirty and refreshes the scenes.
					double size = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, this.width), 125, 41);
					if (size > 0.0 && size != this.width)
					{
						this.width = size;
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 5:
				{
					double size = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, this.length), 975, 923);
					if (size > 0.0 && size != this.length)
					{
						this.length = size;
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 6:
				{
					double size = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, this.depth), 700, 744);
					if (size > 0.0 && size != this.depth)
					{
						this.depth = size;
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 7:
				{
					// The current X is passed as the fallback, so input that cannot be evaluated
					// keeps the current value and causes no refresh.
					double x = CadObject.EvaluateOrDefault(value, ScriptPanel2.ReadPointX(ref this.origin, 598, 627));
					if (x != ScriptPanel2.ReadPointX(ref this.origin, 14, 43))
					{
						SpinningShape.SetX(ref this.origin, x, 847, 846);
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 8:
				{
					double y = CadObject.EvaluateOrDefault(value, PropertyEditorWindow.ReadPointY(ref this.origin, 78, 126));
					if (y != PropertyEditorWindow.ReadPointY(ref this.origin, 347, 363))
					{
						PririTra.Script.Layer.SetPointY(ref this.origin, y, 292, 310);
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 9:
				{
					double z = CadObject.EvaluateOrDefault(value, PageSummaryComparer.GetZ(ref this.origin, 69, 40));
					if (z != PageSummaryComparer.GetZ(ref this.origin, 827, 854))
					{
						PendingSplit.SetZ(ref this.origin, z, 637, 534);
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 10:
				{
					// Reads the first array element. Null, or text matching the fixed string
					// checked by IsDifferent, leaves the mode alone, and a parse that yields the
					// current mode does nothing.
					string text = (string)ApplicationHelpers.GetArrayValue((Array)value, 0, 301, 291);
					if (text != null && CrossShape.IsDifferent(text, StringDecoder.DecodeText(1401822842), 408, 510))
					{
						AnchorMode anchor = this.ParseAnchorMode(text);
						if (anchor != this.anchorMode)
						{
							this.anchorMode = anchor;
							this.boundsChanged = true;
							this.RefreshView();
						}
					}
					return false;
				}
				case 11:
				{
					double offset = CadObject.EvaluateOrDefault(value, this.anchorOffset);
					if (offset != this.anchorOffset)
					{
						this.anchorOffset = offset;
						this.boundsChanged = true;
						this.isDirty = true;
						this.RefreshView();
					}
					return false;
				}
				case 12:
				{
					double newMargin = CadObject.EvaluateOrDefault(value, this.margin);
					if (newMargin != this.margin)
					{
						this.margin = newMargin;
						this.boundsChanged = true;
						this.isDirty = true;
						this.needsRegeneration = true;
						this.RefreshView();
					}
					return false;
				}
				case 13:
				{
					double level = CadObject.EvaluateOrDefault(value, this.baseLevel);
					if (level != this.baseLevel)
					{
						this.baseLevel = level;
						this.boundsChanged = true;
						this.isDirty = true;
						this.needsRegeneration = true;
						this.RefreshView();
					}
					return false;
				}
				case 14:
				{
					// Any positive value is stored even when unchanged; zero or a negative value
					// is ignored.
					double newResolution = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.resolution), 696, 748);
					if (newResolution > 0.0)
					{
						this.resolution = newResolution;
					}
					return false;
				}
				case 15:
				{
					// Text matching neither fixed label selects Both, so any unrecognised entry
					// enables both facet sets.
					string selected = ((Array)value).GetValue(0).ToString();
					if (selected == DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString4(1188681518)))
					{
						this.mode = Mode.Outputs;
					}
					else if (selected == DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecodeString(1390533343)))
					{
						this.mode = Mode.Anchors;
					}
					else
					{
						this.mode = Mode.Both;
					}
					return false;
				}
				case 16:
				this.applyOffset = (bool)value;
				return true;
			}
			return base.SetProperty(index, value);
		}
		
		/// <summary>
		/// Host-layer subscriptions are dropped first. Every held part, old or new, is then
		/// attached again, which re-registers each distinct host canvas.
		/// </summary>
		public override void LoadSources(List<PathNode> sources)
		{
			this.DetachLayers();
			foreach (PathNode current in sources)
			{
				this.AddPart(current);
			}
			this.AttachPartHandlers();
			this.abx = true;
		}
		
		/// <summary>
		/// A part already present is ignored. Otherwise its input layers are merged into inputs,
		/// which also recomputes bounds and marks isDirty.
		/// </summary>
		public void AddPart(PathNode part)
		{
			if (!this.parts.Contains(part))
			{
				this.parts.Add(part);
				this.AddFaces(part.GetInputs());
			}
		}
		
		private void AttachPartHandlers()
		{
			foreach (PathNode current in this.parts)
			{
				this.AttachPart(current);
			}
		}
		
		/// <summary>
		/// Unsubscribes the three handlers from each host layer and forgets them, so AttachPart can
		/// subscribe to them afresh.
		/// </summary>
		private void DetachLayers()
		{
			foreach (Layer3 layer in this.hostLayers)
			{
				layer.Removed -= new ChangeHandler2(this.OnShapeRemoved);
				layer.Replaced -= new ChangeHandler2(this.OnShapeReplaced);
				layer.Changed -= new ChangeHandler2(this.OnShapesChanged);
			}
			this.hostLayers.Clear();
		}
		
		/// <summary>
		/// Subscribes to the part's own change event, then to its host canvas's events. A canvas
		/// already in hostLayers is skipped so its handlers are not added twice.
		/// </summary>
		private void AttachPart(PathNode part)
		{
			part.SubscribeChanged(new EventHandler(this.OnPartChanged));
			if (part == null || part.GetHostCanvas() == null)
			{
				return;
			}
			if (this.hostLayers.Contains(part.GetHostCanvas()))
			{
				return;
			}
			Layer3 layer = part.GetHostCanvas();
			this.hostLayers.Add(layer);
			layer.Removed += new ChangeHandler2(this.OnShapeRemoved);
			layer.Replaced += new ChangeHandler2(this.OnShapeReplaced);
			layer.Changed += new ChangeHandler2(this.OnShapesChanged);
		}
		
		/// <summary>
		/// Ignores shapes that are not parts. Otherwise the part is unsubscribed and removed,
		/// inputs are rebuilt from the remaining parts, and the scenes are rebuilt.
		/// </summary>
		private void OnShapeRemoved(object sender, ShapeEventArgs e)
		{
			if (!this.parts.Contains(e.GetShape()))
			{
				return;
			}
			e.GetShape().UnsubscribeChanged(new EventHandler(this.OnPartChanged));
			this.parts.Remove(e.GetShape());
			// Inputs are rebuilt from scratch because a layer may belong to several parts, and
			// removing only the departed part's layers could drop one that is still in use.
			this.inputs.Clear();
			foreach (PathNode current in this.parts)
			{
				this.AddFaces(current.GetInputs());
			}
			if (this.parts.Count == 0)
			{
				base.ႼႼ().ႭႼ(this);
			}
			this.RebuildScenes();
		}
		
		/// <summary>
		/// Only records, through acm, that one of this instance's parts was replaced; no rebuild
		/// happens here.
		/// </summary>
		private void OnShapeReplaced(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() == null)
			{
				return;
			}
			if (this.parts.Contains(e.GetShape()))
			{
				this.acm = true;
			}
		}
		
		/// <summary>
		/// Removes every listed shape that is a part. Only if at least one was removed are inputs
		/// rebuilt and the scenes regenerated, so unrelated changes cost nothing.
		/// </summary>
		private void OnShapesChanged(object sender, ShapeEventArgs e)
		{
			if (e.GetShapes() == null)
			{
				return;
			}
			bool changed = false;
			foreach (PathNode shape in e.GetShapes())
			{
				if (this.parts.Contains(shape))
				{
					this.parts.Remove(shape);
					changed = true;
				}
			}
			if (!changed)
			{
				return;
			}
			this.inputs.Clear();
			foreach (PathNode current in this.parts)
			{
				this.AddFaces(current.GetInputs());
			}
			if (this.parts.Count == 0)
			{
				base.ႼႼ().ႭႼ(this);
			}
			this.RebuildScenes();
		}
		
		private void OnPartChanged(object sender, EventArgs e)
		{
			this.RebuildScenes();
		}
		
		/// <summary>
		/// Requires abz, aby and a non-null abt. It then refreshes every scene once per cell of a
		/// grid, passing the cell's offsets (num, num2, 0) to the device before each refresh.
		/// </summary>
		public override void UpdateGeometry()
		{
			if (!this.abz)
			{
				return;
			}
			if (!this.aby)
			{
				return;
			}
			if (this.abt == null)
			{
				return;
			}
			// The device flag is saved, turned off for the grid pass, and restored afterwards.
			bool flag = this.abw.Device2().ႳႥႭ();
			this.abw.Device2().ႤႠႭ(false);
			double num = 0.0;
			double num2 = 0.0;
			for (int i = 0; i < this.abt.ႤႳႥ(); i++)
			{
				num2 = 0.0;
				for (int j = 0; j < this.abt.ႤႳႷ(); j++)
				{
					this.abw.Device2().ႳႭႰ();
					this.abw.Device2().ႤႳ(num, num2, 0.0);
					this.abw.Device2().ႳႳႳ();
					foreach (SceneModel current in this.scenes)
					{
						current.RefreshRenderState();
					}
					this.abw.Device2().ႳႰႠ();
					num2 += this.abt.ႤႳႭ();
					// If both offsets are still zero after a step, the step sizes are zero and
					// further cells would repeat the same position, so the loop ends after one
					// refresh.
					if (num == 0.0 && num2 == 0.0)
					{
						break;
					}
				}
				num += this.abt.ႤႳႣ();
				if (num == 0.0 && num2 == 0.0)
				{
					break;
				}
			}
			this.abw.Device2().ႤႠႭ(flag);
		}
		
		/// <summary>
		/// Creates inputs on first use and appends only layers not already present. It recomputes
		/// bounds with origin update and marks isDirty.
		/// </summary>
		public void AddFaces(List<Layer2> faces)
		{
			if (this.inputs == null)
			{
				this.inputs = new List<Layer2>();
			}
			foreach (Layer2 layer in faces)
			{
				if (!this.inputs.Contains(layer))
				{
					this.inputs.Add(layer);
				}
			}
			this.RecomputeBounds(true);
			this.isDirty = true;
		}
		
		/// <summary>
		/// Each axis of the origin and each size is taken from the given bounds only when that
		/// axis's size is positive. A zero-sized axis keeps its current values.
		/// </summary>
		public override void SetBounds(Rect3D bounds)
		{
			if (ValueConverter.GetSizeX(ref bounds, 441, 433) > 0.0)
			{
				SpinningShape.SetX(ref this.origin, ChartPanel.SelectAxis(ref bounds, 973, 1009), 488, 489);
			}
			if (ScriptWindow.GetSizeY(ref bounds, 540, 588) > 0.0)
			{
				PririTra.Script.Layer.SetPointY(ref this.origin, ChartPanel.SelectAxis(ref bounds, 491, 470), 64, 82);
			}
			if (PririTra.Script.Shape.GetSizeZ(ref bounds, 721, 728) > 0.0)
			{
				PendingSplit.SetZ(ref this.origin, ChartPanel.SelectAxis(ref bounds, 601, 615), 275, 376);
			}
			if (ValueConverter.GetSizeX(ref bounds, 649, 641) > 0.0)
			{
				this.width = bounds.SizeX;
			}
			if (bounds.SizeY > 0.0)
			{
				this.length = bounds.SizeY;
			}
			if (bounds.SizeZ > 0.0)
			{
				this.depth = bounds.SizeZ;
			}
			this.boundsChanged = true;
			this.isDirty = true;
			this.RefreshView();
		}
		
		/// <summary>
		/// UpdateState runs first so the tool is current. Resolution and mode are reset to defaults
		/// when ach is false or resolution is still zero.
		/// </summary>
		protected override void ApplyDefaults()
		{
			this.UpdateState();
			if (!this.ach || this.resolution == 0.0)
			{
				if (this.abt.ႼႣ().ႳႰႨ() == TORVITRO.GraphicsUnit.Millimeter)
				{
					this.resolution = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595606), 0.1);
				}
				else
				{
					this.resolution = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659303), 0.004);
				}
				this.mode = Mode.Outputs;
			}
			base.ApplyDefaults();
		}
		
		/// <summary>
		/// WriteDiagnostics performs the work for the whole refresh, and RenderSegments then
		/// updates the visuals.
		/// </summary>
		protected override void RefreshAll()
		{
			this.WriteDiagnostics();
			this.RenderSegments();
		}
		
		/// <summary>
		/// Runs one generation pass, logs its elapsed time, and wraps it in progress notices.
		/// </summary>
		protected override void WriteDiagnostics()
		{
			// After ReadState, the loaded scenes are shown as they are. The flag is cleared so
			// only this one call skips regeneration.
			if (this.loadedIds != null)
			{
				this.loadedIds = null;
				this.boundsChanged = false;
				this.RenderSegments();
				return;
			}
			object[] startMessage = new object[1];
			startMessage[0] = JoinThree(StringDecoder.DecryptString4(1188681526), this.abr, StringDecoder.DecodeText(1401822843), 390, 510);
			FileLogger.Write(startMessage);
			DateTime start = LabeledItem.GetNow(501, 460);
			this.abt.ႼႭ().Notify(this.abr);
			// Waits for a RenderSegments call to leave the lock while still pumping events, so the
			// UI stays responsive.
			while (this.isBusy)
			{
				DispatcherPump.DoEvents();
			}
			if (this.abt != null)
			{
				this.abt.ႼႭ().ShowAll();
				this.tool = (MillTool)this.abt.ႤႳႰ();
			}
			// Scene updates and generation run under the same lock as RenderSegments. Without
			// existing scenes only RebuildScenes runs, so toolpaths come on a later pass.
			lock (this)
			{
				this.UpdateScenes();
				if (this.aby)
				{
					if (this.scenes.Count == 0)
					{
						this.RebuildScenes();
					}
					else if (this.inputs.Count > 0 && this.tool != null)
					{
						this.GenerateToolpath();
					}
				}
			}
			// Logged as hours, minutes, seconds and milliseconds of the pass; for example, 1.25 s
			// logs 0, 0, 1 and 250.
			TimeSpan elapsed = PaperFrame.Subtract(LabeledItem.GetNow(232, 209), start, 860, 884);
			object[] message = new object[1];
			object[] parts = new object[8];
			parts[0] = StringDecoder.DecryptString4(1188681505);
			parts[1] = ClearableTextBox.GetHours(ref elapsed, 989, 953);
			parts[2] = StringDecoder.DecryptString2(920046913);
			parts[3] = ExportOptions.GetMinutes(ref elapsed, 975, 989);
			parts[4] = StringDecoder.DecryptString4(1188681514);
			parts[5] = elapsed.Seconds;
			parts[6] = StringDecoder.DecryptString2(920046913);
			parts[7] = elapsed.Milliseconds;
			message[0] = string.Concat(parts);
			FileLogger.Write(message);
			this.abt.ႼႭ().HideAll();
		}
		
		/// <summary>
		/// Unions the bounds of all inputs into inputBounds and does nothing while inputs is empty.
		/// </summary>
		private void RecomputeBounds(bool updateOrigin)
		{
			if (this.inputs == null || this.inputs.Count <= 0)
			{
				return;
			}
			this.inputBounds = this.inputs[0].GetBounds();
			for (int i = 1; i < this.inputs.Count; i++)
			{
				ScriptPanel.UnionBounds(ref this.inputBounds, this.inputs[i].GetBounds(), 365, 364);
			}
			// The box is only reset from the inputs when asked and ach is false, so a box set
			// through SetBounds or SetProperty is otherwise kept.
			if (updateOrigin && !this.ach)
			{
				this.origin = new Point3D(ChartPanel.SelectAxis(ref this.inputBounds, 319, 259), ChartPanel.SelectAxis(ref this.inputBounds, 834, 895), ChartPanel.SelectAxis(ref this.inputBounds, 302, 272));
				this.width = ValueConverter.GetSizeX(ref this.inputBounds, 713, 705);
				this.length = ScriptWindow.GetSizeY(ref this.inputBounds, 291, 371);
				this.depth = PririTra.Script.Shape.GetSizeZ(ref this.inputBounds, 960, 969);
				// For example, width 40 and length 30 give 15.
				this.halfMinSize = Math.Min(this.width, this.length) / 2.0;
				this.baseLevel = this.inputBounds.Z;
			}
			this.RefreshView();
		}
		
		/// <summary>
		/// Copies the box into every scene and sets aby, so it does nothing until inputs exists.
		/// </summary>
		private void UpdateScenes()
		{
			if (this.inputs == null)
			{
				return;
			}
			this.aby = true;
			foreach (SceneModel current in this.scenes)
			{
				current.OriginX = ScriptPanel2.ReadPointX(ref this.origin, 546, 519);
				current.OriginY = PropertyEditorWindow.ReadPointY(ref this.origin, 776, 824);
				current.OriginZ = PageSummaryComparer.GetZ(ref this.origin, 670, 755);
				current.Width = this.width;
				current.Height = this.length;
				current.Depth = this.depth;
				this.sliceHeight = this.depth;
				if (this.tool != null)
				{
					// Example: a tool safe height of 6 gives Inside -3, Outside +3 and Center 0.
					// Custom keeps the user's value, and without a tool the offset is left
					// unchanged.
					switch (this.anchorMode)
					{
						case AnchorMode.Center:
						this.anchorOffset = 0.0;
						break;
						case AnchorMode.Inside:
						this.anchorOffset = -this.tool.GetSafeHeight() / 2.0;
						break;
						case AnchorMode.Outside:
						this.anchorOffset = this.tool.GetSafeHeight() / 2.0;
						break;
					}
				}
				current.Visible = true;
			}
		}
		
		/// <summary>
		/// Nothing changes while abt is null or the tool object is the same reference as before.
		/// </summary>
		public override void UpdateState()
		{
			if (this.abt == null)
			{
				return;
			}
			ToolOperation current = this.abt.ႤႳႰ();
			if ((object)this.tool == (object)current)
			{
				return;
			}
			this.tool = (MillTool)current;
			if (this.tool == null)
			{
				return;
			}
			// Example: a safe height of 4 gives a stepOver of 1. boundsChanged records whether
			// that differs from the previous step.
			double step = this.tool.GetSafeHeight() * 0.25;
			this.boundsChanged = !(step == this.stepOver);
			this.stepOver = step;
			// Contours are opened for an active Forward tool or an inactive Reverse tool; any
			// other combination leaves closeContours as it was.
			if (this.tool.GetIsActive() == LayoutKind.Forward && ((ToolOperation)this.tool).GetEnabled())
			{
				this.closeContours = false;
				return;
			}
			if (this.tool.GetIsActive() == LayoutKind.Reverse && !((ToolOperation)this.tool).GetEnabled())
			{
				this.closeContours = false;
			}
		}
		
		/// <summary>
		/// Skipped during generation. Under the lock it syncs scene fill colours to abv, rebuilds
		/// when isDirty, and always asks the device to redraw afterwards.
		/// </summary>
		protected override void RenderSegments()
		{
			if (this.isGenerating)
			{
				return;
			}
			lock (this)
			{
				this.isBusy = true;
				this.UpdateScenes();
				if (this.inputs != null && this.inputs.Count > 0)
				{
					this.color = this.inputs[0].ႭႥ();
				}
				foreach (SceneModel current in this.scenes)
				{
					if (ChartModel.ColorsDiffer(current.FillColor, this.abv, 405, 509))
					{
						current.FillColor = this.abv;
					}
				}
				if (this.isDirty)
				{
					this.RebuildScenes();
				}
				this.isBusy = false;
			}
			this.abw.Device2().ႳႭႣ();
		}
		
		protected override void UpdateColors()
		{
			if (this.inputs != null && this.inputs.Count > 0)
			{
				this.color = this.inputs[0].ႭႥ();
			}
			foreach (SceneModel current in this.scenes)
			{
				if (ChartModel.ColorsDiffer(current.FillColor, this.abv, 761, 657))
				{
					current.FillColor = this.abv;
				}
			}
			base.UpdateColors();
		}
		
		/// <summary>
		/// Pushes the current box into the scenes and redraws without rebuilding geometry.
		/// </summary>
		private void RefreshView()
		{
			this.UpdateScenes();
			this.abw.Device2().ႳႭႣ();
		}
		
		/// <summary>
		/// For each scene it collects facets, indexes those that reach origin Z, walks rings of
		/// points, and probes each point with the tool geometry. Touched points are chained into
		/// paths, which are then offset, clamped and measured.
		/// </summary>
		private void GenerateToolpath()
		{
			// Progress notices go out when the value from GetRandomSeed has moved more than
			// progressInterval (100) past the value saved at the last notice.
			int lastProgressTick = PathShape.GetRandomSeed(984, 975);
			int progressInterval = 100;
			this.isGenerating = true;
			this.tool.ApplyOffset(this.tool.GetSafeHeight(), 1.0);
			// With a zero safe height no ring or probe can be sized, so generation stops after a
			// message.
			if (this.tool.GetSafeHeight() == 0.0)
			{
				MultiSelectTreeView.ShowMessage(StringDecoder.DecodeString3(1596659305), 725, 721);
				return;
			}
			this.minZ = double.MaxValue;
			foreach (SceneModel scene in this.scenes)
			{
				this.abt.ႼႭ().Notify(SlideGroup.Concatenate(StringDecoder.DecodeString2(417595433), this.abr, StringDecoder.DecryptString3(871140125), DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString3(871140124)), 638, 625));
				TimerHelper.Delay(250);
				scene.ClearPending();
				double pointSpacing = this.resolution;
				scene.Thickness = PageSummaryComparer.GetZ(ref this.origin, 918, 1019);
				scene.Shapes.Clear();
				scene.Annotations.Clear();
				scene.Annotations.AddRange(this.parts);
				List<Facet> facets = new List<Facet>();
				// Outputs, Anchors and Both decide which layer sets from each part feed the facet
				// list.
				foreach (PathNode part in this.parts)
				{
					if (this.mode == Mode.Outputs || this.mode == Mode.Both)
					{
						foreach (Layer2 layer in part.GetOutputs())
						{
							facets.AddRange(layer);
						}
					}
					if (this.mode == Mode.Anchors || this.mode == Mode.Both)
					{
						foreach (Layer2 layer in part.GetAnchors())
						{
							facets.AddRange(layer);
						}
					}
				}
				// A scene with no facets from the parts is skipped.
				if (facets.Count == 0)
				{
					continue;
				}
				Rect facetBounds = facets[0].GetBounds2D();
				foreach (Facet facet in facets)
				{
					VectorExtensions.ExpandToInclude(ref facetBounds, facet.GetBounds2D(), 508, 446);
				}
				QuadRectNode<Facet> index = new QuadRectNode<Facet>(facetBounds, 0);
				foreach (Facet facet in facets)
				{
					Point3D reference = facet.GetReference();
					// A facet is indexed only if its reference Z is positive and at least one
					// vertex is at or above origin Z. A NaN reference Z also fails the test.
					if (!(PageSummaryComparer.GetZ(ref reference, 300, 321) > 0.0))
					{
						continue;
					}
					Point3D vertexA = facet.GetVertexA();
					if (PageSummaryComparer.GetZ(ref vertexA, 940, 961) >= PageSummaryComparer.GetZ(ref this.origin, 746, 647))
					{
						index.Insert(facet, facet.GetBounds2D());
						continue;
					}
					Point3D vertexB = facet.GetVertexB();
					if (PageSummaryComparer.GetZ(ref vertexB, 427, 454) >= PageSummaryComparer.GetZ(ref this.origin, 373, 280))
					{
						index.Insert(facet, facet.GetBounds2D());
						continue;
					}
					Point3D vertexC = facet.GetVertexC();
					if (PageSummaryComparer.GetZ(ref vertexC, 425, 452) >= PageSummaryComparer.GetZ(ref this.origin, 973, 928))
					{
						index.Insert(facet, facet.GetBounds2D());
					}
				}
				this.pathGroups = scene.PathGroups;
				scene.FillColor = this.abu;
				scene.ClearPending();
				this.abt.ႼႭ().Notify(SlideGroup.Concatenate(StringDecoder.DecodeString3(1596659352), this.abr, StringDecoder.DecryptString(428062736), DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString(428062737)), 648, 647));
				Polygon2 currentPath = null;
				// The first segment's start is placed at a corner of the facet bounds, one unit
				// above the top of sceneBounds.
				Point3D previous = new Point3D(TimelineView.GetRectDimension(ref facetBounds, 345, 367), InputDialog.GetRectBottom(ref facetBounds, 11, 72), ChartPanel.SelectAxis(ref this.sceneBounds, 879, 849) + PririTra.Script.Shape.GetSizeZ(ref this.sceneBounds, 59, 50) + 1.0);
				double outerRadius = AngleMath.ႷႭ(this.width / 2.0, this.length / 2.0, 233, 139) + this.anchorOffset;
				List<List<double[]>> rings = new List<List<double[]>>();
				// Rings run from this starting radius out to outerRadius. A larger anchorOffset
				// shrinks the start and widens the end.
				double radius = AngleMath.ႷႭ(this.tool.GetSafeHeight() / 2.0, this.margin + this.stepOver - this.anchorOffset, 862, 828);
				// Example: a start of 2, stepOver 1 and outerRadius 4.5 give rings at radii 2, 3
				// and 4.
				while (radius < outerRadius)
				{
					rings.Add(CurveGeometry.SampleArcCircle(0.0, 0.0, radius, pointSpacing));
					radius += this.stepOver;
				}
				double pointsDone = 0.0;
				double pointsTotal = 0.0;
				// The total point count across all rings is the denominator for the percentage
				// notices.
				foreach (List<double[]> ring in rings)
				{
					pointsTotal += ring.Count;
				}
				Workbook workbook = this.abt.ႼႭ();
				string[] startText = new string[5];
				startText[0] = StringDecoder.DecodeString2(417595433);
				startText[1] = this.abr;
				startText[2] = StringDecoder.DecryptString2(920047012);
				startText[3] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString(428062737));
				startText[4] = StringDecoder.DecodeString(1390533342);
				workbook.Notify(HatchPattern.JoinParts(startText, 685, 647));
				List<List<Polygon2>> groups = scene.AddPathGroup();
				foreach (List<double[]> ring in rings)
				{
					// Every ring begins a new path item, so rings are never joined into one path.
					currentPath = scene.AddPathItem(currentPath);
					foreach (double[] point in ring)
					{
						pointsDone++;
						if (ShapeElement.Ⴈ)
						{
							break;
						}
						// Ring points are centred at 0,0, so they are shifted to origin plus half
						// the width and length.
						double x = point[0] + ScriptPanel2.ReadPointX(ref this.origin, 960, 997) + this.width / 2.0;
						double y = point[1] + PropertyEditorWindow.ReadPointY(ref this.origin, 88, 104) + this.length / 2.0;
						bool touched = false;
						SpatialBounds probe = new SpatialBounds(x, y, PageSummaryComparer.GetZ(ref this.origin, 886, 795));
						// Only facets whose bounds meet this square, of side safe height, are
						// probed.
						Rect searchArea = new Rect(x - this.tool.GetRotation(), y - this.tool.GetRotation(), this.tool.GetSafeHeight(), this.tool.GetSafeHeight());
						List<Facet> candidates = index.Query(searchArea);
						foreach (Facet facet in candidates)
						{
							if (this.tool.GetGeometry().ႷႠ(ref probe, facet))
							{
								touched = true;
							}
						}
						// Example: 250 of 1000 points done reports 25.
						if (PathShape.GetRandomSeed(138, 157) - lastProgressTick > progressInterval && pointsTotal > 0.0)
						{
							object[] progress = new object[7];
							progress[0] = StringDecoder.DecodeString(1390533164);
							progress[1] = this.abr;
							progress[2] = StringDecoder.ResolveCachedString(1265197038);
							progress[3] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecodeString2(417595604));
							progress[4] = StringDecoder.DecryptString4(1188681482);
							progress[5] = (int)(pointsDone / pointsTotal * 100.0);
							progress[6] = StringDecoder.DecodeString4(978986780);
							this.abt.ႼႭ().Notify(YPointComparer.ConcatObjects(progress, 260, 283));
							ControlHelpers.Initialize();
							lastProgressTick = PathShape.GetRandomSeed(196, 211);
						}
						Point3D target = Point3DExtensions.VectorToPoint(probe.GetVector());
						// A point that touches no facet is placed at origin Z when gaps are
						// filled, which keeps the path continuous.
						if (!touched && this.fillGaps)
						{
							target = new Point3D(x, y, PageSummaryComparer.GetZ(ref this.origin, 604, 561));
							touched = true;
						}
						if (touched)
						{
							// The first point of a path becomes a zero-length segment from the
							// target to itself; later points link from previous.
							if (currentPath.Count == 0)
							{
								currentPath.Add(new ArcSegment(target, target, (object)null));
							}
							else
							{
								currentPath.Add(new ArcSegment(previous, target, (object)null));
							}
							previous = target;
						}
						else if (currentPath.Count > 0)
						{
							// A miss ends the current path, and the next touched point starts a
							// fresh one.
							currentPath = scene.AddPathItem(currentPath);
						}
						if (PathShape.GetRandomSeed(968, 991) - lastProgressTick > progressInterval && pointsTotal > 0.0)
						{
							object[] progress = new object[7];
							progress[0] = StringDecoder.DecodeString4(978986989);
							progress[1] = this.abr;
							progress[2] = StringDecoder.DecodeString(1390533167);
							progress[3] = DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecryptString3(871140100));
							progress[4] = StringDecoder.DecodeText(1401822809);
							progress[5] = (int)(pointsDone / pointsTotal * 100.0);
							progress[6] = StringDecoder.DecryptString2(920047022);
							this.abt.ႼႭ().Notify(YPointComparer.ConcatObjects(progress, 312, 295));
							ControlHelpers.Initialize();
							lastProgressTick = PathShape.GetRandomSeed(51, 36);
						}
					}
				}
				// Each segment's start, end and, for non-line segments, centre receive their
				// current Z plus zOffset through the setters.
				if (this.zOffset > 0.0)
				{
					foreach (List<Polygon2> group in groups)
					{
						foreach (Polygon2 path in group)
						{
							foreach (ArcSegment segment in path)
							{
								Point3D start = segment.GetStartPoint();
								segment.SetStartX(PageSummaryComparer.GetZ(ref start, 1022, 915) + this.zOffset);
								Point3D end = segment.GetEndPoint();
								segment.SetEndX(PageSummaryComparer.GetZ(ref end, 893, 784) + this.zOffset);
								if (!segment.IsLine())
								{
									Point3D center = segment.GetCenterPoint();
									segment.SetCenterX(PageSummaryComparer.GetZ(ref center, 630, 539) + this.zOffset);
								}
							}
						}
					}
				}
				// Endpoints below origin Z are raised to origin Z, so no path goes under the box
				// floor.
				foreach (List<Polygon2> group in groups)
				{
					foreach (Polygon2 path in group)
					{
						foreach (ArcSegment segment in path)
						{
							Point3D start = segment.GetStartPoint();
							if (PageSummaryComparer.GetZ(ref start, 652, 737) < PageSummaryComparer.GetZ(ref this.origin, 540, 625))
							{
								segment.SetStartX(PageSummaryComparer.GetZ(ref this.origin, 366, 259));
							}
							Point3D end = segment.GetEndPoint();
							if (PageSummaryComparer.GetZ(ref end, 877, 768) < PageSummaryComparer.GetZ(ref this.origin, 337, 316))
							{
								segment.SetEndX(PageSummaryComparer.GetZ(ref this.origin, 351, 306));
							}
						}
					}
				}
				// minZ takes the lowest start or end Z across all scenes, since it is reset only
				// once before the loop.
				foreach (List<Polygon2> group in groups)
				{
					foreach (Polygon2 path in group)
					{
						foreach (ArcSegment segment in path)
						{
							Point3D start = segment.GetStartPoint();
							this.minZ = Polyline3D.Min(this.minZ, PageSummaryComparer.GetZ(ref start, 689, 732), 35, 105);
							Point3D end = segment.GetEndPoint();
							this.minZ = Math.Min(this.minZ, end.Z);
						}
					}
				}
				// The last open path is added after the groups are rebuilt, if it has any
				// segments.
				scene.RebuildPathGroups(groups);
				if (currentPath != null && currentPath.Count > 0)
				{
					scene.AddPathItem(currentPath);
				}
				// Empty paths are removed. Decrementing j after RemoveAt makes the next element,
				// which shifted into slot j, get checked.
				foreach (List<List<Polygon2>> pathGroup in this.pathGroups)
				{
					for (int i = 0; i < pathGroup.Count; i++)
					{
						List<Polygon2> paths = pathGroup[i];
						for (int j = 0; j < paths.Count; j++)
						{
							if (paths[j].Count == 0)
							{
								paths.RemoveAt(j--);
							}
						}
					}
				}
				scene.ReleaseCellGrid();
			}
			// Both flags are cleared only after every scene has been processed.
			this.isGenerating = false;
			this.isDirty = false;
			this.abt.ႼႭ().HideAll();
		}
		
		/// <summary>
		/// Resets every scene, then refills only the first one, creating it when none exists, with
		/// the current box and inputs. It returns at once while inputs is null.
		/// </summary>
		private void RebuildScenes()
		{
			if (this.inputs == null)
			{
				return;
			}
			this.abt.ႼႭ().Notify(SlideGroup.Concatenate(StringDecoder.ResolveCachedString(1265197026), this.abr, StringDecoder.DecodeString(1390533167), DocumentManager.Catalog.Ⴄ((object)StringDecoder.DecodeString(1390533166)), 642, 653));
			// Cleared before the work so that a RenderSegments call during the rebuild does not
			// start another one.
			this.isDirty = false;
			foreach (SceneModel current in this.scenes)
			{
				current.ClearPending();
				current.Shapes.Clear();
				current.Thickness = this.baseLevel;
			}
			// Depth falls back in order: sliceHeight, then depth, then the layout's Z size, then
			// 10. For example, if sliceHeight and depth are 0 and the layout's Z size is 25, the
			// depth is 25.
			double sliceDepth = this.sliceHeight;
			if (sliceDepth == 0.0)
			{
				sliceDepth = this.depth;
			}
			if (sliceDepth == 0.0)
			{
				Rect3D layoutBounds = this.abt.ႼႭ().Layout().Ⴓ();
				sliceDepth = PririTra.Script.Shape.GetSizeZ(ref layoutBounds, 915, 922);
			}
			if (sliceDepth == 0.0)
			{
				sliceDepth = 10.0;
			}
			SceneModel scene;
			if (this.scenes.Count == 0)
			{
				scene = new SceneModel();
				this.scenes.Add(scene);
			}
			else
			{
				scene = this.scenes[0];
			}
			scene.Renderer = this.abw;
			scene.FillColor = this.abu;
			scene.LineColor = this.abt.ႤႤႥ();
			scene.OriginX = ScriptPanel2.ReadPointX(ref this.origin, 460, 489);
			scene.OriginY = PropertyEditorWindow.ReadPointY(ref this.origin, 901, 949);
			scene.OriginZ = PageSummaryComparer.GetZ(ref this.origin, 764, 657);
			scene.Width = this.width;
			scene.Height = this.length;
			scene.Depth = sliceDepth;
			scene.Shapes.AddRange(this.inputs);
			// Facets are marked unsplit before RebuildGeometry processes them.
			foreach (Layer2 layer in scene.Shapes)
			{
				foreach (Facet facet in layer)
				{
					facet.SetIsSplit(false);
				}
			}
			scene.RebuildGeometry(true);
			scene.Visible = true;
			this.abt.ႼႭ().HideAll();
		}
		
		/// <summary>
		/// Called once per named record. Unknown names are ignored, and every call resets
		/// loadedIds, so the next WriteDiagnostics shows the loaded scenes instead of regenerating.
		/// </summary>
		protected override void ReadState(BinaryReader reader, string name, Document2 document)
		{
			this.needsRegeneration = true;
			this.isDirty = false;
			this.loadedIds = new List<long>();
			if (name == null)
			{
				return;
			}
			// Built lazily with 21 names mapping to cases 0–20.
			if (stateKeys == null)
			{
				Dictionary<string, int> keys = new Dictionary<string, int>(21);
				keys.Add(StringDecoder.DecryptString2(920046934), 0);
				keys.Add(StringDecoder.DecryptString3(871140109), 1);
				keys.Add(StringDecoder.DecryptString(428062944), 2);
				keys.Add(StringDecoder.DecodeText(1401822736), 3);
				keys.Add(StringDecoder.DecodeString(1390533161), 4);
				keys.Add(StringDecoder.DecryptString2(920046929), 5);
				keys.Add(StringDecoder.DecryptString3(871140108), 6);
				keys.Add(StringDecoder.DecryptString(428062945), 7);
				keys.Add(StringDecoder.DecodeText(1401822807), 8);
				keys.Add(StringDecoder.DecodeString(1390533336), 9);
				keys.Add(StringDecoder.DecodeString2(417595432), 10);
				keys.Add(StringDecoder.DecryptString(428062742), 11);
				keys.Add(StringDecoder.ResolveCachedString(1265196825), 12);
				keys.Add(StringDecoder.DecryptString2(920047015), 13);
				keys.Add(StringDecoder.DecodeString3(1596659353), 14);
				keys.Add(StringDecoder.DecodeText(1401822970), 15);
				keys.Add(StringDecoder.DecodeString4(978986755), 16);
				keys.Add(StringDecoder.DecryptString3(871140143), 17);
				keys.Add(StringDecoder.DecryptString4(1188681681), 18);
				keys.Add(StringDecoder.DecodeString(1390533333), 19);
				keys.Add(StringDecoder.DecodeString2(417595449), 20);
				stateKeys = keys;
			}
			int key;
			if (!stateKeys.TryGetValue(name, out key))
			{
				return;
			}
			switch (key)
			{
				case 0:
				this.closeContours = SceneElement.ReadFlag(reader, 667, 690);
				break;
				case 1:
				this.origin = BinaryExtensions.ReadPoint3D(reader);
				break;
				case 2:
				this.width = ValueChangedArgs.ReadDoubleValue(reader, 615, 541);
				break;
				case 3:
				this.length = ValueChangedArgs.ReadDoubleValue(reader, 535, 621);
				break;
				case 4:
				this.depth = ValueChangedArgs.ReadDoubleValue(reader, 920, 994);
				break;
				case 5:
				this.stepOver = ValueChangedArgs.ReadDoubleValue(reader, 611, 537);
				break;
				case 6:
				this.zOffset = ValueChangedArgs.ReadDoubleValue(reader, 370, 264);
				break;
				case 7:
				this.minZ = ValueChangedArgs.ReadDoubleValue(reader, 567, 589);
				break;
				case 8:
				this.baseLevel = ValueChangedArgs.ReadDoubleValue(reader, 357, 287);
				break;
				case 9:
				// The value is read and discarded only to advance the reader past this record.
				SceneElement.ReadFlag(reader, 825, 784);
				break;
				case 10:
				this.fillGaps = SceneElement.ReadFlag(reader, 896, 937);
				break;
				case 11:
				this.color = BinaryExtensions.ReadColor(reader);
				break;
				case 12:
				this.anchorMode = (AnchorMode)MainWindow2.ReadInt(reader, 862, 884);
				break;
				case 13:
				this.anchorOffset = ValueChangedArgs.ReadDoubleValue(reader, 499, 393);
				break;
				case 14:
				// Read and discarded, like case 9, to keep the reader in step.
				ValueChangedArgs.ReadDoubleValue(reader, 658, 744);
				break;
				case 15:
				this.resolution = ValueChangedArgs.ReadDoubleValue(reader, 311, 333);
				break;
				case 16:
				this.mode = (Mode)MainWindow2.ReadInt(reader, 720, 762);
				break;
				case 17:
				this.sliceHeight = ValueChangedArgs.ReadDoubleValue(reader, 996, 926);
				break;
				case 18:
				{
					// Reads a count followed by that many 64-bit ids into a new list.
					int count = MainWindow2.ReadInt(reader, 434, 408);
					this.loadedIds = new List<long>();
					for (int i = 0; i < count; i++)
					{
						this.loadedIds.Add(TaggedBinaryStore.ReadInt64Value(reader, 376, 291));
					}
					break;
				}
				case 19:
				{
					// Each stored scene is read, attached to abw, rebuilt, and appended.
					// pathGroups ends up pointing at the last one.
					int count = MainWindow2.ReadInt(reader, 375, 349);
					for (int i = 0; i < count; i++)
					{
						SceneModel scene = new SceneModel();
						scene.Renderer = this.abw;
						scene.FillColor = this.abt.ႤႤႥ();
						scene.LineColor = this.color;
						scene.ReadFrom(reader);
						this.scenes.Add(scene);
						scene.RebuildGeometry(true);
						this.pathGroups = scene.PathGroups;
					}
					break;
				}
				case 20:
				{
					// Each id is resolved through the layout and added as a part. Handlers are
					// attached after the whole list is read.
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						int id = reader.ReadInt32();
						this.AddPart(this.abt.ႼႭ().Layout().ႤႳ().ႨႨ(id));
					}
					this.AttachPartHandlers();
					break;
				}
			}
		}
		
		/// <summary>
		/// Writes each setting as a named record, then the part count with each part's Z order,
		/// then every scene. ReadState matches records by name.
		/// </summary>
		protected override void WriteState(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedColor(writer, StringDecoder.DecodeString(1390533162), this.color);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681512), this.closeContours);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871140109), this.origin);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986986), this.width);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822736), this.length);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659308), this.depth);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046929), this.stepOver);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265197025), this.zOffset);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062945), this.minZ);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595615), this.baseLevel);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533338), this.fillGaps);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681516), (int)this.anchorMode);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140115), this.anchorOffset);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986754), this.sliceHeight);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822970), this.resolution);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659277), (int)this.mode);
			// Parts are stored by GetZOrder, and ReadState resolves them back through the layout
			// by id.
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString2(920046931), this.parts.Count);
			foreach (PathNode current in this.parts)
			{
				IntWriter.Ⴅ(writer, current.GetZOrder(), 555, 529);
			}
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595435), this.scenes.Count);
			foreach (SceneModel current in this.scenes)
			{
				current.WriteTo(writer);
			}
		}
		
		/// <summary>
		/// Requires at least one scene. It clones every path from the first scene's groups, in
		/// group order, into a new results list.
		/// </summary>
		public override void CollectResults()
		{
			this.results = new List<Polygon2>();
			List<List<Polygon2>> list = new List<List<Polygon2>>();
			foreach (List<List<Polygon2>> group in this.scenes[0].PathGroups)
			{
				List<Polygon2> copies = new List<Polygon2>();
				foreach (List<Polygon2> paths in group)
				{
					foreach (Polygon2 path in paths)
					{
						copies.Add(path.Clone());
					}
				}
				list.Add(copies);
			}
			foreach (List<Polygon2> copies in list)
			{
				foreach (Polygon2 path in copies)
				{
					this.results.Add(path);
				}
			}
			base.CollectResults();
		}
		
		/// <summary>
		/// Clones each result and applies closeContours, then runs ႷႤ with spacing. With
		/// applyOffset set, Ⴐ is also run with start plus a tenth of UnitScale and 1.5 times
		/// stepOver; for example, stepOver 2 gives 3.
		/// </summary>
		public override List<Polygon2> GenerateHatchLines(double start, double spacing, double angle, double limit)
		{
			List<Polygon2> list = new List<Polygon2>();
			foreach (Polygon2 current in this.results)
			{
				Polygon2 copy = current.Clone();
				copy.IsClosed2(this.closeContours);
				list.Add(this.ႷႤ(copy, spacing));
			}
			List<Polygon2> list2 = new List<Polygon2>();
			if (this.applyOffset)
			{
				foreach (Polygon2 current in list)
				{
					list2.AddRange(this.Ⴐ(current, start + CurveGeometry.UnitScale * 0.1, this.stepOver * 1.5));
				}
			}
			else
			{
				list2.AddRange(list);
			}
			return list2;
		}
		
		/// <summary>
		/// Returns the major version only when key1 XOR key2 is 120. Any other pair keeps the loop
		/// spinning.
		/// </summary>
		internal static int GetMajorVersion(Version version, int key1, int key2)
		{
			while ((key2 ^ key1) != 120)
			{
			}
			return version.Major;
		}
		
		/// <summary>
		/// Concatenates the three strings once key1 XOR key2 is 120; for example, 369 and 265 give
		/// 120. Other pairs never return.
		/// </summary>
		internal static string JoinThree(string first, string second, string third, int key1, int key2)
		{
			while ((key2 ^ key1) != 120)
			{
			}
			return first + second + third;
		}
		
		/// <summary>
		/// Returns the control's child collection only when key1 XOR key2 is 64.
		/// </summary>
		internal static System.Windows.Forms.Control.ControlCollection GetControls(System.Windows.Forms.Control control, int key1, int key2)
		{
			while ((key2 ^ key1) != 64)
			{
			}
			return control.Controls;
		}
		
		/// <summary>
		/// An XOR of 64 returns the port's read timeout and 65 reads one byte. Any other value
		/// never returns.
		/// </summary>
		internal static int ReadPortValue(System.IO.Ports.SerialPort port, int key1, int key2)
		{
			while (true)
			{
				switch (key2 ^ key1)
				{
					case 64:
					return port.ReadTimeout;
					case 65:
					return port.ReadByte();
				}
			}
		}
		
		/// <summary>
		/// An XOR of 95 returns Math.Asin(value) and 96 returns Math.Ceiling(value). Other values
		/// loop forever.
		/// </summary>
		internal static double ComputeAngle(double value, int key1, int key2)
		{
			while (true)
			{
				switch (key2 ^ key1)
				{
					case 95:
					return Math.Asin(value);
					case 96:
					return Math.Ceiling(value);
				}
			}
		}
		
		/// <summary>
		/// Returns the scene's material array once key1 XOR key2 is 19.
		/// </summary>
		internal static Assimp.ManagedAssimp.Material[] GetMaterials(Assimp.ManagedAssimp.Scene scene, int key1, int key2)
		{
			while ((key2 ^ key1) != 19)
			{
			}
			return scene.getMaterials();
		}
		
		/// <summary>
		/// Builds a left-handed perspective projection from field of view, aspect ratio and near
		/// and far planes, once key1 XOR key2 is 48.
		/// </summary>
		internal static SlimDX.Matrix CreatePerspectiveMatrix(float fieldOfView, float aspect, float near, float far, int key1, int key2)
		{
			while ((key2 ^ key1) != 48)
			{
			}
			return SlimDX.Matrix.PerspectiveFovLH(fieldOfView, aspect, near, far);
		}
	}
}
