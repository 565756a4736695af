/*
 * Gathers image assets from the subfolders of a texture directory into this list. The constructor
 * sets the default folder under the application directory and keeps the renderer. LoadFolder walks
 * the first level of subfolders and asks the renderer for one asset per file whose name ends in a
 * recognised image extension. Dispose disposes each collected asset.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;

	using SlimDX;
	using SlimDX.Direct3D9;

	using System.Drawing.Text;

	using System.Windows.Controls;
	using System.Windows;
	using System.Windows.Media;
	using Point = System.Windows.Point;
	using System.IO;

	public partial class AssetFolder : List<ImageAsset>, IDisposable
	{
		string folderPath;
		SceneRenderer engine;

		public string FolderPath() { return folderPath; }

		public AssetFolder(SceneRenderer renderer) {
			this.folderPath = AppPaths.GetApplicationDirectory() + "/data/textures/";
			engine = renderer;
		}

		public void Dispose() {
			foreach (ImageAsset asset in this) {
				asset.Dispose();
			}
		}

		public void Reload() {
			// Entries already in the list are kept, and this appends whatever the folder holds
			// now.
			LoadFolder(folderPath);
		}
		public void LoadFolder(string path) {
			if (Directory.Exists(path)) {
				try {
					System.IO.DirectoryInfo directory = new DirectoryInfo(path);
					// Only files inside immediate subfolders are read; files placed directly in
					// path, and files in deeper folders, are not read.
					System.IO.DirectoryInfo [] subdirectories = directory.GetDirectories();
					for(int i = 0; i < subdirectories.Length; i ++) {
						System.IO.DirectoryInfo subdirectory = subdirectories [i];
						System.IO.FileInfo [] files = subdirectory.GetFiles();
						for (int j = 0; j < files.Length; j ++) {
							System.IO.FileInfo file = files [j];
							// Lower-cased so the extension checks ignore case, e.g. "Stone.PNG"
							// matches "png"; the checks compare trailing letters only, with no
							// dot.
							string fileName = file.FullName.ToLower();
							if (fileName.EndsWith("dds")) {
								var asset = engine.GetFontAsset(file.FullName);
								Add(asset);
								continue;
							}
							if (fileName.EndsWith("png")) {
								var asset = engine.GetFontAsset(file.FullName);
								Add(asset);
								continue;
							}
							if (fileName.EndsWith("jpg")) {
								var asset = engine.GetFontAsset(file.FullName);
								Add(asset);
								continue;
							}
							if (fileName.EndsWith("tga")) {
								var asset = engine.GetFontAsset(file.FullName);
								Add(asset);
								continue;
							}
							if (fileName.EndsWith("bmp")) {
								var asset = engine.GetFontAsset(file.FullName);
								Add(asset);
								continue;
							}
						}
					}
				}
				catch { 
					// Any exception from the walk ends up here and is logged with the same message
					// as a missing folder; assets added before it stay in the list.
					FileLogger.Write("Texture directory not exists:" + path + ".");
				}
			}
			else {
				FileLogger.Write("Texture directory not exists:" + path + ".");
			}
		}
	}
}
