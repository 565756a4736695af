using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class InteropHelpers : LayoutSection
	{
		public override void ReadSection(string[] lines)
		{
		}
		public override void ReadSection(StreamReader reader)
		{
		}
		public InteropHelpers(LayoutDocument document)
		: base(document)
		{
		}

		internal static void SetLightDirection(ref Light light, Vector3 direction, int key1, int key2)
		{
			light.Direction = direction;
		}

		internal static GridLength GetAutoGridLength(int key1, int key2)
		{
			return GridLength.Auto;
		}

		internal static object GetMatrixReference(PririTra.Script.Matrix3 matrix, int key1, int key2)
		{
			return matrix.reference;
		}

		internal static void SetXmlResolver(XmlTextReader reader, XmlResolver resolver, int key1, int key2)
		{
			reader.XmlResolver = resolver;
		}

		internal static IInputElement HitTestElement(UIElement element, Point point, int key1, int key2)
		{
			return element.InputHitTest(point);
		}

		internal static double GetFontSize(Control control, int key1, int key2)
		{
			return control.FontSize;
		}

		internal static AppDomain GetCurrentDomain(int key1, int key2)
		{
			return AppDomain.CurrentDomain;
		}
	}
}
