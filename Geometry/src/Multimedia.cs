/*
 * Draws and measures text through a Direct3D font and sprite, wraps picture files as resources
 * that can be set on a device texture stage, gathers such resources from a data folder, and
 * defines two vertex layouts for meshes. TextOverlay runs MeasureText and DrawTextAt one at a
 * time: each takes a named mutex, then a monitor on the overlay, then an init flag. It frees its
 * font and sprite when the owning renderer disposes. TextureImage adds a Direct3D texture to the
 * path and size kept by ImageResource, and ImageCollection asks the host to build one resource per
 * image file it finds. Both vertex structs negate Z on construction.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SlimDX;
using SlimDX.Direct3D9;
using Font = SlimDX.Direct3D9.Font;
using Image = System.Windows.Controls.Image;
using Rectangle = System.Drawing.Rectangle;
using Color = System.Windows.Media.Color;

namespace Geometry
{
    public partial class TextOverlay : TextRenderer
    {
        Font font;
        Direct3DRenderer renderer;
        Sprite sprite;
        /// <summary>
        /// The name includes Environment.TickCount at construction time.
        /// </summary>
        private Mutex mut;
        /// <summary>
        /// Set while a thread is inside the measure or draw section; a thread that holds the
        /// monitor while it is set loops on BoundsMath.Wait until it clears.
        /// </summary>
        bool init;
        /// <summary>
        /// Only MeasureText uses it: it is set around the MeasureString call and cleared in that
        /// call's finally block.
        /// </summary>
        bool disposing;

        public TextOverlay(D3DViewportBase owner, System.Drawing.Font font) : base(owner, font)
        {
            // The as-cast gives null for any owner that is not a Direct3DRenderer, and the next
            // line would then throw NullReferenceException.
            renderer = owner as Direct3DRenderer;
            this.font = new Font(renderer.Width(), font);
            sprite = new Sprite(renderer.Width());
            // With this handler the overlay frees its font, sprite and mutex when the renderer is
            // disposed.
            renderer.AddDisposeHandler(new EventHandler(owner_Dispose));
            mut = new Mutex(false, "Mutex" + Environment.TickCount.ToString());
        }

        void owner_Dispose(object sender, EventArgs e)
        {
            Dispose();
        }

        public override void Dispose()
        {
            // font acts as the disposed marker: after the first call it is null, so later calls do
            // nothing.
            if (font != null)
            {
                renderer.RemoveDisposeHandler(new EventHandler(owner_Dispose));
                font.Dispose();
                sprite.Dispose();
                font = null;
                sprite = null;
                mut.Dispose();
            }
        }

        /// <summary>
        /// Returns the font's unclipped measure of text through the sprite, or a 10 by 10 box at
        /// the origin when measuring throws (the message is logged) or disposing is already set.
        /// </summary>
        public override Rect MeasureText(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text", "te.Drawing.TextDirectX.MeasureString есть null");
            Rect r = new Rect(0, 0, 10, 10);
            // The mutex is taken before the monitor, the same order DrawTextAt uses.
            mut.WaitOne();
            bool l = false;
            try
            {
                System.Threading.Monitor.Enter(this, ref l);
                while (init)
                    BoundsMath.Wait();
                init = true;
                if (!disposing)
                {
                    disposing = true;
                    try
                    {
                        // Measuring through the sprite gives the size the text would have when
                        // drawn with that sprite.
                        Rectangle cr = font.MeasureString(sprite, text, DrawTextFormat.NoClip);
                        r = new Rect(cr.X, cr.Y, cr.Width, cr.Height);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                    }
                    finally
                    {
                        mut.ReleaseMutex();
                        disposing = false;
                    }
                }
                init = false;
            }
            finally
            {
                if (l)
                    System.Threading.Monitor.Exit(this);
            }
            return r;
        }

        /// <summary>
        /// Draws text at (x, y) after truncation toward zero, so 12.9 becomes 12 and -3.7 becomes
        /// -3. The sprite applies WorldMatrix, and alpha blending is on only when GetIsEnabled
        /// returns true.
        /// </summary>
        public override void DrawTextAt(string text, Color color, double x, double y)
        {
            mut.WaitOne();
            try
            {
                bool l = false;
                try
                {
                    System.Threading.Monitor.Enter(this, ref l);
                    while (init)
                        BoundsMath.Wait();
                    init = true;
                    // The null check runs after the monitor and init are taken; the inner finally
                    // clears init, so the throw leaves no waiting thread stuck.
                    if (text == null)
                        throw new ArgumentNullException("text", "te.Drawing.TextDirectX.MeasureString есть null");
                    sprite.Begin(GetIsEnabled() ? SpriteFlags.AlphaBlend : SpriteFlags.None);
                    sprite.Transform = Device.ConvertMatrix(WorldMatrix);
                    // WPF channels map one to one onto FromArgb, e.g. A=255, R=0, G=128, B=0 stays
                    // opaque mid green.
                    font.DrawString(sprite, text, (int)x, (int)y, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
                    sprite.End();
                    init = false;
                }
                finally
                {
                    if (l)
                    {
                        // Clearing init here also covers the throw paths, so threads waiting on
                        // init can continue.
                        init = false;
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            finally
            {
                mut.ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// The base picture resource stores the host, the path and the size, and leaves drawing and
    /// disposal empty for subclasses to fill.
    /// </summary>
    public class ImageResource : IDisposable
    {
        protected D3DViewportBase host;
        protected string path;
        protected Image image;
        protected double width;
        protected double height;
        public string GetPath()
        {
            return path;
        }
        public double GetWidth()
        {
            return width;
        }
        public double GetHeight()
        {
            return height;
        }
        public Image GetImage()
        {
            return image;
        }
        public ImageResource(D3DViewportBase host)
        {
            this.host = host;
        }
        public virtual void Dispose()
        {
        }
        public virtual bool Load(string path)
        {
            // The base Load only records the path and always reports success; it reads no file.
            this.path = path;
            return true;
        }
        public virtual void Draw(int index = 0)
        {
        }
        public virtual void DrawWithoutTexture(int index = 0)
        {
        }
        // Begin binds the picture to the texture stage before a mesh is drawn, End clears the stage after it.
        public void Begin(int index)
        {
            this.Draw(index);
        }
        public void End(int index)
        {
            this.DrawWithoutTexture(index);
        }
        /// <summary>
        /// Same as Begin, under a second name.
        /// </summary>
        public void BindTexture(int index)
        {
            this.Draw(index);
        }
        /// <summary>
        /// Same as End, under a second name.
        /// </summary>
        public void UnbindTexture(int index)
        {
            this.DrawWithoutTexture(index);
        }
        /// <summary>
        /// Uses the path set by Load; new Uri throws UriFormatException for a relative path. Width
        /// and height are in device-independent units, so a 200-pixel-wide file gives 200 at 96 DPI
        /// and 100 at 192 DPI.
        /// </summary>
        public virtual void LoadImageSource()
        {
            image = new Image();
            image.Source = new BitmapImage(new Uri(path));
            image.Stretch = Stretch.None;
            width = image.Source.Width;
            height = image.Source.Height;
        }
    }
    public class TextureImage : ImageResource
    {
        Direct3DRenderer renderer;
        private Texture texture;
        bool disposing;
        public TextureImage(D3DViewportBase host)
            : base(host)
        {
            // A host of any other type makes this cast throw InvalidCastException.
            this.renderer = (Direct3DRenderer)host;
            texture = null;
        }
        public override void Dispose()
        {
            // The disposing guard makes repeated calls release the texture only once.
            if (!disposing)
            {
                disposing = true;
                if (texture != null)
                    texture.Dispose();
                texture = null;
            }
            base.Dispose();
        }
        /// <summary>
        /// Returns false without touching path when the file is missing. If loading throws, path
        /// has already been replaced, the texture field keeps its earlier value and the message is
        /// logged.
        /// </summary>
        public override bool Load(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    base.Load(path);
                    // The texture has no special usage and is created with the value that
                    // RenderState() returns as its pool argument.
                    texture = Texture.FromFile(renderer.Width(), path, Usage.None, ((Direct3DRenderer)host).RenderState());
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);

                    return false;
                }
            }
            return false;
        }
        public override void Draw(int index = 0)
        {
            // Sets this texture on sampler stage index of the device returned by Width(). If no
            // Load has succeeded, texture is null and the stage is cleared.
            renderer.Width().SetTexture(index, texture);
        }
        public override void DrawWithoutTexture(int index = 0)
        {
            renderer.Width().SetTexture(index, null);
        }
    }

    public class ImageCollection : List<ImageResource>, IDisposable
    {
        private string path;
        private D3DViewportBase host;
        public string GetDirectoryPath()
        {
            return path;
        }
        public ImageCollection(D3DViewportBase host)
        {
            // Plain concatenation: the data directory must end with a path separator for this to
            // name a subfolder.
            this.path = AppPaths.GetDataDirectory() + "Images";
            this.host = host;
        }
        public void Dispose()
        {
            // Each resource is disposed, but the items stay in the list.
            foreach (ImageResource img in this)
                img.Dispose();
        }
        /// <summary>
        /// Загрузка картинок из каталога по умолчанию
        /// </summary>
        public void Reload()
        {
            this.LoadDirectory(path);
        }
        /// <summary>
        /// Загрузка картинок из path 
        /// </summary>
        /// <param name="path"></param>
        public void LoadDirectory(string path)
        {
            // Only files in the immediate subfolders are read. Images/icons/a.png is added, while
            // Images/a.png and Images/icons/small/b.png are not. Existing items are kept, so
            // calling Reload twice adds each file again.
            if (Directory.Exists(path))
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(path);
                    DirectoryInfo[] dirs = dir.GetDirectories();
                    for (int i = 0; i < dirs.Length; i++)
                    {
                        DirectoryInfo d = dirs[i];
                        FileInfo[] files = d.GetFiles();
                        for (int j = 0; j < files.Length; j++)
                        {
                            FileInfo f = files[j];
                            // Lower-casing makes the check case-insensitive, so .PNG matches.
                            string ext = f.Extension.ToLower();
                            if (ext == ".png" || ext == ".jps" || ext == ".bmp" || ext == ".ico" || ext == ".jpg")
                            {
                                // The host decides the concrete resource type, and the returned
                                // object is added as it is.
                                ImageResource c = host.CreateText(f.FullName);
                                Add(c);
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception ends the whole scan; resources added before it stay in the
                    // list.
                    Logger.Write("Ошибка загрузки картинок из " + path);
                }
            }
            else Logger.Write("Не существует каталога " + path);
        }

    }

    /// <summary>
    /// The layout holds a position, a normal and a texture coordinate.
    /// </summary>
    public struct MeshVertex : IEquatable<MeshVertex>
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector2 texCoord;
        public MeshVertex(Vector3 position, Vector3 normal, Vector2 texture)
        {
            this = default(MeshVertex);
            // Negating Z flips handedness: a position (1, 2, 3) is stored as (1, 2, -3), and the
            // normal is flipped the same way.
            this.position = new Vector3(position.X, position.Y, -position.Z);
            this.normal = new Vector3(normal.X, normal.Y, -normal.Z);
            texCoord = texture;
        }
        public override int GetHashCode()
        {
            // Sums the member hashes, so vertices that Equals finds equal get equal hashes.
            return this.position.GetHashCode() + this.normal.GetHashCode() + this.texCoord.GetHashCode();
        }
        public override bool Equals(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (GetType() != value.GetType())
            {
                return false;
            }
            return this.Equals((MeshVertex)value);
        }
        public bool Equals(MeshVertex value)
        {
            if (!Vector3.Equals(this.position, value.position))
            {
                return false;
            }
            if (!Vector3.Equals(this.normal, value.normal))
            {
                return false;
            }

            return texCoord == value.texCoord;
        }
        public static int SizeInBytes()
        {
            // Marshal.SizeOf gives the unmanaged size, usable as a vertex stride: two three-float
            // vectors and one two-float vector make 32 bytes.
            return Marshal.SizeOf(typeof(MeshVertex));
        }
    }
    public struct TexturedVertex : IEquatable<TexturedVertex>
    {
        Vector3 Position;
        Vector2 Texture;
        [System.Runtime.CompilerServices.SpecialName]
        public Vector3 GetPosition()
        {
            return this.Position;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPosition(Vector3 value)
        {
            this.Position = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 GetTextureCoord()
        {
            return Texture;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetTextureCoord(Vector2 value)
        {
            Texture = value;
        }
        public TexturedVertex(Vector3 position, Vector2 texture)
        {
            // Assigning default first makes every field definitely assigned, which C# requires
            // before a struct constructor may call instance methods such as SetPosition.
            this = default(TexturedVertex);
            // Z is negated here as in MeshVertex, so (1, 2, 3) is stored as (1, 2, -3).
            this.SetPosition(new Vector3(position.X, position.Y, -position.Z));
            this.SetTextureCoord(texture);
        }
        public override int GetHashCode()
        {
            // Combines the same two members that Equals compares.
            return this.GetPosition().GetHashCode() + this.GetTextureCoord().GetHashCode();
        }
        public override bool Equals(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (GetType() != value.GetType())
            {
                return false;
            }
            return this.Equals((TexturedVertex)value);
        }
        public bool Equals(TexturedVertex value)
        {
            if (!Vector3.Equals(this.GetPosition(), value.GetPosition()))
            {
                return false;
            }
            if (!Vector2.Equals(this.GetTextureCoord(), value.GetTextureCoord()))
            {
                return false;
            }
            return true;
        }
        [System.Runtime.CompilerServices.SpecialName]

        public static int SizeInBytes()
        {
            // One three-float and one two-float vector give 20 bytes.
            return Marshal.SizeOf(typeof(TexturedVertex));
        }
    }
}
