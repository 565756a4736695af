/*
 * Base type for an image asset known by its source path, with an optional WPF Image and its size.
 * SetSource only stores the path, and Load builds the Image from that path and records its width
 * and height, so Load needs SetSource first. Draw, Erase and Dispose do nothing here, for
 * subclasses such as TextureAsset to override. The Get methods, Initialize, Bind and Unbind
 * forward to these members.
 */
namespace Geometry
{
	using System;

	using SlimDX;
	using SlimDX.Direct3D9;

	using System.Drawing.Text;



	using Vector3 = SlimDX.Vector3;
	using Vector4 = SlimDX.Vector4;
	using Matrix = SlimDX.Matrix;
	using Rectangle = System.Drawing.Rectangle;

	using System.Windows.Controls;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using Point = System.Windows.Point;
	public class ImageAsset : IDisposable
	{
		protected SceneRenderer engine;
		protected string source;
		protected System.Windows.Controls.Image picture;
		protected double width;
		protected double height;
		public string Source() { return source; }
		public double Width() { return width; }
		public double Height() { return height; }
		public Image Picture() { return picture; }
		public ImageAsset(SceneRenderer renderer)
		{
			engine = renderer;
		}

		public virtual void Dispose(){}

		public virtual void Draw(int stage = 0) { }
		public virtual void Erase(int stage = 0) { }

		public virtual bool SetSource (string path) {
			source = path;
			return true;
		}

		public virtual void Load() {
			picture = new System.Windows.Controls.Image();
			// new Uri(source) needs an absolute path or URI; a relative path makes the Uri
			// constructor throw.
			picture.Source = new BitmapImage(new Uri(source));

			// Stretch.None keeps the Image at the bitmap's own size instead of scaling it to its
			// container.
			picture.Stretch = System.Windows.Media.Stretch.None;	

			// ImageSource sizes are in device-independent units, so they differ from pixel counts
			// when the file's DPI is not 96.
			width = picture.Source.Width;
			height = picture.Source.Height;
		}

		public string GetPath() { return Source(); }
		public double GetWidth() { return Width(); }
		public double GetHeight() { return Height(); }
		public Image GetImage() { return Picture(); }

		/// <summary>Loads the picture from the source path.</summary>
		public void Initialize() { Load(); }

		/// <summary>Binds the picture to the given sampler stage for drawing.</summary>
		public void Bind(int stage) { Draw(stage); }

		public void Unbind(int stage) { Erase(stage); }

		/// <summary>
		/// Each of these static helpers ignores both key arguments and returns the plain result,
		/// e.g. SignOf(-5, a, b) returns -1.
		/// </summary>
		internal static Matrix GetIdentityMatrix(int key1, int key2)
		{
			return Matrix.Identity;
		}

		internal static int GetMinutes(ref TimeSpan span, int key1, int key2)
		{
			return span.Minutes;
		}

		internal static string ObjectToString(object value, int key1, int key2)
		{
			return value.ToString();
		}

		internal static int SignOf(int value, int key1, int key2)
		{
			return Math.Sign(value);
		}
	}
}
