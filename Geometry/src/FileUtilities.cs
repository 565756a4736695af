/*
 * Wraps System.IO file and folder operations so that most failures become a false result, a null,
 * an empty list or nothing at all instead of an exception. The TryWrite methods delete any
 * existing file before writing and pass error messages to FileLogger. Directory deletion clears
 * files with TryProcessLines and recurses into subfolders before removing the folder itself.
 * CopyDirectory builds each destination subfolder with TryRunCommandLine before copying into it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry {
	
	public static class FileUtilities{
		
		/// <summary>
		/// Returns null rather than throwing when the file does not exist.
		/// </summary>
		public static byte[] ReadBytes(string path) {
			if (File.Exists(path))
			return File.ReadAllBytes(path);
			return null;
		}
		
		
		/// <summary>
		/// Deletes any existing file first, then writes; an exception in either step is logged by
		/// its message and reported as false.
		/// </summary>
		public static bool TryWriteText (string path, string text, System.Text.Encoding encoding) {
			Boolean result;
			try {
				if (File.Exists(path)) {
					File.Delete(path);
				}
				File.WriteAllText(path, text, encoding);
				result=true;
			}
			catch (Exception error) {
				FileLogger.Acknowledge(error.Message);
				result=false;
			}
			return result;
		}
		
		
		public static bool TryWriteLines (string path, string[] lines) {
			return TryWriteLinesEncoded(path, lines, System.Text.Encoding.UTF8 );
		}
		
		
		public static bool TryWriteLinesEncoded (string path, string[] lines, System.Text.Encoding encoding) {
			Boolean result;
			try {
				if (File.Exists(path)) {
					File.Delete(path);
				}
				File.WriteAllLines(path, lines, encoding);
				result=true;
			}
			catch (Exception error) {
				FileLogger.Acknowledge(error.Message);
				result=false;
			}
			return result;
		}
		
		
		public static bool TryWriteBytes (string path, byte[] bytes) {
			Boolean result;
			try {
				if (File.Exists(path)) {
					File.Delete(path);
				}
				File.WriteAllBytes(path, bytes);
				result=true;
			}
			catch (Exception error) {
				FileLogger.Acknowledge(error.Message);
				result=false;
			}
			return result;
		}
		
		
		public static bool TryWriteTextDefault (string path, string text) {
			return TryWriteText(path, text, System.Text.Encoding.Default );
		}
		
		
		/// <summary>
		/// Deletes only the files directly inside the folder, not its subfolders. A file that fails
		/// to delete is logged and skipped, and the result is still true. Returns false when the
		/// folder is missing or an error escapes the per-file handling.
		/// </summary>
		public static bool TryProcessLines (string path) {
			Boolean result;
			result=false;
			if (Directory.Exists(path)) {
				String[] files;
				files= Directory.GetFiles(path);
				try {
					foreach (String file in files) {
						try {
							File.Delete(file);
						}
						catch (Exception fileError) {
							FileLogger.Write(new object[] { fileError });
						}
					}
					result=true;
				}
				catch (Exception error) {
					FileLogger.Write(new object[] { error });
				}
			}
			return result;
		}
		
		
		public static bool TryDeleteDirectory (string path, bool force= false) {
			if (Directory.Exists(path)) {
				TryProcessLines(path );
				DirectoryInfo[] directories;
				directories= new DirectoryInfo(path).GetDirectories();
				 foreach (DirectoryInfo directory in directories)
				 {
				 	TryDeleteDirectory(directory.FullName, force );
				 }
				try {
					// Directory.Delete without the recursive flag throws if anything is left
					// inside, so a failure in the steps above surfaces here as false.
					Directory.Delete(path );
				}
				catch {
					return false;
				}
				return true;
			}
			return false;
		}
		
		
		public static bool TryRunCommandLine (string path) {
			String[] parts;
			// Splits on "//" or a backslash and skips empty parts, then creates each prefix folder
			// in turn; a path with one part or none returns true without creating anything.
			parts= StringExtensions2.SplitNonEmpty(path.Replace("\\", "//"), "//");
			Int32 index;
			index=1;
			 if (parts.Length<=1 )
			 {
			 	return true;
			 }
			String current;
			// Example: "a/b/c" gives parts a, b, c. Current starts as "a/b", which is created;
			// index then becomes 2 and "a/b/c" is created, and because index now equals the last
			// position, true is returned.
			current= parts[0]+"/"+parts[1];
			 while (index<parts.Length)
			 {
			 	try {
			 		if (Directory.Exists(current)==false) {
			 			Directory.CreateDirectory(current );
			 		}
			 	}
			 	catch (Exception) {
			 		return false;
			 	}
			 	if (index==parts.Length-1) {
			 		return true;
			 	}
			 	current=current+"/"+parts[index+=1];
			 }
			 return true;
		}
		
		
		/// <summary>
		/// Returns the full paths of matching files directly in the folder, or an empty list when
		/// the folder does not exist.
		/// </summary>
		public static List<String> ListFiles (string path, string pattern= "*.*") {
			List<String> files;
			files= new List<String> ();
			if (Directory.Exists(path)) {
				DirectoryInfo directory;
				directory= new DirectoryInfo(path);
				FileInfo[] infos;
				infos= directory.GetFiles(pattern );
				 foreach (FileInfo info in infos )
				 {
				 	files.Add(info.FullName );
				 }
			}
			return files;
		}
		
		
		public static void DeleteQuietly (string path) {
			try {
				if (File.Exists(path)) {
					File.Delete(path);
				}
			}
			catch {
			}
		}
		
		
		/// <summary>
		/// An existing destination is removed first because File.Copy without overwrite throws when
		/// the target exists; all errors are swallowed.
		/// </summary>
		public static void CopyFileQuietly (string source, string destination) {
			try {
				if (File.Exists(destination)) {
					File.Delete(destination);
				}
				File.Copy(source, destination );
			}
			catch {
			}
		}
		
		
		public static void CopyDirectory (string source, string destination, bool recursive= true) {
			if (Directory.Exists(source)) {
				List<String> files;
				files= ListFiles(source, "*.*");
				 foreach (String file in files)
				 {
				 	CopyFileQuietly(file, destination+"\\"+StringExtensions2.SkipLeadingPart(file) );
				 }
				if (recursive)  {
					
					DirectoryInfo directory;
					directory= new DirectoryInfo(source);
					DirectoryInfo[] subdirectories;
					subdirectories= directory.GetDirectories();
					 foreach (DirectoryInfo subdirectory in subdirectories)
					 {
					 	// Creates the destination subfolder chain first, so the file copies in the
					 	// recursive call have a folder to land in.
					 	TryRunCommandLine(destination+"\\"+subdirectory.Name );
					 	CopyDirectory(subdirectory.FullName, destination+"\\"+subdirectory.Name, true );
					 }}}
		}
	
		internal static char GetCharAt(string text, int index, int key1, int key2) {
			return text[index];
		}

		internal static void SetToolTip(System.Windows.FrameworkElement element, object toolTip, int key1, int key2) {
			element.ToolTip = toolTip;
		}
	}
}
