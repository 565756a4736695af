/*
 * Holds a UI element with an active flag and an offset, readable through getter methods and
 * read-only properties. It also provides static wrappers that each make one framework call only
 * when check XOR key equals that wrapper's constant, and otherwise return a default or do nothing.
 * The static constructor runs Bootstrap.Initialize before any instance is created or any static
 * wrapper is used.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class ElementEntry
	{
		private bool isActive;

		private UIElement element;

		private double offset;

		public bool GetIsActive()
		{
			return isActive;
		}

		public double GetOffset()
		{
			return offset;
		}

		public UIElement GetElement()
		{
			return element;
		}

		[SecuritySafeCritical]
		static ElementEntry()
		{
			Bootstrap.Initialize();
		}

		/// <summary>
		/// Results 114 through 118 each select one of five fixed matrix cells. Any other result
		/// returns 0.0, so a mismatched key pair cannot be told apart from a real zero entry.
		/// </summary>
		internal static double SelectMatrixValue(ref Matrix3D matrix, int key, int check)
		{
			switch (check ^ key)
			{
			case 114:
				return matrix.M13;
			case 115:
				return matrix.M14;
			case 116:
				return matrix.M21;
			case 117:
				return matrix.M23;
			case 118:
				return matrix.M34;
			default:
				return 0.0;
			}
		}

		internal static int GetLargeChange(System.Windows.Forms.ScrollBar scrollBar, int key, int check)
		{
			switch (check ^ key)
			{
			case 74:
				return scrollBar.LargeChange;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Loads the component only when the XOR result is 12. For example, 919 ^ 923 is 12, so a
		/// call with that pair loads. Any other pair returns without loading anything.
		/// </summary>
		internal static void LoadXaml(object component, Uri resourceLocator, int key, int check)
		{
			if ((check ^ key) == 12)
			{
				Application.LoadComponent(component, resourceLocator);
			}
		}

		internal static ResourceDictionary GetResources(FrameworkElement element, int key, int check)
		{
			switch (check ^ key)
			{
			case 39:
				return element.Resources;
			default:
				return default(ResourceDictionary);
			}
		}

		internal static void SetVerticalAlignment(FrameworkElement element, VerticalAlignment alignment, int key, int check)
		{
			if ((check ^ key) == 14)
			{
				element.VerticalAlignment = alignment;
			}
		}

		internal static SlimDX.Result EnableDeviceLight(SlimDX.Direct3D9.Device device, int index, bool enable, int key, int check)
		{
			switch (check ^ key)
			{
			case 50:
				return device.EnableLight(index, enable);
			default:
				return default(SlimDX.Result);
			}
		}

		public bool IsVisible
		{
			get { return this.isActive; }
		}

		public double Offset
		{
			get { return this.offset; }
		}

		public UIElement Visual
		{
			get { return this.element; }
		}
	}
}
