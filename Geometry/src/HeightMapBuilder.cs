/*
 * Loads an image file, redraws it as a vertically flipped grayscale bitmap while recording its
 * lowest and highest gray values, and turns that bitmap into a list of triangles describing a
 * height field. The gray value sets the height, and the mesh is scaled to a given width, length
 * and depth above a base level. BuildMesh either samples pixels directly, when smoothing is zero,
 * or first averages pixel neighbourhoods into a grid and then triangulates that grid. TryLoadImage
 * must succeed before BuildMesh is called, and InvertColors only has an effect if it is set before
 * loading. BuildMesh sets the step and offset fields that Average reads.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Media.Media3D;

    public class HeightMapBuilder
    {
        /// <summary>
        /// Grayscale, vertically flipped copy of the loaded image; its R channel is read as the
        /// gray level.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// Set with maxValue during ToGrayscale; together they map the gray range onto the
        /// requested depth.
        /// </summary>
        private double minValue;
        private double maxValue;
        /// <summary>
        /// Pixels between samples, equal to resolution divided by mm-per-pixel. With width 100 over
        /// 500 pixels, scaleX is 0.2, so a resolution of 0.5 gives a stepX of 2.5.
        /// </summary>
        private double stepX;
        private double stepY;
        /// <summary>
        /// Half-width in pixels of the averaging window, equal to smoothing times stepX.
        /// </summary>
        private double offsetX;
        private double offsetY;
        private bool invert;

        public event EventHandler ProgressChanged;

        public event EventHandler SliceProgressChanged;

        public event EventHandler ScanProgressChanged;

        /// <summary>
        /// Percent is current/total*100, truncated, so 250 of 1000 gives 25. The sender is the
        /// boxed current count, and total is a double so the division is not integer division.
        /// </summary>
        protected void OnProgressChanged(int current, double total)
        {
            if (this.ProgressChanged != null)
            {
                this.ProgressChanged(current, new ProgressChangedEventArgs((int) ((current / total) * 100.0), null));
            }
        }

        protected void OnSliceProgressChanged(int current, double total)
        {
            if (this.SliceProgressChanged != null)
            {
                this.SliceProgressChanged(current, new ProgressChangedEventArgs((int) ((current / total) * 100.0), null));
            }
        }

        protected void OnScanProgressChanged(int current, double total)
        {
            if (this.ScanProgressChanged != null)
            {
                this.ScanProgressChanged(current, new ProgressChangedEventArgs((int) ((current / total) * 100.0), null));
            }
        }

        /// <summary>
        /// Write-only property that stores the negation of the value given. ToGrayscale inverts
        /// gray levels when the stored field is true.
        /// </summary>
        public bool InvertColors
        {
            set
            {
                this.invert = !value;
            }
        }

        /// <summary>
        /// Returns false on any exception, and bitmap keeps whatever the last completed step
        /// assigned.
        /// </summary>
        public bool TryLoadImage(string path)
        {
            try
            {
                this.bitmap = (Bitmap) Image.FromFile(path);
                this.bitmap = this.CopyImage(this.bitmap);
                this.bitmap = this.ToGrayscale(this.bitmap);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws the source at 1:1 pixel size onto a new bitmap of the same size, giving a fresh
        /// bitmap of the default pixel format for the later GetPixel calls.
        /// </summary>
        private Bitmap CopyImage(Bitmap source)
        {
            Bitmap image = new Bitmap(source.Width, source.Height);
            Graphics graphics = Graphics.FromImage(image);
            graphics.DrawImage(source, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            return image;
        }

        private Bitmap ToGrayscale(Bitmap source)
        {
            Logger.Log(new object[] { StringDecoder.ResolveString2(2082973895) });
            Bitmap result = new Bitmap(source.Width, source.Height);
            this.minValue = double.MaxValue;
            this.maxValue = double.MinValue;
            int total = source.Width * source.Height;
            for (int x = 0; x < source.Width; x++)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    int gray;
                    Color pixel = source.GetPixel(x, y);
                    // Pixels that are already gray keep R exactly. Others use the 0.3/0.59/0.11
                    // weighted sum, truncated, so (200,100,50) becomes 124.
                    if ((pixel.R == pixel.B) && (pixel.R == pixel.G))
                    {
                        gray = pixel.R;
                    }
                    else
                    {
                        gray = (int) (((pixel.R * 0.3) + (pixel.G * 0.59)) + (pixel.B * 0.11));
                    }
                    if (this.invert)
                    {
                        // Inversion happens before the min/max update, so the recorded range
                        // matches the stored values. For example, 30 becomes 225.
                        gray = 0xff - gray;
                    }
                    // Source row y lands in row Height-1-y, so the image is flipped vertically.
                    result.SetPixel(x, source.Height - y - 1, Color.FromArgb(gray, gray, gray));
                    if (this.maxValue < gray)
                    {
                        this.maxValue = gray;
                    }
                    if (this.minValue > gray)
                    {
                        this.minValue = gray;
                    }
                }
                // Reports the pixels finished before this column, once per column.
                this.OnProgressChanged(x * source.Height, total);
                ProgressReporter.DoEvents();
            }
            return result;
        }

        /// <summary>
        /// When smoothing is nonzero, the first pass fills an averaged height grid and the second
        /// pass turns each grid cell into two triangles.
        /// </summary>
        public List<MeshFace> BuildMesh(double baseZ, double depth, double width, double length, double resolution, int smoothing = 1)
        {
            GC.Collect();
            if (smoothing == 0)
            {
                return this.BuildMeshDirect(baseZ, depth, width, length, resolution);
            }
            double scaleX = width / this.bitmap.Width;
            double scaleY = length / this.bitmap.Height;
            // This maps the grey range min..max onto 0..depth above baseZ. With min 20, max 220
            // and depth 10, scaleZ is 0.05, so grey 120 sits at baseZ + 5. A flat image has no
            // range, so its scale is zero.
            double scaleZ = (this.maxValue > this.minValue) ? (depth / (this.maxValue - this.minValue)) : 0.0;
            this.stepX = resolution / scaleX;
            this.stepY = resolution / scaleY;
            this.offsetX = smoothing * this.stepX;
            this.offsetY = smoothing * this.stepY;
            // Sampling starts at offset and stops while x plus twice the offset is still inside
            // the bitmap, which keeps Average's window inside the image. With stepX 2.5, smoothing
            // 1 and width 100, x runs from 2.5 while x+5 < 100.
            double marginX = 2.0 * this.offsetX;
            double marginY = 2.0 * this.offsetY;
            Logger.Log(new object[] { StringDecoder.DecryptString(65596966) });
            int total = this.bitmap.Width * this.bitmap.Height;
            // Only cells at truncated sample positions are written; all other cells stay zero.
            byte[,] heights = new byte[this.bitmap.Width, this.bitmap.Height];
            for (double x = this.offsetX; (x + marginX) < this.bitmap.Width; x += this.stepX)
            {
                for (double y = this.offsetY; (y + marginY) < this.bitmap.Height; y += this.stepY)
                {
                    heights[(int) x, (int) y] = (byte) this.Average((int) x, (int) y, smoothing);
                }
                this.OnSliceProgressChanged((int) (x * this.bitmap.Height), total);
                ProgressReporter.DoEvents();
            }
            Logger.Log(new object[] { StringDecoder.ResolveString3(1195819843) });
            // Capacity estimate equal to the number of samples per axis multiplied together.
            int capacity = (int) ((this.bitmap.Width / this.stepX) * (this.bitmap.Height / this.stepY));
            List<MeshFace> list = new List<MeshFace>(capacity);
            // The extra stepX makes right, which is the next sample's truncated position, a cell
            // that the first pass filled. The same floating sum k+stepX is produced by both loops.
            for (double k = this.offsetX; (k + this.stepX + marginX) < this.bitmap.Width; k += this.stepX)
            {
                for (double m = this.offsetY; (m + this.stepY + marginY) < this.bitmap.Height; m += this.stepY)
                {
                    int left = (int) k;
                    int top = (int) m;
                    int right = (int) (k + this.stepX);
                    int bottom = (int) (m + this.stepY);
                    // Height is (gray - minValue) * scaleZ + baseZ, so the darkest sample sits at
                    // baseZ and the lightest at baseZ + depth.
                    Point3D topLeft = new Point3D(scaleX * left, scaleY * top, ((heights[left, top] - this.minValue) * scaleZ) + baseZ);
                    Point3D topRight = new Point3D(scaleX * right, scaleY * top, ((heights[right, top] - this.minValue) * scaleZ) + baseZ);
                    Point3D bottomRight = new Point3D(scaleX * right, scaleY * bottom, ((heights[right, bottom] - this.minValue) * scaleZ) + baseZ);
                    Point3D bottomLeft = new Point3D(scaleX * left, scaleY * bottom, ((heights[left, bottom] - this.minValue) * scaleZ) + baseZ);
                    // Each cell is split along the topRight-bottomLeft diagonal. Both triangles
                    // list their corners in the same rotational order.
                    list.Add(new MeshFace(topLeft, topRight, bottomLeft));
                    list.Add(new MeshFace(bottomLeft, topRight, bottomRight));
                }
                this.OnScanProgressChanged((int) (k * this.bitmap.Height), total);
                ProgressReporter.DoEvents();
            }
            // Drops the grid reference before forcing a collection, so the array can be reclaimed.
            heights = null;
            GC.Collect();
            return list;
        }

        /// <summary>
        /// Reads the R channel of the bitmap at each cell corner with no margin. The loop stops
        /// before i+stepX reaches the width, so right stays a valid column.
        /// </summary>
        private List<MeshFace> BuildMeshDirect(double baseZ, double depth, double width, double length, double resolution)
        {
            List<MeshFace> list = new List<MeshFace>();
            double scaleX = width / this.bitmap.Width;
            double scaleY = length / this.bitmap.Height;
            double scaleZ = (this.maxValue > this.minValue) ? (depth / (this.maxValue - this.minValue)) : 0.0;
            this.stepX = resolution / scaleX;
            this.stepY = resolution / scaleY;
            double total = this.bitmap.Width * this.bitmap.Height;
            Logger.Log(new object[] { StringDecoder.DecodeString5(1122166684) });
            for (double i = 0.0; (i + this.stepX) < this.bitmap.Width; i += this.stepX)
            {
                for (double j = 0.0; (j + this.stepY) < this.bitmap.Height; j += this.stepY)
                {
                    int left = (int) i;
                    int top = (int) j;
                    int right = (int) (i + this.stepX);
                    int bottom = (int) (j + this.stepY);
                    Point3D topLeft = new Point3D(scaleX * left, scaleY * top, ((this.bitmap.GetPixel(left, top).R - this.minValue) * scaleZ) + baseZ);
                    Point3D topRight = new Point3D(scaleX * right, scaleY * top, ((this.bitmap.GetPixel(right, top).R - this.minValue) * scaleZ) + baseZ);
                    Point3D bottomRight = new Point3D(scaleX * right, scaleY * bottom, ((this.bitmap.GetPixel(right, bottom).R - this.minValue) * scaleZ) + baseZ);
                    Point3D bottomLeft = new Point3D(scaleX * left, scaleY * bottom, ((this.bitmap.GetPixel(left, bottom).R - this.minValue) * scaleZ) + baseZ);
                    list.Add(new MeshFace(topLeft, topRight, bottomLeft));
                    list.Add(new MeshFace(bottomLeft, topRight, bottomRight));
                }
                this.OnScanProgressChanged((int) (i * this.bitmap.Height), total);
                ProgressReporter.DoEvents();
            }
            return list;
        }

        /// <summary>
        /// Mean R over a grid of samples stepping stepX and stepY from x-offsetX up to but
        /// excluding x+offsetX, and the same for y. With step 2.5 and smoothing 1 at x=10, columns
        /// 7 and 10 are read, giving four samples in all. Smoothing 2 gives sixteen samples.
        /// </summary>
        private int Average(int x, int y, int radius)
        {
            double sum = 0.0;
            int count = 0;
            for (double i = x - this.offsetX; i < (x + this.offsetX); i += this.stepX)
            {
                for (double j = y - this.offsetY; j < (y + this.offsetY); j += this.stepY)
                {
                    sum += this.bitmap.GetPixel((int) i, (int) j).R;
                    count++;
                }
            }
            // Integer mean, truncated toward zero.
            return (int) (sum / count);
        }

        /// <summary>
        /// Returns the index that ItemCollection.Add gives for the new item; key1 and key2 do not
        /// affect the result.
        /// </summary>
        internal static int AddItem(System.Windows.Controls.ItemCollection items, object item, int key1, int key2)
        {
            return items.Add(item);
        }

        /// <summary>
        /// Returns text cut off at index, so "abcdef" with index 2 gives "ab". An index past the
        /// end makes string.Remove throw ArgumentOutOfRangeException.
        /// </summary>
        internal static string RemoveFrom(string text, int index, int key1, int key2)
        {
            return text.Remove(index);
        }
    }
}
