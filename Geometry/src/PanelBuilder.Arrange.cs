/*
 * Aligns a list of path nodes against its first node along one axis and centres the whole drawing
 * on a computed point. Each Arrange…List method moves every later node by a pure translation,
 * matching the SelectAxis value, that value plus a size, or a midpoint. The parameterless versions
 * run the same logic on Selected. Each batch of transforms sits between OnRendered and OnMeasured.
 * DrawOutline moves every node in every layer of Parts so that a centre point, from the first
 * selected contour's first polygon or else from the first selected shape's bounds, lands on the
 * X–Y origin, then clears the selection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media.Media3D;
using PririTra.Script;

namespace Geometry
{
	public partial class PanelBuilder : CadObject
	{
		/// <summary>
		/// Both keys are ignored; the result is always the Windows Forms application's current
		/// culture.
		/// </summary>
		internal static CultureInfo ResolveCulture(int key1, int key2)
		{
			return global::System.Windows.Forms.Application.CurrentCulture;
		}

		public void ArrangeItems(List<PathNode> items)
		{
			// With zero or one item there is nothing to align against, so neither OnRendered nor
			// OnMeasured is called.
			if (items.Count > 1)
			{
				OnRendered();
				// The first item is the fixed reference and is never moved; its bounds are read
				// once, before any later item is transformed.
				Rect3D reference = items[0].GetBounds3D();
				int index = 1;
				for (; index < items.Count; index++)
				{
					// The default Matrix3D is identity in WPF, so after TranslateMatrix it holds
					// only the computed offset.
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// The offset is the reference's SelectAxis value plus its GetSizeZ, minus the
					// same sum for the item; e.g. reference 2 + 3 = 5 and item 1 + 1 = 2 give a Z
					// shift of 3, after which both sums are equal.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(0.0, 0.0, ChartPanel.SelectAxis(ref reference, 662, 680) + Shape.GetSizeZ(ref reference, 406, 415) - (ChartPanel.SelectAxis(ref itemBounds, 1012, 970) + Shape.GetSizeZ(ref itemBounds, 838, 847))), 193, 143);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeShapes()
		{
			// Selected is passed straight through, so it gets the same count check as a list
			// passed in directly.
			ArrangeShapesList(Selected);
		}

		public void ArrangeShapesList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				for (int index = 1; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// Only the SelectAxis values are compared here, with no size term, so the item
					// moves along Z until those values match.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(0.0, 0.0, ChartPanel.SelectAxis(ref reference, 195, 253) - ChartPanel.SelectAxis(ref itemBounds, 1013, 971)), 833, 783);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeFigures()
		{
			ArrangeFiguresList(Selected);
		}

		public void ArrangeFiguresList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				for (int index = 1; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// The same pattern on X: reference value minus item value, so 10 − 4 moves the
					// item by +6.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(ChartPanel.SelectAxis(ref reference, 763, 711) - ChartPanel.SelectAxis(ref itemBounds, 778, 822), 0.0, 0.0), 497, 447);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeCells()
		{
			ArrangeCellsList(Selected);
		}

		public void ArrangeCellsList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				int index = 1;
				for (; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// Matches the X sum of SelectAxis and GetSizeX rather than the SelectAxis
					// value alone.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(ChartPanel.SelectAxis(ref reference, 855, 875) + ValueConverter.GetSizeX(ref reference, 209, 217) - (ChartPanel.SelectAxis(ref itemBounds, 789, 809) + ValueConverter.GetSizeX(ref itemBounds, 148, 156)), 0.0, 0.0), 777, 839);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeRows()
		{
			ArrangeRowsList(Selected);
		}

		public void ArrangeRowsList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				for (int index = 1; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// The same pattern on Y, with SelectAxis values only.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(0.0, ChartPanel.SelectAxis(ref reference, 568, 517) - ChartPanel.SelectAxis(ref itemBounds, 717, 752), 0.0), 479, 401);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeColumns()
		{
			ArrangeColumnsList(Selected);
		}

		public void ArrangeColumnsList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				int index = 1;
				for (; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// Matches the Y sum of SelectAxis and GetSizeY.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(0.0, ChartPanel.SelectAxis(ref reference, 32, 29) + ScriptWindow.GetSizeY(ref reference, 197, 149) - (ChartPanel.SelectAxis(ref itemBounds, 29, 32) + ScriptWindow.GetSizeY(ref itemBounds, 174, 254)), 0.0), 273, 351);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeBlocks()
		{
			ArrangeBlocksList(Selected);
		}

		public void ArrangeBlocksList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				int index = 1;
				for (; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// Half-size terms line up midpoints: reference 0 + 10/2 = 5 and item 4 + 2/2 =
					// 5 give no shift, while an item at 1 would move by −1.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(ChartPanel.SelectAxis(ref reference, 655, 691) + ValueConverter.GetSizeX(ref reference, 259, 267) / 2.0 - (ChartPanel.SelectAxis(ref itemBounds, 355, 351) + ValueConverter.GetSizeX(ref itemBounds, 630, 638) / 2.0), 0.0, 0.0), 435, 509);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeGroups()
		{
			ArrangeGroupsList(Selected);
		}

		public void ArrangeGroupsList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				int index = 1;
				for (; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// The Y counterpart of the midpoint alignment in ArrangeBlocksList.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(0.0, ChartPanel.SelectAxis(ref reference, 526, 563) + ScriptWindow.GetSizeY(ref reference, 775, 855) / 2.0 - (ChartPanel.SelectAxis(ref itemBounds, 647, 698) + ScriptWindow.GetSizeY(ref itemBounds, 774, 854) / 2.0), 0.0), 261, 331);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void ArrangeStacks()
		{
			ArrangeStacksList(Selected);
		}

		public void ArrangeStacksList(List<PathNode> items)
		{
			if (items.Count > 1)
			{
				OnRendered();
				Rect3D reference = items[0].GetBounds3D();
				int index = 1;
				for (; index < items.Count; index++)
				{
					Matrix3D matrix = default(Matrix3D);
					Rect3D itemBounds = items[index].GetBounds3D();
					// The Z counterpart of the midpoint alignment.
					PointExtensions.TranslateMatrix(ref matrix, new Vector3D(0.0, 0.0, ChartPanel.SelectAxis(ref reference, 187, 133) + Shape.GetSizeZ(ref reference, 750, 743) / 2.0 - (ChartPanel.SelectAxis(ref itemBounds, 378, 324) + Shape.GetSizeZ(ref itemBounds, 282, 275) / 2.0)), 533, 603);
					items[index].ApplyTransform(matrix);
				}
				OnMeasured();
			}
		}

		public void DrawOutline()
		{
			// With nothing selected, nothing moves and ClearSelection is not reached.
			if (Selected.Count <= 0)
			{
				return;
			}
			ContourSet contour = null;
			foreach (PathNode node in Selected)
			{
				// Only the first selected node reporting ShapeKind.Contour is used; if the cast to
				// ContourSet yields null, the bounds branch runs instead.
				if (node.GetAnchor() == ShapeKind.Contour)
				{
					contour = node as ContourSet;
					break;
				}
			}
			Matrix3D matrix = default(Matrix3D);
			if (contour != null && contour.GetViewBounds().Count > 0)
			{
				Polygon2 polygon = contour.GetViewBounds()[0];
				double area = 0.0;
				double centerX = 0.0;
				double centerY = 0.0;
				List<Point3D> points = polygon.ToPoints();
				// Fewer than three points leave the centre at 0, 0, so the translation is zero.
				if (points.Count > 2)
				{
					// The shoelace sums run over consecutive pairs from the first point to the
					// last; the closing edge counts only if ToPoints repeats the starting point.
					for (int index = 0; index < points.Count - 1; index++)
					{
						Point3D current = points[index];
						Point3D next = points[index + 1];
						// Taking ReadPointX and ReadPointY as coordinates, the square
						// (0,0),(2,0),(2,2),(0,2),(0,0) gives crosses 0, 4, 4 and 0, so the area
						// is 8/2 = 4; both centre sums are 24, giving 24/(6·4) = 1 for each
						// coordinate.
						double cross = ScriptPanel2.ReadPointX(ref current, 72, 109) * PropertyEditorWindow.ReadPointY(ref next, 889, 841) - ScriptPanel2.ReadPointX(ref next, 365, 328) * PropertyEditorWindow.ReadPointY(ref current, 370, 322);
						area += cross;
						centerX += (ScriptPanel2.ReadPointX(ref current, 622, 587) + ScriptPanel2.ReadPointX(ref next, 1016, 989)) * cross;
						centerY += (PropertyEditorWindow.ReadPointY(ref current, 116, 68) + PropertyEditorWindow.ReadPointY(ref next, 422, 406)) * cross;
					}
					area /= 2.0;
					// A zero signed area, as with collinear points, would divide by zero, so the
					// centre falls back to 0.
					centerX = area != 0.0 ? centerX / (6.0 * area) : 0.0;
					centerY = area != 0.0 ? centerY / (6.0 * area) : 0.0;
				}
				// Negating the centre moves it to the origin, and Z is left unchanged.
				PointExtensions.TranslateMatrix(ref matrix, new Vector3D(-centerX, -centerY, 0.0), 337, 287);
			}
			else
			{
				// The offset here is the centre of the first selected shape's bounds in X and Y.
				Rect3D bounds = Selected[0].GetBounds3D();
				// For example, an X of 4 and a GetSizeX of 6 give an X offset of −7.
				PointExtensions.TranslateMatrix(ref matrix, new Vector3D(-(bounds.X + ValueConverter.GetSizeX(ref bounds, 562, 570) / 2.0), -(bounds.Y + ScriptWindow.GetSizeY(ref bounds, 849, 769) / 2.0), 0.0), 840, 774);
			}
			OnRendered();
			// The offset goes to every node in every layer of Parts, not only to the selection, so
			// the whole drawing shifts together.
			foreach (Layer3 layer in Parts)
			{
				foreach (PathNode node in layer)
				{
					node.ApplyTransform(matrix);
				}
			}
			OnMeasured();
			// The selection is cleared only after the move, because Selected was read above to
			// find the centre.
			ClearSelection();
		}
	}
}
