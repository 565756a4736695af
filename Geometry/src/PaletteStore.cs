/*
 * Keeps colors, values and buffer slices in three parallel lists that Add and Clear keep
 * index-aligned, so the index IndexOf finds for a color also reaches its value and slice.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Geometry;

internal sealed class PaletteStore
{
	private List<BufferSlice> slices = new List<BufferSlice>();

	private List<Color> colors = new List<Color>();

	private List<double> values = new List<double>();

	public void Clear()
	{
		this.colors.Clear();
		this.slices.Clear();
		values.Clear();
	}

	public bool Contains(Color color)
	{
		return this.colors.Contains(color);
	}

	public BufferSlice GetItem(int index)
	{
		return this.slices[index];
	}

	public void SetValue(int index, double value)
	{
		values[index] = value;
	}

	public double GetValue(int index)
	{
		return values[index];
	}

	public void Add(Color color, double value, BufferSlice slice)
	{
		this.colors.Add(color);
		values.Add(value);
		this.slices.Add(slice);
	}

	/// <summary>
	/// Returns the first match if a color was added twice, or -1 if absent, which GetItem and
	/// GetValue reject by throwing.
	/// </summary>
	public int IndexOf(Color color)
	{
		return this.colors.IndexOf(color);
	}
}
