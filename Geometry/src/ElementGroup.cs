/*
 * Keeps an ordered linked list of shapes that share one set of drawing settings inside a layer:
 * colour, visibility, lock, line width and section. It pushes every settings change down to each
 * member shape. Setters go through Apply helpers that store the value and walk the list, then
 * raise geometry-changed or content-changed events; geometry changes also invalidate the layer's
 * device first. Adding, removing and clearing shapes marks the layer modified, breaks
 * parent/sibling links and raises added, modified or resized events. ReadFrom and WriteTo store
 * the group as tagged records. After loading, RecalculateIndices turns saved link ids back into
 * shape references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	[DefaultMember("Item")]
	public partial class ElementGroup : LinkedList<Shape2>, IDisposable, ItemNode, ICloneable
	{
		#region Variablen
		private string name;
		private Color color;
		bool visible;
		bool locked;
		LayoutBase layer;
		/// <summary>
		/// Gates OnModified; RemoveElements clears it briefly so notifications raised while a shape
		/// is detached are dropped.
		/// </summary>
		bool notifyModified;
		double lineWidth;
		/// <summary>
		/// Derived from lineWidth by ApplyLineWidth as 1, 2 or 3 and handed to every shape together
		/// with the width.
		/// </summary>
		double lineScale;
		/// <summary>
		/// Section pushed to every shape through Interpolation; null means no section.
		/// </summary>
		Section2 anchor;
		/// <summary>
		/// Drawn from LayoutBase.NextId at construction, but overwritten by Clone, CloneWithName
		/// and ReadFrom.
		/// </summary>
		int id;
		/// <summary>
		/// Set only by ReadFrom and written back by WriteTo.
		/// </summary>
		object tag;
		DrillDocument document;
		#endregion
		#region Events
		/// <summary>
		/// Backing delegates exposed through the Add/Remove method pairs below; each stays null
		/// while it has no handlers, so every raiser checks for null.
		/// </summary>
		private ChangeHandler added;
		private ChangeHandler modified;
		private ChangeHandler removed;
		private ChangeHandler moved;
		private ChangeHandler resized;
		private EventHandler contentChanged;
		private EventHandler geometryChanged;
		private EventHandler invalidated;

		public void AddAddedHandler(ChangeHandler handler)
		{
			added += handler;
		}
		public void RemoveAddedHandler(ChangeHandler handler)
		{
			added -= handler;
		}
		public void AddModifiedHandler(ChangeHandler handler)
		{
			modified += handler;
		}
		public void RemoveModifiedHandler(ChangeHandler handler)
		{
			modified -= handler;
		}
		public void AddRemovedHandler(ChangeHandler handler)
		{
			removed += handler;
		}
		public void RemoveRemovedHandler(ChangeHandler handler)
		{
			removed -= handler;
		}
		public void AddMovedHandler(ChangeHandler handler)
		{
			moved += handler;
		}
		public void RemoveMovedHandler(ChangeHandler handler)
		{
			moved -= handler;
		}
		public void AddResizedHandler(ChangeHandler handler)
		{
			resized += handler;
		}
		public void RemoveResizedHandler(ChangeHandler handler)
		{
			resized -= handler;
		}
		public void AddContentChangedHandler(EventHandler handler)
		{
			contentChanged += handler;
		}
		public void RemoveContentChangedHandler(EventHandler handler)
		{
			contentChanged -= handler;
		}
		public void AddGeometryChangedHandler(EventHandler handler)
		{
			geometryChanged += handler;
		}
		public void RemoveGeometryChangedHandler(EventHandler handler)
		{
			geometryChanged -= handler;
		}
		public void AddInvalidatedHandler(EventHandler handler)
		{
			invalidated += handler;
		}
		public void RemoveInvalidatedHandler(EventHandler handler)
		{
			invalidated -= handler;
		}
		#endregion
		#region Eigenschaften
		public string GetName()
		{
			return name;
		}
		public void SetName(string value)
		{
			name = value;
			// Renaming is treated as a geometry change, so it also invalidates the owner's device.
			OnGeometryChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Gibt die Zeichenfarbe.
		/// </summary>
		public Color GetColor()
		{
			return color;
		}
		/// <summary>
		/// Setzt die Zeichenfarbe.
		/// </summary>
		public void SetColor(Color value)
		{
			ApplyColor(value);
			OnGeometryChanged(EventArgs.Empty);
		}
		public bool GetIsVisible()
		{
			return visible;
		}
		public void SetIsVisible(bool value)
		{
			visible = value;
			// Redraws the layer even when the value is unchanged; layer must be non-null here.
			layer.Redraw();
			OnContentChanged(EventArgs.Empty);
		}
		public bool GetIsLocked()
		{
			return locked;
		}
		public void SetIsLocked(bool value)
		{
			locked = value;
			OnGeometryChanged(EventArgs.Empty);
		}
		public GeometryManager GetOwnerTransform()
		{
			// Throws if the group was built without a layer, because the call goes straight
			// through layer.
			return layer.GetGeometryManager();
		}
		public LayoutBase GetLayer()
		{
			return layer;
		}
		public Rect3D GetBounds3D()
		{
			// Seeds the box with the first shape and unions the rest; an empty group returns
			// Rect3D.Empty instead.
			if (Count > 0) {
				Rect3D bounds = First.Value.Bounds3D2();
				LinkedListNode<Shape2> node = First.Next;
				while (node != null) {
					bounds.Union(node.Value.Bounds3D2());
					node = node.Next;
				}
				return bounds;
			}
			return Rect3D.Empty;
		}
		public Section2 GetAnchor()
		{
			return anchor;
		}
		public void SetAnchor(Section2 value)
		{
			// Unlike SetProperty index 3, this updates shapes but raises no event.
			ApplySection(value);
		}
		public double GetLineWidth()
		{
			return lineWidth;
		}
		public int GetId()
		{
			return id;
		}
		public DrillDocument GetDocument()
		{
			return document;
		}
		public void SetDocument(DrillDocument value)
		{
			document = value;
		}
		#endregion
		#region Event-Auslöser
		protected virtual void OnInvalidated()
		{
			if (invalidated != null)
				invalidated(this, EventArgs.Empty);
		}
		protected virtual void OnAdded(EntityEventArgs e)
		{
			if (added != null)
				added(this, e);
		}
		protected virtual void OnModified(EntityEventArgs e)
		{
			// Skipped while notifyModified is false, even if handlers exist.
			if (modified != null && notifyModified)
				modified(this, e);
		}
		protected virtual void OnMoved(EntityEventArgs e)
		{
			if (moved != null)
				moved(this, e);
		}
		protected virtual void OnRemoved(EntityEventArgs e)
		{
			if (removed != null)
				removed(this, e);
		}
		public void OnElementMoved(Shape2 figure)
		{
			OnMoved(new EntityEventArgs(this, figure, false));
		}
		public void OnElementRemoved(Shape2 figure)
		{
			OnRemoved(new EntityEventArgs(this, figure, false));
		}
		protected virtual void OnResized(EntityEventArgs e)
		{
			if (resized != null)
				resized(this, e);
		}
		protected void OnContentChanged(EventArgs e)
		{
			if (contentChanged != null)
				contentChanged(this, e);
		}
		protected void OnGeometryChanged(EventArgs e)
		{
			// The device is invalidated before handlers run, so they see an already invalidated
			// view.
			if (GetOwnerTransform() != null)
				GetOwnerTransform().Device().Invalidate();
			if (geometryChanged != null)
				geometryChanged(this, e);
		}
		#endregion
		#region Methoden
		/// <summary>
		/// Matches on each shape's ZIndex value. When not found here, every other group of the
		/// layer is searched with recursive false, so the search never loops back. For example, id
		/// 7 absent everywhere returns null after one pass over each group.
		/// </summary>
		public Shape2 FindElementById(long elementId, bool recursive = true)
		{
			foreach (Shape2 item in this) {
				if (item.ZIndex() == elementId)
					return item;
			}
			if (recursive) {
				foreach (ElementGroup group in layer.GetGroups()) {
					if (group == this)
						continue;
					Shape2 result = group.FindElementById(elementId, false);
					if (result != null)
						return result;
				}
			}
			return null;
		}
		/// <summary>
		/// Width 0.35 differs from the default 0, so ApplyLineWidth sets lineScale to 1; the list
		/// is still empty, so no shape is touched.
		/// </summary>
		public ElementGroup(LayoutBase layer, string name)
		{
			this.layer = layer;
			this.name = name;
			visible = true;
			color = TerrainRenderer.PickNamedColor(161, 243);
			notifyModified = true;
			ApplyLineWidth(0.35);
			id = LayoutBase.NextId();
		}
		/// <summary>
		/// Disposes each shape but leaves them in the list.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (Shape2 figure in this) {
				figure.Dispose();
			}
		}
		/// <summary>
		/// Diese Methode gibt die Entitäten der Gruppe als Liste zurück
		/// </summary>
		public List<Shape2> ToList()
		{
			List<Shape2> result = new List<Shape2>();
			foreach (Shape2 figure in this) {
				result.Add(figure);
			}
			return result;
		}
		/// <summary>
		/// Erstellt eine Kopie der Gruppeneinstellungen ohne die Entitäten.
		/// </summary>
		/// <returns>Die Kopie</returns>
		public object Clone()
		{
			// Copies settings, including id, so the copy shares this group's id; shapes, document
			// and tag are not copied.
			ElementGroup result = new ElementGroup(layer, name);
			result.visible = visible;
			result.color = color;
			result.locked = locked;
			result.lineWidth = lineWidth;
			result.lineScale = lineScale;
			result.anchor = anchor;
			result.id = id;
			return result;
		}
		/// <summary>
		/// Same copy as Clone, but the new group carries newName.
		/// </summary>
		public object CloneWithName(string newName)
		{
			ElementGroup result = new ElementGroup(layer, newName);
			result.visible = visible;
			result.color = color;
			result.locked = locked;
			result.lineWidth = lineWidth;
			result.lineScale = lineScale;
			result.anchor = anchor;
			result.id = id;
			return result;
		}
		public virtual int[] GetHandleIndices()
		{
			// Returns indices 2 and 3 only when the layer is an AssimpModel, otherwise an empty
			// array.
			if (layer is AssimpModel)
				return new int[] { 2, 3 };
			else
				return new int[0];
		}
		public virtual int[] GetExcludedIndices()
		{
			return new int[0];
		}
		/// <summary>
		/// Diese Funktion gibt die Eigenschaft <code>index</code>
		/// zurück.
		/// </summary>
		/// <param name="index">Die Nummer der Eigenschaft</param>
		/// <returns>Die Eigenschaft als Objekt</returns>
		public object GetPropertyValue(int index)
		{
			// Index 0 returns the colour and index 1 the lock flag. Index 2 returns ten strings:
			// the first is the current width formatted and suffixed, the rest are fixed entries.
			// Index 3 returns the current section name in slot 0, followed by every SectionList
			// name in order, so three sections give a length of 4. Any other index returns null.
			switch (index) {
				case 0:
					return color;
				case 1:
					return locked;
				case 2:
					{
						string[] names = new string[10];
						names[0] = lineWidth.ToString(StringDecoder.DecodeString2(673209626)) + StringDecoder.DecodeString2(673209621);
						names[1] = StringDecoder.ResolveString(1296867149);
						names[2] = StringDecoder.ResolveString2(2082974100);
						names[3] = StringDecoder.DecryptString(65597066);
						names[4] = StringDecoder.Decode(1825513974);
						names[5] = StringDecoder.DecodeString(1266591588);
						names[6] = StringDecoder.ResolveString(1296867148);
						names[7] = StringDecoder.ResolveString2(2082974091);
						names[8] = StringDecoder.DecryptString(65597067);
						names[9] = StringDecoder.DecodeString3(1419167702);
						return names;
					}
				case 3:
					{
						string[] names = new string[SectionList.Instance.Count + 1];
						for (int i = 1; i < names.Length; i++)
							names[i] = SectionList.Instance[i - 1].Name();
						if (anchor != null)
							names[0] = anchor.Name();
						else
							names[0] = SectionList.Instance.BuildSections(StringDecoder.ResolveString3(1195819904)).Name();
						return names;
					}
			}
			return null;
		}
		/// <summary>
		/// Gibt die Beschriftung der Eigenschaft <code>index</code> in Klartext zurück
		/// </summary>
		/// <param name="index">Die Nummer der Eigenschaft</param>
		/// <returns>Der Name der Eigenschaft</returns>
		public string GetPropertyName(int index)
		{
			// Labels for indices 0 to 3; any other index gets a fallback string.
			switch (index) {
				case 0:
					return StringDecoder.DecodeString3(1419167330);
				case 1:
					return StringDecoder.ResolveString3(1195819907);
				case 2:
					return StringDecoder.DecodeString2(673209620);
				case 3:
					return StringDecoder.DecodeString4(877434306);
			}
			return StringDecoder.DecodeString5(1122166639);
		}
		public int GetElementType()
		{
			// The constant 4 is what IFontProvider.GetCount reports, matching property indices 0
			// to 3.
			return 4;
		}
		/// <summary>
		/// Gibt der Eigenschaft 'index' einen neuen Wert.
		/// </summary>
		/// <param name="index">Die Nummer der Eigenschaft</param>
		/// <param name="Value">Der Wert der Eigenschaft</param>
		public bool SetProperty(int index, object Value)
		{
			// Index 0 accepts a string, converted by DelegateRemover.ToColor, or a Color. Index 1
			// casts straight to bool. Index 2 parses the first element of an array after trimming
			// characters, with 0 given as the parse fallback; a non-array value keeps the current
			// width and only raises the event. Index 3 takes a section name from the array's first
			// element. Returns true for every index.
			switch (index) {
				case 0:
					if (Value is string)
						SetColor(DelegateRemover.ToColor(Value));
					else
						SetColor((Color)Value);
					break;
				case 1:
					locked = (bool)Value;
					OnGeometryChanged(EventArgs.Empty);
					break;
				case 2:
					double width = lineWidth;
					if (Value is Array) {
						string text = (string)((Array)Value).GetValue(0);
						text = PathHelper.TrimChars(text, StringDecoder.ResolveString3(1195819547));
						width = ValueConverter2.ParseDouble(text, 0d);
					}
					ApplyLineWidth(width);
					OnGeometryChanged(EventArgs.Empty);
					break;
				case 3:
					string sectionName = (string)((Array)Value).GetValue(0);
					SetSectionByName(sectionName);
					OnGeometryChanged(EventArgs.Empty);
					break;
			}
			return true;
		}
		public bool CanClip()
		{
			return false;
		}
		public FontFamily GetFontFamily(int index)
		{
			return null;
		}
		private void ApplyColor(Color value)
		{
			// Acts only on a real change. The shape updates are wrapped in BeginUpdate/EndUpdate
			// and followed by one redraw, and only shapes reporting IsReady take the new colour.
			if (color != value) {
				layer.SetModified(true);
				color = value;
				layer.BeginUpdate();
				foreach (Shape2 figure in this) {
					if (figure.IsReady()) {
						figure.Color(value);
					}
				}
				layer.EndUpdate();
				layer.Redraw();
			}
		}
		/// <summary>
		/// The three passes below act only on a visible group; a hidden group leaves its shapes
		/// untouched.
		/// </summary>
		public void RenderAll()
		{
			if (visible) {
				foreach (Shape2 figure in this) {
					figure.UpdateLayout();
				}
			}
		}
		public void UpdateAll()
		{
			if (visible) {
				foreach (Shape2 figure in this) {
					figure.Invalidate2();
				}
			}
		}
		public void ReleaseAll()
		{
			if (visible) {
				foreach (Shape2 figure in this) {
					figure.RenderChildren();
				}
			}
		}
		/// <summary>
		/// 2D counterpart of GetBounds3D, with the same first-then-union scheme and Rect.Empty for
		/// an empty group.
		/// </summary>
		public Rect GetBoundingRect()
		{
			if (Count > 0) {
				Rect bounds = First.Value.Bounds2();
				LinkedListNode<Shape2> node = First.Next;
				while (node != null) {
					bounds.Union(node.Value.Bounds2());
					node = node.Next;
				}
				return bounds;
			}
			return Rect.Empty;
		}
		/// <summary>
		/// Runs Initialize on every shape whatever the visibility.
		/// </summary>
		public void RefreshAll()
		{
			foreach (Shape2 figure in this) {
				figure.Initialize();
			}
		}
		/// <summary>
		/// ArcArrow shapes get a fixed scale of 1 and width of 0.35 and a section looked up by a
		/// fixed name. All other shapes take the group's scale, width and anchor. The added event
		/// fires last, after these are applied.
		/// </summary>
		public void AddElement(Shape2 figure)
		{
			layer.SetModified(true);
			AddLast(figure);
			if (figure.Layout() == ShapeKind.ArcArrow) {
				figure.SetScale(1d, 0.35);
				figure.Interpolation(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867155)));
			} else {
				figure.SetScale(lineScale, lineWidth);
				figure.Interpolation(anchor);
			}
			OnAdded(new EntityEventArgs(this, figure, false));
		}
		/// <summary>
		/// Unlinks both directions: the shape's parent loses its sibling link and the shape's
		/// sibling loses its parent link. The modified event fires before Renderer(null) detaches
		/// the shape.
		/// </summary>
		public void RemoveElement(Shape2 figure)
		{
			layer.SetModified(true);
			Remove(figure);
			Shape2 connected = figure.Parent();
			Shape2 connected2 = figure.Sibling();
			figure.Parent(null);
			figure.Sibling(null);
			if (connected != null)
				connected.Sibling(null);
			if (connected2 != null)
				connected2.Parent(null);
			OnModified(new EntityEventArgs(this, figure, false));
			figure.Renderer(null);
		}
		/// <summary>
		/// Unlinks each shape the way RemoveElement does, but raises one resized event for the
		/// whole list at the end instead of a modified event per shape.
		/// </summary>
		public void RemoveElements(List<Shape2> figures)
		{
			layer.SetModified(true);
			foreach (Shape2 figure in figures) {
				Remove(figure);
				Shape2 connected = figure.Parent();
				Shape2 connected2 = figure.Sibling();
				figure.Parent(null);
				figure.Sibling(null);
				// Any OnModified call made while the flag is false is dropped, so detaching a
				// shape here stays silent.
				notifyModified = false;
				figure.Renderer(null);
				notifyModified = true;
				if (connected != null)
					connected.Sibling(null);
				if (connected2 != null)
					connected2.Parent(null);
			}
			OnResized(new EntityEventArgs(figures));
		}
		public void ClearElements()
		{
			layer.SetModified(true);
			// Snapshot taken before emptying, so the resized event can still list the removed
			// shapes.
			List<Shape2> figures = new List<Shape2>(this);
			Shape2 figure;
			Shape2 connected;
			Shape2 connected2;
			// Always takes First until the list is empty, so removal never disturbs an
			// enumeration.
			while (Count > 0) {
				figure = First.Value;
				Remove(figure);
				connected = figure.Parent();
				connected2 = figure.Sibling();
				figure.Parent(null);
				figure.Sibling(null);
				figure.Renderer(null);
				if (connected != null)
					connected.Sibling(null);
				if (connected2 != null)
					connected2.Parent(null);
			}
			layer.Redraw();
			OnResized(new EntityEventArgs(figures));
		}
		#endregion
		#region Dateibehandlung
		public override string ToString()
		{
			return name;
		}
		/// <summary>
		/// Reads a tag string, then the value for that tag, and repeats until one of two end tags
		/// is read. A name, colour, flag, width, id, tag, shape-list or section record may come in
		/// any order.
		/// </summary>
		public void ReadFrom(BinaryReader reader, DrillDocument defs)
		{
			document = defs;
			string typ = reader.ReadString();
			while (typ != StringDecoder.DecodeString(1266591395) && typ != StringDecoder.DecodeString3(1419167697)) {
				if (typ == StringDecoder.ResolveString(1296867058)) {
					name = reader.ReadString();
				} else if (typ == StringDecoder.DecodeString(1266591447)) {
					color = PointSerializer.ReadColor(reader);
				} else if (typ == StringDecoder.Decode(1825513973)) {
					visible = reader.ReadBoolean();
				} else if (typ == StringDecoder.DecryptString(65597064)) {
					locked = reader.ReadBoolean();
				} else if (typ == StringDecoder.ResolveString2(2082974090)) {
					// Goes through ApplyLineWidth so lineScale follows the stored width.
					ApplyLineWidth(reader.ReadDouble());
				} else if (typ == StringDecoder.ResolveString(1296867154)) {
					id = reader.ReadInt32();
				} else if (typ == StringDecoder.DecodeString(1266591587)) {
					tag = reader.ReadString();
				} else if (typ == StringDecoder.Decode(1825513972)) {
					// Reads a count, then for each shape its kind as an int followed by its own
					// data. Initializer.Tick runs once per entry.
					int n = reader.ReadInt32();
					for (int i = 0; i < n; i++) {
						int form = reader.ReadInt32();
						Shape2 figure = CreateShape((ShapeKind)form);
						if (figure != null) {
							figure.ReadFrom(reader, defs);
							// The shape is handed this group through Renderer, not AddElement, so
							// no added event and no scale or section push happen here.
							figure.Renderer(this);
							OnInvalidated();
						}
						Initializer.Tick();
					}
				} else if (typ == StringDecoder.DecryptString(65597065)) {
					// Reuses an already registered section with the same name; otherwise registers
					// the read one. Either way, the section is applied to all shapes.
					Section2 section = new Section2();
					section.Read(reader);
					if (SectionList.Instance.BuildSections(section.Name()) == null) {
						SectionList.Instance.Add(section);
						ApplySection(section);
					} else {
						ApplySection(SectionList.Instance.BuildSections(section.Name()));
					}
				}
				typ = reader.ReadString();
			}
		}
		/// <summary>
		/// Writes records in a fixed order. Shapes come last, after their count, each preceded by
		/// its kind as an int so ReadFrom can pick the type. The end tag closes the group.
		/// </summary>
		public void WriteTo(BinaryWriter writer)
		{
			PointSerializer.WriteString(writer, StringDecoder.DecodeString2(673209355), name);
			PointSerializer.WriteColor(writer, StringDecoder.Decode(1825513711), color);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819906), visible);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString2(2082974089), locked);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167510), lineWidth);
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString(1266591586), id);
			if (tag != null) {
				writer.Write(tag.ToString());
			}
			if (anchor != null) {
				writer.Write(StringDecoder.DecodeString(1266591585));
				anchor.Write(writer);
			}
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString3(1419167696), Count);
			foreach (Shape2 figure in this) {
				writer.Write((int)figure.Layout());
				figure.Write(writer);
				Initializer.Tick();
			}
			writer.Write(StringDecoder.ResolveString2(2082974088));
		}
		/// <summary>
		/// Saved ids in ParentZIndex and SiblingZIndex, where negative means none, are resolved
		/// across all groups of the layer; an id that is not found becomes null. Added events fire
		/// only after every link is set, so handlers see complete links.
		/// </summary>
		public void RecalculateIndices()
		{
			foreach (Shape2 figure in this) {
				if (figure.ParentZIndex() >= 0) {
					figure.Parent(FindElementById(figure.ParentZIndex(), true));
				}
				if (figure.SiblingZIndex() >= 0) {
					figure.Sibling(FindElementById(figure.SiblingZIndex(), true));
				}
			}
			foreach (Shape2 figure in this) {
				OnAdded(new EntityEventArgs(this, figure, false));
			}
		}
		/// <summary>
		/// Diese Funktion erzeugt eine Figur mit dem im Parameter
		/// <code>form</code> angegebenen Typ.
		/// </summary>
		/// <param name="form">Die gewünschte Figur</param>
		/// <returns>die Figur</returns>
		private Shape2 CreateShape(ShapeKind form)
		{
			// Builds an empty shape of the given kind bound to the layer's geometry manager, for
			// ReadFrom to fill. Model and DrillOperation cast the layer to AssimpModel to get its
			// buffer pool, so the cast throws on any other layer. Text gives TextShape when
			// DrillDocument.VersionNumber is at least 2002, else Drill2. Unknown kinds return
			// null.
			switch (form) {
				case ShapeKind.Connector:
					return new Connector2(StringDecoder.DecodeString5(1122166639), layer.GetGeometryManager(), true);
				case ShapeKind.AngledLine:
					return new AngledLine(StringDecoder.DecodeString(1266591437), layer.GetGeometryManager(), true);
				case ShapeKind.Polyline:
					return new PolylineShape(StringDecoder.ResolveString3(1195819591), layer.GetGeometryManager(), true);
				case ShapeKind.Arc:
					return new ArcShape3(StringDecoder.ResolveString2(2082973737), layer.GetGeometryManager(), true);
				case ShapeKind.RoundHandle:
					return new RoundHandle(StringDecoder.DecodeString3(1419167300), layer.GetGeometryManager(), true);
				case ShapeKind.Ellipse:
					return new ArcShape2(StringDecoder.DecodeString2(673209530), layer.GetGeometryManager(), true);
				case ShapeKind.Spline:
					return new SplineCurve(StringDecoder.Decode(1825513560), layer.GetGeometryManager(), true);
				case ShapeKind.Text:
					if (DrillDocument.VersionNumber >= 2002u)
						return new TextShape(StringDecoder.DecodeString3(1419167300), layer.GetGeometryManager(), true);
					else
						return new Drill2(StringDecoder.DecodeString(1266591437), layer.GetGeometryManager(), true);
				case ShapeKind.Drill:
					return new Drill2(StringDecoder.ResolveString2(2082973737), layer.GetGeometryManager(), true);
				case ShapeKind.Model:
					return new ModelGroup(StringDecoder.DecodeString3(1419167300), layer.GetGeometryManager(), ((AssimpModel)layer).GetBufferPool(), true);
				case ShapeKind.Composite:
					return new CompositeShape(StringDecoder.ResolveString3(1195819591), layer.GetGeometryManager(), true);
				case ShapeKind.Sheet:
					return new SheetPart(StringDecoder.Decode(1825513560), layer.GetGeometryManager(), true);
				case ShapeKind.Dimension:
					return new AngleDimension(StringDecoder.DecodeString2(673209530), layer.GetGeometryManager(), true);
				case ShapeKind.TextLabel:
					return new TextLabel(StringDecoder.ResolveString(1296867048), layer.GetGeometryManager(), true);
				case ShapeKind.ArcArrow:
					return new ArcArrowShape(StringDecoder.DecryptString(65597238), layer.GetGeometryManager(), true);
				case ShapeKind.AngularDimension:
					return new AngularDimension(StringDecoder.DecodeString4(877434034), layer.GetGeometryManager(), true);
				case ShapeKind.Group:
					return new ShapeGroup(StringDecoder.DecodeString5(1122166639), layer.GetGeometryManager(), true);
				case ShapeKind.NestedGroup:
					return new ShapeGroup2(StringDecoder.DecodeString(1266591437), layer.GetGeometryManager(), true);
				case ShapeKind.DrillOperation:
					return new DrillOperation2(StringDecoder.Decode(1825513560), layer.GetGeometryManager(), ((AssimpModel)layer).GetBufferPool(), true);
				case ShapeKind.Mesh:
					return new MeshBody(StringDecoder.DecodeString4(877434034), layer.GetGeometryManager(), true);
			}
			return null;
		}
		/// <summary>
		/// Diese Funktion erzeugt eine Figur vom Typ <code>num</code> im Raum <code>room</code>.
		/// Sie bildet das statische Gegenstück zu CreateShape(ShapeKind form)
		/// </summary>
		public static Shape2 CreateFromType(ShapeKind num, GeometryManager room, BufferPool typ = null)
		{
			// Same kind-to-type mapping as CreateShape, but the caller supplies the geometry
			// manager. The optional buffer pool, null by default, goes only to Model and
			// DrillOperation.
			switch (num) {
				case ShapeKind.Connector:
					return new Connector2(StringDecoder.ResolveString(1296867048), room, true);
				case ShapeKind.AngledLine:
					return new AngledLine(StringDecoder.DecodeString4(877434034), room, true);
				case ShapeKind.Polyline:
					return new PolylineShape(StringDecoder.DecodeString(1266591437), room, true);
				case ShapeKind.Arc:
					return new ArcShape3(StringDecoder.DecodeString5(1122166639), room, true);
				case ShapeKind.RoundHandle:
					return new RoundHandle(StringDecoder.DecryptString(65597238), room, true);
				case ShapeKind.Ellipse:
					return new ArcShape2(StringDecoder.ResolveString2(2082973737), room, true);
				case ShapeKind.Spline:
					return new SplineCurve(StringDecoder.DecodeString3(1419167300), room, true);
				case ShapeKind.Text:
					if (DrillDocument.VersionNumber >= 2002u)
						return new TextShape(StringDecoder.DecryptString(65597238), room, true);
					else
						return new Drill2(StringDecoder.DecodeString4(877434034), room, true);
				case ShapeKind.Drill:
					return new Drill2(StringDecoder.DecodeString5(1122166639), room, true);
				case ShapeKind.Model:
					return new ModelGroup(StringDecoder.DecryptString(65597238), room, typ, true);
				case ShapeKind.Composite:
					return new CompositeShape(StringDecoder.DecodeString(1266591437), room, true);
				case ShapeKind.Sheet:
					return new SheetPart(StringDecoder.DecodeString3(1419167300), room, true);
				case ShapeKind.Dimension:
					return new AngleDimension(StringDecoder.ResolveString2(2082973737), room, true);
				case ShapeKind.TextLabel:
					return new TextLabel(StringDecoder.ResolveString3(1195819591), room, true);
				case ShapeKind.ArcArrow:
					return new ArcArrowShape(StringDecoder.DecodeString2(673209530), room, true);
				case ShapeKind.AngularDimension:
					return new AngularDimension(StringDecoder.Decode(1825513560), room, true);
				case ShapeKind.Group:
					return new ShapeGroup(StringDecoder.ResolveString(1296867048), room, true);
				case ShapeKind.NestedGroup:
					return new ShapeGroup2(StringDecoder.DecodeString4(877434034), room, true);
				case ShapeKind.DrillOperation:
					return new DrillOperation2(StringDecoder.ResolveString(1296867048), room, typ, true);
				case ShapeKind.Mesh:
					return new MeshBody(StringDecoder.Decode(1825513560), room, true);
			}
			return null;
		}
		/// <summary>
		/// Draws each shape with the layer's unit, the given z and extent into a PdfSharp
		/// XGraphics; a hidden group draws nothing.
		/// </summary>
		public void Draw(PdfSharp.Drawing.XGraphics gr, double z, Rect ext)
		{
			if (visible) {
				foreach (Shape2 figure in this) {
					figure.Draw(gr, layer.GetUnit(), z, ext);
				}
			}
		}
		/// <summary>
		/// An unchanged width does nothing. Otherwise lineScale is 1, becomes 2 from 0.7 and 3 from
		/// 1.4; for example 0.5 gives 1, 1.0 gives 2 and 2.0 gives 3. Every shape then receives the
		/// scale and width.
		/// </summary>
		private void ApplyLineWidth(double eWidth)
		{
			if (lineWidth != eWidth) {
				lineWidth = eWidth;
				lineScale = 1.0;
				if (eWidth >= 0.7)
					lineScale = 2.0;
				if (eWidth >= 1.4)
					lineScale = 3.0;
				foreach (Shape2 figure in this) {
					figure.SetScale(lineScale, eWidth);
				}
			}
		}

		private void SetSectionByName(string sectionName)
		{
			Section2 section = null;
			// The section is looked up only when the name passes Drill2.MatchesName. Any other
			// name yields null, which clears the section on every shape.
			if (Drill2.MatchesName(sectionName, StringDecoder.DecodeString3(1419167699), 796, 827))
				section = SectionList.Instance.BuildSections(sectionName);
			ApplySection(section);
		}
		private void ApplySection(Section2 section)
		{
			// Shapes are touched only when the section differs from the current anchor, but anchor
			// is assigned in both cases.
			if (section != anchor) {
				if (section == null) {
					foreach (Shape2 figure in this) {
						figure.Interpolation(null);
					}
				} else {
					foreach (Shape2 figure in this) {
						figure.Interpolation(section);
					}
				}
			}
			anchor = section;
		}
		#endregion

		/// <summary>
		/// Explicit IFontProvider members forward to the public property methods. GetCount yields
		/// 4, and IsModified yields CanClip, which is always false.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.SetProperty(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetPropertyValue(index); }
		string IFontProvider.GetLabel(int index) { return this.GetPropertyName(index); }
		int IFontProvider.GetCount() { return this.GetElementType(); }
		bool IFontProvider.IsModified() { return this.CanClip(); }
		int[] IFontProvider.GetIndexList() { return this.GetHandleIndices(); }
		int[] IFontProvider.FormatHelper() { return this.GetExcludedIndices(); }
	}
}
