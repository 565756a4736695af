/*
 * Keeps a 3D shape as a list of facet layers plus, while back faces are shown, a matching list of
 * copies whose facets have their vertex order reversed, so both sides of each surface can be
 * drawn. Finish, GetInputs and GetAnchors build those reversed copies from the current layers, and
 * Apply, UpdateLayout and the transform and clip hooks keep both lists in step. OnUpdate draws
 * both lists under a lock with culling turned off, an optional clip plane and, when highlighted, a
 * bounding box drawn with depth testing off. Invalidate waits for a running draw to finish before
 * invalidating. Nine indexed properties expose bounds, sizes, facet count, the enabled flag and
 * the fill color, and only the front layers go to and from a stream.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.IO;
using PririTra.Script;

namespace Geometry {
public class CompositeShape2 : PathNode {
/// <summary>
/// Front layers; these are the only layers that are cloned, serialized and counted in the
/// facet-count property.
/// </summary>
private List<Layer2> layers;
/// <summary>
/// Reversed-winding copies of the front layers, one per front layer; they are derived data, never
/// persisted, and rebuilt by Finish or lazily by GetInputs and GetAnchors.
/// </summary>
private List<Layer2> backLayers;
/// <summary>
/// Box mesh around Bounds3D; it is rebuilt on every ComputeBounds2 and drawn only while the shape
/// is highlighted.
/// </summary>
private ShapeBuilder boundingBox;
/// <summary>
/// Controls whether back layers are built and whether culling is disabled while drawing; it starts
/// true, and GetAnchors forces it back to true.
/// </summary>
private bool showBackFaces;
/// <summary>
/// Set for the length of a draw in OnUpdate; Invalidate spins on it.
/// </summary>
private bool isDrawing;
/// <summary>
/// Set while Invalidate runs, so that OnUpdate skips drawing instead of racing it.
/// </summary>
private bool isInvalidating;

/// <summary>
/// Returns the live list, not a copy; changes made through it affect the shape directly, unlike
/// GetInputs and GetOutputs.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]public List<Layer2> GetParts() {
return layers;}

/// <summary>
/// Only sets the flag; back layers are not added or removed until the next Finish, GetInputs or
/// render.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]public void SetExpanded(bool value) {
showBackFaces = value;}

[System.Runtime.CompilerServices.SpecialName]public override BufferFactory GetRenderer() {
return Renderer;}

[System.Runtime.CompilerServices.SpecialName]public override void SetRenderer(BufferFactory value) {
Renderer = value;}

public CompositeShape2(string name, BufferManager manager, BufferFactory factory, bool register = true) : base(name, manager, factory, register) {
	Anchor = ShapeKind.Composite;
	layers = new List<Layer2>();
	backLayers = new List<Layer2>();
	IsFocusable = true;
	showBackFaces = true;
	// A default name is replaced by localized text, a separator and the depth, so new instances
	// get distinct names.
	if (Name == StringDecoder.DecryptString2(920046895)) {
		Name = DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390533130)) + StringDecoder.DecodeString(1390533125) + Depth.ToString();
	}
}

/// <summary>
/// Moves every front and back layer onto the new manager and factory and rebuilds its vertices, so
/// that none of them keeps buffers from the previous device.
/// </summary>
public override void Apply(BufferManager manager, BufferFactory factory) {
	base.Apply(manager, factory);
	foreach (Layer2 layer in layers) {
		layer.Attach(manager, factory);
		layer.RebuildVertices();
	}
	foreach (Layer2 backLayer in backLayers) {
		backLayer.Attach(manager, factory);
		backLayer.RebuildVertices();
	}
}

public override void Dispose() {
	ClearLayers();
	base.Dispose();
}


/// <summary>
/// Releases each layer's bounds before emptying both lists, then disposes the box mesh.
/// </summary>
private void ClearLayers() {
	foreach (Layer2 layer in layers) {
		layer.ClearBounds();
	}
	layers.Clear();
	foreach (Layer2 backLayer in backLayers) {
		backLayer.ClearBounds();
	}
	backLayers.Clear();
	if (boundingBox != null) {
		boundingBox.Dispose();
	}
}

/// <summary>
/// The copy receives clones of the front layers only; its back layers are rebuilt from those clones
/// when next needed.
/// </summary>
protected override object CreateInstance(bool register) {
	CompositeShape2 copy = new CompositeShape2(StringDecoder.DecodeString3(1596659218), Style, Renderer, register);
	copy.showBackFaces = showBackFaces;
	foreach (Layer2 layer in layers) {
		copy.layers.Add(layer.Clone());
	}
	return copy;
}

/// <summary>
/// Discards this shape's own layers, clones the source's, and then calls Finish so that colors,
/// buffers, back layers and bounds all match the new geometry before the base copy logic runs.
/// </summary>
protected override void OnCopied(PathNode source) {
	CompositeShape2 original = (CompositeShape2)source;
	showBackFaces = original.showBackFaces;
	ClearLayers();
	foreach (Layer2 layer in original.layers) {
		layers.Add(layer.Clone());
	}
	this.Finish();
	base.OnCopied(source);
	}
protected override PathNode CreateEmpty() {
	return new CompositeShape2(StringDecoder.DecryptString4(1188681552), Style, Renderer, true);
	}
/// <summary>
/// The old box is disposed before a new one is built from the fresh bounds, so only one box mesh is
/// held at a time.
/// </summary>
protected override void ComputeBounds2() {
	Bounds3D = this.GetBounds3D2();
	if (boundingBox != null) {
		boundingBox.Dispose();
	}
	boundingBox = ShapeBuilder.CreateBox(Style, Bounds3D, MeshKind.Default, ColorPacker.ToInt(EndColor));
	base.ComputeBounds2();
	}

public override void Initialize() {
	foreach (Layer2 layer in layers) {
		layer.ResetAll();
	}
	// Back layers are reset only while back faces are shown.
	if (showBackFaces) {
		foreach (Layer2 backLayer in backLayers) {
			backLayer.ResetAll();
		}
	}
	base.Initialize();
}

/// <summary>
/// With no layers the result stays the empty bounds; otherwise it starts from the first layer's box
/// and grows by union with each later one, so with three layers there are two unions.
/// </summary>
protected override Rect3D GetBounds3D2() {
	Rect3D bounds = Circle.GetEmptyBounds(287, 295);
	if (layers.Count > 0) {
		bounds = layers[0].GetBounds();
	}
	for (int i = 1; i < layers.Count; i++) {
		ScriptPanel.UnionBounds(ref bounds, layers[i].GetBounds(), 589, 588);
	}
	return bounds;
}

///実際のデータを新しいリストにする（参照ではない）
public override List<Layer2> GetInputs() {
	// Capacity is doubled because back layers, one per front layer, follow the front layers in the
	// result.
	List<Layer2> result = new List<Layer2>(layers.Count * 2);
	result.AddRange(layers);
	if (showBackFaces) {
		// Back layers are built only when none exist yet, so an existing set is returned unchanged
		// even if the front layers have changed since it was built.
		if (layers.Count > 0 && backLayers.Count == 0) {
			foreach (Layer2 layer in layers) {
				Layer2 backLayer = new Layer2();
				backLayer.SetColor(layer.GetColor());
				foreach (Facet facet in layer) {
					// Passing the vertices as C, B, A flips each triangle's winding, so the copy
					// faces the opposite way.
					backLayer.Add(new Facet(facet.GetVertexC(), facet.GetVertexB(), facet.GetVertexA()));
				}
				backLayer.Attach(Style, Renderer);
				backLayer.RebuildVertices();
				backLayers.Add(backLayer);
			}
		}
	}
	result.AddRange(backLayers);
	return result;
}

public override List<Layer2> GetOutputs() {
	List<Layer2> result = new List<Layer2>(layers.Count);
	result.AddRange(layers);
	return result;
}


///リストデータも再生成
public override List<Layer2> GetAnchors() {
	showBackFaces = true;
	// Unlike GetInputs, the result holds only the back layers.
	List<Layer2> result = new List<Layer2>(layers.Count);
	if (layers.Count > 0 && backLayers.Count == 0) {
		foreach (Layer2 layer in layers) {
			Layer2 backLayer = new Layer2();
			backLayer.SetColor(layer.GetColor());
			foreach (Facet facet in layer) {
				backLayer.Add(new Facet(facet.GetVertexC(), facet.GetVertexB(), facet.GetVertexA()));
			}
			backLayer.Attach(Style, Renderer);
			backLayer.RebuildVertices();
			backLayers.Add(backLayer);
		}
	}
	result.AddRange(backLayers);
	return result;
}

public override bool Finish() {
	foreach (Layer2 layer in layers) {
		layer.SetColor(FillColor);
		layer.Invalidate();
		layer.Attach(Style, Renderer);
		layer.RebuildVertices();
	}
	// Unlike GetInputs, this rebuilds the reversed copies from the current layers, releasing any
	// set already present first.
	if (showBackFaces) {
		foreach (Layer2 oldBackLayer in backLayers) {
			oldBackLayer.ClearBounds();
		}
		backLayers.Clear();
		foreach (Layer2 layer in layers) {
			Layer2 backLayer = new Layer2();
			backLayer.SetColor(layer.GetColor());
			foreach (Facet facet in layer) {
				backLayer.Add(new Facet(facet.GetVertexC(), facet.GetVertexB(), facet.GetVertexA()));
			}
			backLayer.Attach(Style, Renderer);
			backLayer.RebuildVertices();
			backLayers.Add(backLayer);
		}
	}
	Initialized = true;
	this.ComputeBounds2();
	return true;
}

protected override void UpdateLayout() {
	base.UpdateLayout();
	if (Initialized) {
		// The first layer's color stands for all of them; when it differs from FillColor, or the
		// shape is dirty, every layer is recolored and its vertices rebuilt.
		if (layers.Count > 0 && (FillColor != layers[0].GetColor() || IsDirty)) {
			foreach (Layer2 layer in layers) {
				layer.SetColor(FillColor);
				layer.RebuildVertices();
			}
			foreach (Layer2 backLayer in backLayers) {
				backLayer.SetColor(FillColor);
				backLayer.RebuildVertices();
			}
		}
	}
	else {
		if (layers.Count > 0 && (FillColor != layers[0].GetColor() || IsDirty)) {
			foreach (Layer2 layer in layers) {
				layer.SetColor(FillColor);
			}
			foreach (Layer2 backLayer in backLayers) {
				backLayer.SetColor(FillColor);
			}
		}
	}
}


/// <summary>
/// Brings the layer colors into line with FillColor as a side effect, and always returns true.
/// </summary>
protected override bool HasChildren() {
	if (layers.Count > 0 && FillColor != layers[0].GetColor()) {
		foreach (Layer2 layer in layers) {
			layer.SetColor(FillColor);
		}
		foreach (Layer2 backLayer in backLayers) {
			backLayer.SetColor(FillColor);
		}
	}
	return true;
}

public override void Invalidate() {
	isInvalidating = true;
	// Yields through ControlHelpers.Initialize until the current draw ends, and stops waiting
	// early if the application is closing.
	while (isDrawing) {
		if (AppPaths.IsClosing()) {
			break;
		}
		ControlHelpers.Initialize();
	}
	base.Invalidate();
	isInvalidating = false;
}

protected override void OnUpdate() {
	lock (this) {
		if (Initialized) {
			if (isInvalidating) {
				return;
			}
			isDrawing = true;
			bool clipped = false;
			int plane = 0;
			// A tag of type object[] carries the clip plane index at [0] and its origin at [1];
			// the plane's normal is fixed to +Z.
			if (GetTag() != null && GetTag() is object[]) {
				clipped = true;
				plane = (int)((object[])GetTag())[0];
				Point3D origin = (Point3D)((object[])GetTag())[1];
				Style.Device2().SetClipPlane(plane, origin, new Point3D(0, 0, 1));
				Style.Device2().EnableClipPlane(plane);
			}

			// The cull mode is saved so that it can be restored after both layer lists have been
			// drawn with culling off.
			CullMode cullMode = Style.Device2().GetCullMode();
			if (showBackFaces) {
				Style.Device2().SetCullMode(CullMode.None);
			}
			foreach (Layer2 layer in layers) {
				layer.Render();
			}
			foreach (Layer2 backLayer in backLayers) {
				backLayer.Render();
			}
			if (showBackFaces) {
				Style.Device2().SetCullMode(cullMode);
			}
			if (IsHighlighted) {
				if (boundingBox != null) {
					bool zEnable = Style.Device2().GetZEnable();
					Style.Device2().SetZEnable(false);
					// If refreshing the box fails, the bounds and box are rebuilt, and depth
					// testing is still restored afterwards.
					try {
						boundingBox.Refresh();
					} catch {
						ComputeBounds2();
					}
					Style.Device2().SetZEnable(zEnable);
				}
			}
			if (clipped) {
				Style.Device2().DisableClipPlane(plane);
			}
			isDrawing = false;
		}
	}
}

///positionを移動して更新
protected override bool CanTransform(Matrix3D matrix) {
	lock (this) {
		foreach (Layer2 layer in layers) {
			layer.Transform(matrix);
		}
		foreach (Layer2 backLayer in backLayers) {
			backLayer.Transform(matrix);
		}
	}
	// The layers are transformed in place, and the method always returns false.
	return false;
}

protected override void GetParts(Point3D point) {
	lock (this) {
	foreach (Layer2 layer in layers) {
		foreach (Facet facet in layer) {
			facet.ClipZ(point);
		}
	}
	foreach (Layer2 backLayer in backLayers) {
		foreach (Facet facet in backLayer) {
			facet.ClipZ(point);
		}
	}
}
}

protected override void OnPointInserted(Point3D point) {
	lock (this) {
	foreach (Layer2 layer in layers) {
		foreach (Facet facet in layer) {
			facet.ClipX(point);
		}
	}
	foreach (Layer2 backLayer in backLayers) {
		foreach (Facet facet in backLayer) {
			facet.ClipX(point);
		}
	}
}

}

protected override void OnPointChanged(Point3D point) {
	lock (this) {
	foreach (Layer2 layer in layers) {
		foreach (Facet facet in layer) {
			facet.ClipY(point);
		}
	}
	foreach (Layer2 backLayer in backLayers) {
		foreach (Facet facet in backLayer) {
			facet.ClipY(point);
		}
	}
}

}

/// <summary>
/// Returns whether any facet in either list was hit; distance becomes the smallest start-to-hit
/// distance, or stays double.MaxValue when nothing is hit.
/// </summary>
public override bool TryIntersect(Point3D start, Point3D end, ref double distance) {
	bool hit = false;
	distance = double.MaxValue;
	Point3D intersection = new Point3D();
	foreach (Layer2 layer in layers) {
		foreach (Facet facet in layer) {
			if (facet.Intersect(start, end, ref intersection)) {
				hit = true;
				double current = Point3DExtensions.Distance3D(start, intersection);
				if (current < distance) {
					distance = current;
				}
			}
		}
	}
	foreach (Layer2 backLayer in backLayers) {
		foreach (Facet facet in backLayer) {
			if (facet.Intersect(start, end, ref intersection)) {
				hit = true;
				double current = Point3DExtensions.Distance3D(start, intersection);
				if (current < distance) {
					distance = current;
				}
			}
		}
	}
	return hit;
}

public override string GetLabel(int index) {
	switch (index) {
		case 0:
			return StringDecoder.DecodeString(1390533124);
		case 1:
			return StringDecoder.DecryptString(428062918);
		case 2:
			return StringDecoder.DecryptString2(920046970);
		case 3:
			return StringDecoder.DecodeText(1401822782);
		case 4:
			return StringDecoder.DecryptString3(871140323);
		case 5:
			return StringDecoder.DecodeString(1390533127);
		case 6:
			return StringDecoder.DecryptString(428062919);
		case 7:
			return StringDecoder.DecryptString2(920046967);
		case 8:
			return StringDecoder.DecodeText(1401822755);
		default:
			break;
	}
	return StringDecoder.DecryptString3(871140242);
}

public override object GetValue(int index) {
	switch (index) {
		case 0:
			return ChartPanel.SelectAxis(ref Bounds3D, 326, 378);
		case 1:
			return ChartPanel.SelectAxis(ref Bounds3D, 393, 436);
		case 2:
			return ChartPanel.SelectAxis(ref Bounds3D, 379, 325);
		case 3:
			return ValueConverter.GetSizeX(ref Bounds3D, 540, 532);
		case 4:
			return ScriptWindow.GetSizeY(ref Bounds3D, 111, 63);
		case 5:
			return Shape.GetSizeZ(ref Bounds3D, 579, 586);
		case 6:
			// Counts the facets of the front layers only, so back copies do not double the total.
			int count = 0;
			foreach (Layer2 layer in layers) {
				count += layer.Count;
			}
			return count;
		case 7:
			return IsEnabled;
		case 8:
			return FillColor;
		default:
			break;
	}
	return null;
}

public override bool Invalidate(int index, object value) {
	switch (index) {
		// Enabling or disabling returns false early without setting the dirty flags or calling the
		// base; a real change also resets FillColor to the host canvas default color.
		case 7:
			if (IsEnabled == (bool)value) {
				return false;
			}
			if (Initialized) {
				this.NotifyRedrawn();
			}
			IsEnabled = (bool)value;
			if (this.GetHostCanvas() != null) {
				FillColor = this.GetHostCanvas().GetDefaultColor();
			}
			if (Initialized) {
				this.OnChanged(EventArgs.Empty);
				this.UpdateLayout();
			}
			return false;
		case 8:
			// The color is only reassigned when it differs from the current one; either way the
			// code falls through to mark the shape dirty.
			if (ColorParser.FromObject(value) != FillColor) {
				if (Initialized) {
					this.NotifyRedrawn();
				}
				FillColor = ColorParser.FromObject(value);
				if (Initialized) {
					this.OnChanged(EventArgs.Empty);
					this.UpdateLayout();
				}
			}
			break;
		default:
			break;
	}
	IsDirty = true;
	IsDirty2 = true;
	base.Invalidate(index, value);
	this.UpdateLayout();
	return true;
}

public override int GetCount() {
	return 9;
}

/// <summary>
/// While enabled, only the fill color index is reported.
/// </summary>
public override int[] GetIndices() {
	if (IsEnabled == false) {
		return base.GetIndices();
	}
	int[] indices = new int[1];
	indices[0] = 8;
	return indices;
	}

/// <summary>
/// Only a matching property name replaces the front layers; UpdateLayout runs for every property so
/// that the layer colors follow FillColor.
/// </summary>
protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document) {
	if (name == StringDecoder.DecodeString3(1596659275)) {
		layers = LayerExtensions.ReadLayers(reader);
	}
	this.UpdateLayout();
}

/// <summary>
/// Only front layers are written, since back layers can be rebuilt from them.
/// </summary>
protected override void WriteExtra(BinaryWriter writer) {
	LayerExtensions.WriteNamedLayers(writer, StringDecoder.DecodeString4(978986956), layers);
}

}
}
