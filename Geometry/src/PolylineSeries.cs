/*
 * Turns a rectangle into a closed five-point outline and colored vertices for a mesh held by the
 * context. Changing selection or fill color reallocates the mesh through RaiseChanged, since
 * selection changes the vertex count, while Refresh re-uploads into the existing mesh when active.
 * OnBoundsChanged issues the outline as a line strip, preceded when selected by a blended
 * two-triangle fill.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry;

public class PolylineSeries : ChartElement
{
	private bool selected;

	private Color fillColor;

	public void IsSelected(bool value)
	{
		this.selected = value;
		this.RaiseChanged();
	}

	public void FillColor(Color value)
	{
		fillColor = value;
		this.RaiseChanged();
	}

	public PolylineSeries(Rect rect, BufferManager manager)
		: base(manager)
	{
		this.BuildPoints(rect);
	}

	public void BuildPoints(Rect rect)
	{
		bounds = rect;
		points.Clear();
		points.Add(new Point3D(rect.Left, rect.Top, 0.0));
		points.Add(new Point3D(rect.Right, rect.Top, 0.0));
		points.Add(new Point3D(rect.Right, rect.Bottom, 0.0));
		points.Add(new Point3D(rect.Left, rect.Bottom, 0.0));
		// Repeating the top-left corner lets a line strip over five points close the outline with
		// four segments.
		points.Add(new Point3D(rect.Left, rect.Top, 0.0));
		if (!isActive)
		{
			this.RaiseChanged();
			return;
		}
		this.Refresh();
	}

	/// <summary>
	/// Releases the old mesh and allocates one sized to the new array, which holds 5 vertices
	/// unselected and 9 selected.
	/// </summary>
	protected override void RaiseChanged()
	{
		base.RaiseChanged();
		context.ReleaseMesh(resources);
		ColoredVertex[] value = CreateVertices();
		resources = context.AllocateMesh(value.Length, context.Device2().GetVertexFormat(), false);
		context.UploadData(resources, value);
	}

	public override void Refresh()
	{
		base.Refresh();
		if (isActive)
		{
			context.UploadIndexData(resources, CreateVertices());
		}
		else
		{
			this.RaiseChanged();
		}
	}

	private ColoredVertex[] CreateVertices()
	{
		ColoredVertex[] vertices;
		if (!selected)
		{
			vertices = new ColoredVertex[points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				vertices[i] = new ColoredVertex(points[i], color);
			}
		}
		else
		{
			vertices = new ColoredVertex[points.Count + 4];
			for (int j = 0; j < points.Count; j++)
			{
				vertices[j] = new ColoredVertex(points[j], color);
			}
			// The extra corners go top-left, top-right, bottom-left, bottom-right so a triangle
			// strip over them covers the rectangle with two triangles.
			vertices[points.Count] = new ColoredVertex(new Point3D(points[0].X, points[0].Y, points[0].Z), fillColor);
			vertices[points.Count + 1] = new ColoredVertex(new Point3D(points[1].X, points[1].Y, points[1].Z), fillColor);
			vertices[points.Count + 2] = new ColoredVertex(new Point3D(points[3].X, points[3].Y, points[3].Z), fillColor);
			vertices[points.Count + 3] = new ColoredVertex(new Point3D(points[2].X, points[2].Y, points[2].Z), fillColor);
		}
		return vertices;
	}

	protected override void OnInvalidated()
	{
	}

	protected override void OnBoundsChanged()
	{
		if (!this.selected)
		{
			context.SetIndexData(resources, context.Device2().GetLineStrip());
			return;
		}
		// The current blend settings are saved so they can be restored after the fill, before the
		// outline is issued.
		bool alphaBlend = context.Device2().GetAlphaBlendEnabled();
		CullMode2 sourceBlend = context.Device2().GetSourceBlend();
		CullMode2 destinationBlend = context.Device2().GetDestinationBlend();
		context.Device2().SetAlphaBlendEnabled(true);
		context.Device2().SetSourceBlend(CullMode2.InverseDestinationColor);
		context.Device2().SetDestinationBlend(CullMode2.DestinationAlpha);
		context.SetVertexRange(resources, context.Device2().GetTriangleStrip(), points.Count, 2);
		context.Device2().SetAlphaBlendEnabled(alphaBlend);
		context.Device2().SetSourceBlend(sourceBlend);
		context.Device2().SetDestinationBlend(destinationBlend);
		// Four primitives starting at vertex 0 span all five outline points.
		context.SetVertexRange(resources, context.Device2().GetLineStrip(), 0, 4);
	}
}
