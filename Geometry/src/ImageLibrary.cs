/*
 * Builds a list of image assets from files found one level below a given folder, defaulting to an
 * Images folder under the application base directory. The host passed to the constructor turns
 * each accepted file into an asset. Refresh and LoadDirectory append without clearing earlier
 * entries, and Dispose disposes each held asset.
 */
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

        public void Dispose() {
            foreach (ImageAsset asset in this) {
                asset.Dispose();
            }
        }

        public void Refresh() {
            LoadDirectory(directory);
        }

        public void LoadDirectory(string folder) {
            if (!Directory.Exists(folder)) {
                Logger2.LogError("Directory not found: " + folder);
                return;
            }

            try {
                DirectoryInfo root = new DirectoryInfo(folder);

                // Only files inside immediate subfolders are read; files directly in the folder,
                // or nested deeper, are skipped.
                foreach (DirectoryInfo subDirectory in root.GetDirectories()) {
                    foreach (FileInfo file in subDirectory.GetFiles()) {
                        // Lowercasing lets a name such as "Photo.PNG" pass the filter.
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
                // Any exception ends the whole scan, but assets added before it stay in the list.
                Logger2.LogError("Failed to open directory:" + folder);
            }
        }

        /// <summary>
        /// Both overloads ignore the two keys and return only Y.
        /// </summary>
        internal static double GetY(ref Point point, int key1, int key2) {
            return point.Y;
        }

        internal static double GetY(ref System.Windows.Media.Media3D.Point3D point, int key1, int key2) {
            return point.Y;
        }
    }
}
