using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry {
    public class TextOverlay : TextLayer {
        Font font;
        D3DDevice renderHost;
        Sprite sprite;
        Mutex mutex;

        bool measuring;
        bool busy;

        public TextOverlay(D3DFontHost host, System.Drawing.Font systemFont)
            : base(host, systemFont) {
            renderHost = host as D3DDevice;
            font = new Font(renderHost.GetWidth(), systemFont);
            sprite = new Sprite(renderHost.GetWidth());
            renderHost.AddLoaded(OnHostEvent);
            // Named mutex: every instance built with the same instance id opens the same OS mutex,
            // so text calls are serialized across those instances and processes too.
            mutex = new Mutex(false, "AvalonD" + Win32Api.Gdi.GetInstanceId().ToString());
        }

        void OnHostEvent(object sender, EventArgs e) {
            Dispose();
        }

        public override void Dispose() {
            // A null font marks this object as already disposed, so repeated calls return at once.
            if (font == null)
                return;

            renderHost.AddPresenting(OnHostEvent);
            font.Dispose();
            sprite.Dispose();

            font = null;
            sprite = null;
            mutex.Dispose();
        }

        public override Rect MeasureText(string text) {
            if (text == null)
                throw new ArgumentNullException("text", "Text is null");

            // Returned unchanged when measuring is already set or MeasureString throws, so callers
            // get a 10 by 10 rectangle.
            Rect result = new Rect(0, 0, 10, 10);

            // The cross-process mutex is taken before the monitor, and DrawTextCore takes them in
            // the same order.
            mutex.WaitOne();

            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);
                // Waits while another call on this object holds the busy flag.
                while (busy)
                    Diagnostics2.Yield();

                busy = true;

                if (!measuring) {
                    measuring = true;
                    try {
                        System.Drawing.Rectangle bounds = font.MeasureString(sprite, text, DrawTextFormat.NoClip);

                        result = new Rect(bounds.Width, bounds.Top, bounds.Width, bounds.Height);
                    }
                    catch (Exception ex) {
                        Logger2.Log(ex.Message);
                    }
                    finally {
                        mutex.ReleaseMutex();

                        measuring = false;
                    }
                }

                busy = false;
            }
            finally {
                if (lockTaken) {
                    Monitor.Exit(this);
                }
            }
            return result;
        }

        public override void DrawTextCore(string text, System.Windows.Media.Color color, double x, double y) {
            if (text == null)
                throw new ArgumentNullException("text", "Text is null");

            // Released in the outer finally, so it is freed even when drawing throws.
            mutex.WaitOne();

            try {
                bool lockTaken = false;
                try {
                    Monitor.Enter(this, ref lockTaken);
                    while (busy)
                        Diagnostics2.Yield();

                    busy = true;

                    // Alpha blending is used only while the layer is visible.
                    if (GetIsVisible())
                        sprite.Begin(SpriteFlags.AlphaBlend);
                    else
                        sprite.Begin(SpriteFlags.None);

                    sprite.Transform = device.ToSlimMatrix(transform);

                    // Coordinates are truncated toward zero, so x = 10.7 draws at pixel 10.
                    font.DrawString(sprite, text, (Int32)x, (Int32)y, Converter.ToArgb(color.A, color.R, color.G, color.B));

                    sprite.End();

                    busy = false;
                }
                finally {
                    if (lockTaken) {
                        Monitor.Exit(this);
                    }
                }
            }
            finally {
                mutex.ReleaseMutex();
            }
        }
    }

    public class ImageAsset : IDisposable {
        protected D3DFontHost host;

        protected string path;
        protected System.Windows.Controls.Image image;
        protected double width;
        protected double height;

        public string GetPath() {
            return path;
        }

        public double GetWidth() {
            return width;
        }
        public double GetHeight() {
            return height;
        }
        public System.Windows.Controls.Image GetImage() {
            return image;
        }

        public ImageAsset(D3DFontHost owner) {
            host = owner;
        }

        public virtual void Dispose() {
        }

        public virtual bool Load(string fileName) {
            path = fileName;
            return true;
        }

        public virtual void Bind(int stage = 0) {
        }

        public virtual void Unbind(int stage = 0) {
        }

        public virtual void Initialize() {
            image = new System.Windows.Controls.Image();

            // The Uri constructor throws on a relative path, so Load must have set an absolute
            // path before this runs.
            image.Source = new BitmapImage(new Uri(path));
            image.Stretch = System.Windows.Media.Stretch.None;
            width = image.Source.Width;
            height = image.Source.Height;
        }
    }

    public class TextureAsset : ImageAsset {
        D3DDevice renderHost;
        Texture texture;
        bool disposed;

        public TextureAsset(D3DFontHost owner)
            : base(owner) {
            renderHost = (D3DDevice)owner;
            texture = null;
        }

        public override void Dispose() {
            // The flag makes a second Dispose a no-op for the texture.
            if (!disposed) {
                disposed = true;

                if (texture != null) {
                    texture.Dispose();
                }

                texture = null;
            }

            base.Dispose();
        }

        public override bool Load(string fileName) {
            // On a missing file the method returns false before the base Load runs, so the path
            // stays unchanged.
            if (!File.Exists(fileName)) {
                return false;
            }

            try {
                base.Load(fileName);

                // Any failure here is logged and reported as false. The path has already been set
                // by the base Load.
                texture = Texture.FromFile(renderHost.GetWidth(), fileName, Usage.None, ((D3DDevice)host).GetRenderLoop());
            }
            catch (Exception ex) {
                Logger2.LogError(ex.Message);
                return false;
            }
            return true;
        }

        public override void Bind(int stage = 0) {
            renderHost.GetWidth().SetTexture(stage, texture);
        }

        public override void Unbind(int stage = 0) {
            renderHost.GetWidth().SetTexture(stage, null);
        }
    }

    public class ImageLibrary : List<ImageAsset>, IDisposable {
        string directory;

        D3DFontHost host;

        public string GetDirectory() {
            return directory;
        }

        public ImageLibrary(D3DFontHost owner) {
            directory = AppInfo.GetBaseDirectory() + "Images";
            host = owner;
        }

        /// <summary>
        /// Assets are disposed but stay in the list.
        /// </summary>
        public void Dispose() {
            foreach (ImageAsset asset in this) {
                asset.Dispose();
            }
        }

        public void Refresh() {
            // Each call appends again without clearing, so repeated refreshes add duplicates.
            LoadDirectory(directory);
        }

        public void LoadDirectory(string folder) {
            if (!Directory.Exists(folder)) {
                Logger2.LogError("Directory not found: " + folder);
                return;
            }

            try {
                DirectoryInfo root = new DirectoryInfo(folder);

                // Only files in direct subfolders are scanned. Files in the root folder and in
                // deeper folders are ignored.
                foreach (DirectoryInfo subDirectory in root.GetDirectories()) {
                    foreach (FileInfo file in subDirectory.GetFiles()) {
                        // Lower-cased so that ".PNG" and ".png" both match.
                        string extension = file.Extension.ToLower();
                        if (extension != ".bmp" &&
                            extension != ".jpg" &&
                            extension != ".jpeg" &&
                            extension != ".gif" &&
                            extension != ".png") {
                            continue;
                        }

                        ImageAsset asset = host.CreateMetricsSource(file.FullName);
                        Add(asset);
                    }
                }
            }
            catch {
                // Any exception ends the whole scan, and assets added before it stay in the list.
                Logger2.LogError("Failed to open directory:" + folder);
            }
        }
    }

    public struct Vertex : IEquatable<Vertex> {
        public Vector3 Position;

        public Vector3 Direction;

        public Vector2 TexCoord;

        public Vertex(Vector3 position, Vector3 direction, Vector2 texCoord) {
            this = new Vertex();

            // Z of position and direction is negated on the way in. For example (1, 2, 3) is
            // stored as (1, 2, -3), so feeding a stored vertex's fields back into this constructor
            // flips Z again.
            this.Position = new Vector3(position.X, position.Y, -position.Z);
            this.Direction = new Vector3(direction.X, direction.Y, -direction.Z);
            this.TexCoord = texCoord;
        }

        public override int GetHashCode() {
            // Equal vertices give equal sums, which is all GetHashCode requires. Different
            // vertices may collide.
            return this.Position.GetHashCode() + this.Direction.GetHashCode() + this.TexCoord.GetHashCode();
        }

        public override bool Equals(object obj) {
            if (obj == null)
                return false;
            if (GetType() != obj.GetType())
                return false;
            return Equals((Vertex)obj);
        }

        public bool Equals(Vertex other) {
            return (this.Position == other.Position && this.Direction == other.Direction && this.TexCoord == other.TexCoord);
        }

        /// <summary>
        /// With three Vector3 fields and one Vector2 field of floats this is 32 bytes, used as the
        /// vertex stride.
        /// </summary>
        public static int SizeInBytes() {
            return Marshal.SizeOf(typeof(Vertex));
        }
    }
}
