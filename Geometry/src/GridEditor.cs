using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace Geometry
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class GridEditor : UserControl, IComponentConnector
	{
		internal Grid RootGrid;

		internal Grid ColumnGrid;

		internal ScrollBar HorizontalScrollBar;

		internal ScrollBar VerticalScrollBar;

		internal Rectangle SelectionRectangle;

		private bool _contentLoaded;

		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(StringDecoder.DecodeString2(673209437), UriKind.Relative);
				ElementEntry.LoadXaml(this, resourceLocator, 919, 923);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				RootGrid = (Grid)target;
				break;
			case 2:
				ColumnGrid = (Grid)target;
				break;
			case 3:
				HorizontalScrollBar = (ScrollBar)target;
				break;
			case 4:
				VerticalScrollBar = (ScrollBar)target;
				break;
			case 5:
				SelectionRectangle = (Rectangle)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
