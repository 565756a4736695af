/*
 * Image asset backed by a Direct3D 9 texture loaded from a file. SetSource stores the path and
 * loads the texture at the renderer's quality setting; Draw binds the texture to a sampler stage,
 * and Erase clears that stage.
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
	using Point = System.Windows.Point;
	using System.IO;
	public class TextureAsset : ImageAsset
	{
		private Direct3D9Renderer d3dRenderer;
		private SlimDX.Direct3D9.Texture texture;
		private bool disposed;
		public TextureAsset(SceneRenderer renderer) : base(renderer) {
			// Direct cast, so a renderer of any other type throws InvalidCastException here.
			this.d3dRenderer = (Direct3D9Renderer)renderer;
			texture = null;
		}
		public override void Dispose() {
			// The disposed flag makes repeat calls skip releasing the texture.
			if(!disposed) {
				disposed = true;
				if (texture != null)
					texture.Dispose();
				texture = null;
			}
			base.Dispose();
		}
		public override bool SetSource (string path) {
			// A missing file returns false and leaves the stored path as it was; a failed load
			// logs the message and also returns false, but the path is already stored by then.
			if (!File.Exists(path))
				return false;
			try {
				base.SetSource(path);
				texture = Texture.FromFile(d3dRenderer.Device, path, Usage.None, ((Direct3D9Renderer)engine).Quality);
				return true;
			} catch(Exception ex) {
				FileLogger.Write(ex.Message);
				return false;
			}
		}
		public override void Draw(int stage = 0) {
			d3dRenderer.Device.SetTexture(stage, texture);
		}
		public override void Erase(int stage = 0) {
			// Passing null unbinds whatever texture the stage holds, not only this asset's.
			d3dRenderer.Device.SetTexture(stage, null);
		}
	}
}
