using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on DrawingLayer, copied from DrawingLayer.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class DrawingLayer
	{
		internal static void ClearCollection(CollectionBase collection, int key1, int key2)
		{
			collection.Clear();
		}
	}
}
