/*
 * Keeps a list of glyph renderers, lets callers record and later compare how many of them are
 * non-child renderers, and hands out a renderer for a vertex count and color, creating one when
 * needed.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class SwatchList : List<GlyphRenderer>
	{
		private int savedCount;

		/// <summary>
		/// Entries whose IsChild is true are skipped, so an empty list or a list of only children
		/// gives zero.
		/// </summary>
		private int CountNonChild()
		{
			GlyphRenderer renderer = default(GlyphRenderer);
			int nonChildCount = 0;
			using (List<GlyphRenderer>.Enumerator enumerator = GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					renderer = enumerator.Current;
					if (renderer.IsChild)
					{
						continue;
					}
					nonChildCount++;
				}
			}
			return nonChildCount;
		}

		public bool HasChanged()
		{
			// Only non-child renderers are counted here, matching the count that SaveCount stores.
			return !((this.savedCount == this.CountNonChild()));
		}

		/// <summary>
		/// A later HasChanged sees only a change in this count, so swapping one non-child renderer
		/// for another still reports no change.
		/// </summary>
		public void SaveCount()
		{
			this.savedCount = this.CountNonChild();
		}

		public GlyphRenderer FindOrAdd(int vertexCount, Color color)
		{
			GlyphRenderer current = default(GlyphRenderer);
			GlyphRenderer created = default(GlyphRenderer);
			GlyphRenderer template = null;
			using (List<GlyphRenderer>.Enumerator enumerator = this.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					current = enumerator.Current;
					if ((current.VertexCount != vertexCount))
					{
						continue;
					}
					// The first renderer with the requested vertex count becomes the template,
					// whatever its color.
					if (template == null)
					{
						template = current;
					}
					if ((!((current.Color == color))))
					{
						continue;
					}
					return current;
				}
			}
			// With no renderer of that vertex count, nothing is created or added.
			if ((((template == null))))
			{
				return null;
			}
			// For example, with renderers (4, red) and (4, blue), a request for (4, green) copies
			// the red one with green; adding it lets the next identical request return it.
			created = new GlyphRenderer(template, color);
			this.Add(created);
			return created;
		}
	}
}
