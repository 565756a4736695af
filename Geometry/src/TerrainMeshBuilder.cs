/*
 * Turns an image file into a triangle mesh. LoadImage reads the bitmap, redraws it into a new
 * bitmap, then converts each pixel to a grey level, which may be inverted. Rows are flipped, and
 * the lowest and highest levels are kept in minHeight and maxHeight. BuildTriangles then lays a
 * grid over that grey map, with spacing derived from the requested resolution and physical size.
 * It reads heights either straight from pixels when skip is 0, or as box averages from GetHeight,
 * and emits two facets per grid cell. LoadImage must succeed before BuildTriangles, and progress
 * goes out through three handler chains as a percentage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace Geometry {
    /// <summary>
    /// Z for a grid corner is (grey - minHeight) * scale + baseZ. For example, with min 20, scale
    /// 0.05 and grey 120 it is baseZ + 5, so the darkest level sits at baseZ and the brightest at
    /// baseZ + maxZ.
    /// </summary>
    public class TerrainMeshBuilder {
        /// <summary>
        /// Holds the grey, vertically flipped copy built by LoadImage, so its R, G and B channels
        /// are equal.
        /// </summary>
        private Bitmap heightMap;
        private double minHeight;
        private double maxHeight;
        /// <summary>
        /// Grid spacing in pixels, written by each BuildTriangles call and read by GetHeight, so
        /// GetHeight is only meaningful after BuildTriangles has set these fields.
        /// </summary>
        private double stepX;
        private double stepY;
        /// <summary>
        /// Half the width of the averaging box in pixels, equal to skip times the step.
        /// </summary>
        private double kernelRadiusX;
        private double kernelRadiusY;
        /// <summary>
        /// Read only while LoadImage builds the grey map, so changing it afterwards does not alter
        /// an already loaded image.
        /// </summary>
        private bool invert;
        private EventHandler progressChanged;
        private EventHandler columnProgressed;
        private EventHandler rowProgressed;

        public void AddProgressChanged(EventHandler handler) {
            progressChanged += handler;
        }

        public void RemoveColumnProgressed(EventHandler handler) {
            columnProgressed += handler;
        }

        public void AddRowProgressed(EventHandler handler) {
            rowProgressed += handler;
        }

        /// <summary>
        /// Passes the raw value as the sender and a truncated percentage in the event args. For
        /// example, 50 of 200 reports 25.
        /// </summary>
        protected void RaiseProgress(int value, double total) {
            if(progressChanged != null)
                progressChanged(value,new ProgressChangedEventArgs((int)(value/total*100),null));
        }

        protected void RaiseColumnProgress(int value, double total) {
            if(columnProgressed != null)
                columnProgressed(value,new ProgressChangedEventArgs((int)(value/total*100),null));
        }

        protected void RaiseRowProgress(int value, double total) {
            if(rowProgressed != null)
                rowProgressed(value,new ProgressChangedEventArgs((int)(value/total*100),null));
        }

        public void SetInverted(bool value) {
            invert = !value;
        }

        /// <summary>
        /// Any exception yields false, but if a later step throws, heightMap may already hold the
        /// result of an earlier step.
        /// </summary>
        public bool LoadImage(string path) {
            try {
                heightMap = ( Bitmap ) Image.FromFile(path);
                heightMap = FillUpTo2Pow(heightMap);
                heightMap = StretchContrast(heightMap);
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws the source into a freshly created bitmap of the same width and height, so the
        /// later steps work on that copy.
        /// </summary>
        private Bitmap FillUpTo2Pow(Bitmap src) {
            Bitmap dst = new Bitmap(src.Width,src.Height);
            Graphics g = Graphics.FromImage(dst);
            g.DrawImage(src,new Rectangle(0,0,dst.Width,dst.Height),0,0,dst.Width,dst.Height,GraphicsUnit.Pixel);
            return dst;
        }

        private Bitmap StretchContrast(Bitmap src) {
            FileLogger.Write(new object[] { StringDecoder.DecodeText(1401823091) });
            Bitmap dst = new Bitmap(src.Width,src.Height);
            minHeight = double.MaxValue;
            maxHeight = double.MinValue;
            int pixelCount = src.Width*src.Height;
            for(int x = 0; x < src.Width; x++) {
                for(int y = 0; y < src.Height; y++) {
                    Color c = src.GetPixel(x,y);
                    int colorValue = 0;
                    // Grey pixels keep their value. Others use the weighted sum, so (200, 100, 0)
                    // gives 60 + 59 + 0 = 119.
                    if(c.R == c.G && c.G == c.B)
                        colorValue = c.R;
                    else
                        colorValue = (int)(c.R*0.3 + c.G*0.59 + c.B*0.11);
                    if(invert)
                        colorValue = 255-colorValue;
                    // Writes row y to row Height - y - 1, so for a height of 100 the source top
                    // row 0 lands in row 99 and the image is flipped vertically.
                    dst.SetPixel(x,dst.Height-y-1,Color.FromArgb(colorValue, colorValue, colorValue));
                    if(maxHeight < colorValue)
                        maxHeight = colorValue;
                    if(minHeight > colorValue)
                        minHeight = colorValue;
                }
                // Reported once per finished column, so the first report is 0 percent and the last
                // stays below 100.
                RaiseProgress(x*src.Height,pixelCount);
                ControlHelpers.Initialize();
            }
            return dst;
        }

        public List<Facet> BuildTriangles(double baseZ, double maxZ, double width, double height, double resolution, int skip = 1) {
            if(skip == 0)
                return BuildFullTriangles(baseZ,maxZ,width,height,resolution);
            // Converts image size to millimetres per pixel. For example, width 100 over 200 pixels
            // gives 0.5, so resolution 1 makes stepX 2 pixels and, with skip 1, a kernel radius of
            // 2 and a gauge of 4.
            double pixelWidthMm = (width/heightMap.Width);
            double pixelHeightMm = (height/heightMap.Height);
            // Maps the range minHeight..maxHeight onto 0..maxZ. For example, min 20, max 220 and
            // maxZ 10 give 0.05 per grey level. A flat image has no range, so its scale is zero.
            double pixelsPerHeight = maxHeight > minHeight ? maxZ/(maxHeight-minHeight) : 0;
            stepX = resolution/pixelWidthMm;
            stepY = resolution/pixelHeightMm;
            kernelRadiusX = skip*stepX;
            kernelRadiusY = skip*stepY;
            double gaugeX = 2*kernelRadiusX;
            double gaugeY = 2*kernelRadiusY;
            FileLogger.Write(new object[] { StringDecoder.DecryptString(428063115) });
            int pixelCount = heightMap.Width*heightMap.Height;
            byte[,] heights = new byte[heightMap.Width,heightMap.Height];
            double sampleX = kernelRadiusX;
            // Sampling starts one radius in and stops a gauge before the edge, so GetHeight's box
            // never reads outside the image. Only sampled positions of heights are filled, and the
            // rest stay 0.
            while(sampleX+gaugeX < heightMap.Width) {
                double sampleY = kernelRadiusY;
                while(sampleY+gaugeY < heightMap.Height) {
                    // The averaged level is at most 255, so the byte cast keeps it.
                    heights[(int)sampleX,(int)sampleY] = (byte)GetHeight((int)sampleX,(int)sampleY,skip);
                    sampleY += stepY;
                }
                RaiseColumnProgress(( int )(sampleX*heightMap.Height),pixelCount);
                ControlHelpers.Initialize();
                sampleX += stepX;
            }
            FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986625) });
            // The initial capacity is an estimate of the number of grid cells, and the list grows
            // if more facets are added.
            int xPixelCount = (int)(heightMap.Width/stepX * (heightMap.Height/stepY));
            List<Facet> retVal = new List<Facet>(xPixelCount);
            double x = kernelRadiusX;
            // The extra stepX keeps each cell's far corner on a position that the sampling loop
            // above reached with the same accumulated steps.
            while(x+stepX+gaugeX < heightMap.Width) {
                double y = kernelRadiusY;
                while(y+stepY+gaugeY < heightMap.Height) {
                    int startXPixel = (int)x;
                    int startYPixel = (int)y;
                    int endXPixel = (int)(x + stepX); 
                    int endYPixel = (int)(y + stepY);
                    Point3D p1 = new Point3D(pixelWidthMm * startXPixel, pixelHeightMm * startYPixel, (heights[startXPixel,startYPixel] - minHeight) * pixelsPerHeight + baseZ);
                    Point3D p2 = new Point3D(pixelWidthMm * endXPixel,   pixelHeightMm * startYPixel, (heights[endXPixel,startYPixel] - minHeight) * pixelsPerHeight + baseZ);
                    Point3D p3 = new Point3D(pixelWidthMm * endXPixel,   pixelHeightMm * endYPixel, (heights[endXPixel,endYPixel] - minHeight) * pixelsPerHeight + baseZ);
                    Point3D p4 = new Point3D(pixelWidthMm * startXPixel, pixelHeightMm * endYPixel, (heights[startXPixel,endYPixel] - minHeight) * pixelsPerHeight + baseZ);
                    // The corners run p1 to p2 along x and p4 to p3 at the far y, and the two
                    // triangles split the quad along the p2 to p4 diagonal.
                    retVal.Add(new Facet(p1,p2,p4));
                    retVal.Add(new Facet(p4,p2,p3));
                    // Next Step
                    y += stepY;
                }
                RaiseRowProgress(( int )(x*heightMap.Height),pixelCount);
                ControlHelpers.Initialize();
                x += stepX;
            }
            // Drops the sampled array and forces a collection before the facet list is handed
            // back.
            heights = null;
            GC.Collect();
            return retVal;
        }

        /// <summary>
        /// Reads corner heights directly from the red channel of each pixel, with no averaging and
        /// no edge margin, starting at pixel 0.
        /// </summary>
        private List<Facet> BuildFullTriangles(double baseZ, double maxZ, double width, double height, double resolution) {
            List<Facet> retVal = new List<Facet>();
            double pixelWidthMm = (width/heightMap.Width);
            double pixelHeightMm = (height/heightMap.Height);
            double pixelsPerHeight = maxHeight > minHeight ? maxZ/(maxHeight-minHeight) : 0;
            stepX = resolution/pixelWidthMm;
            stepY = resolution/pixelHeightMm;
            int pixelCount = heightMap.Width*heightMap.Height;
            FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196694) });
            double xFloat = 0;
            // A cell is emitted only if its far corner, start plus one step, is still inside the
            // image.
            while(xFloat + stepX < heightMap.Width) {
                double yFloat = 0;
                while(yFloat + stepY < heightMap.Height) {
                    int startXPixel = (int)xFloat;
                    int startYPixel = (int)yFloat;
                    int endXPixel = (int)(xFloat + stepX);
                    int endYPixel = (int)(yFloat + stepY);
                    Point3D p1 = new Point3D(pixelWidthMm * startXPixel, pixelHeightMm * startYPixel, (heightMap.GetPixel(startXPixel,startYPixel).R - minHeight) * pixelsPerHeight + baseZ);
                    Point3D p2 = new Point3D(pixelWidthMm * endXPixel,   pixelHeightMm * startYPixel, (heightMap.GetPixel(endXPixel,startYPixel).R - minHeight) * pixelsPerHeight + baseZ);
                    Point3D p3 = new Point3D(pixelWidthMm * endXPixel,   pixelHeightMm * endYPixel,   (heightMap.GetPixel(endXPixel,endYPixel).R - minHeight) * pixelsPerHeight + baseZ);
                    Point3D p4 = new Point3D(pixelWidthMm * startXPixel, pixelHeightMm * endYPixel,   (heightMap.GetPixel(startXPixel,endYPixel).R - minHeight) * pixelsPerHeight + baseZ);
                    retVal.Add(new Facet(p1,p2,p4));
                    retVal.Add(new Facet(p4,p2,p3));
                    // Next Step
                    yFloat += stepY;
                }
                RaiseRowProgress(( int )(xFloat*heightMap.Height),pixelCount);
                ControlHelpers.Initialize();
                xFloat += stepX;
            }
            return retVal;
        }

        /// <summary>
        /// Averages red values over the box from x - radius up to but excluding x + radius,
        /// stepping by stepX and stepY. With a radius of one step, that is 2 by 2 samples, for
        /// example x = 8 and 10 for x = 10 and step 2, and the result is truncated.
        /// </summary>
        private int GetHeight(int x, int y, int skip) {
            double sum = 0;
            int binSize = 0;
            double sampleX = x-kernelRadiusX;
            while(sampleX < x+kernelRadiusX) {
                double sampleY = y-kernelRadiusY;
                while(sampleY < y+kernelRadiusY) {
                    sum += heightMap.GetPixel((int)sampleX,(int)sampleY).R;
                    binSize ++;
                    // next Height
                    sampleY += stepY;
                }
                sampleX += stepX;
            }
            return ( int )(sum/binSize);
        }
    }
}
