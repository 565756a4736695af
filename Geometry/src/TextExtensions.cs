/*
 * Reads lines until one is non-empty after trimming and returns it trimmed, or returns null at the
 * end of the stream.
 */
using System;
using System.IO;

namespace Geometry {
	
	public static class TextExtensions{
		
		public static string ReadTrimmedLine (this TextReader reader) {
			String line= reader.ReadLine();
			if (line!=null) {
				line=line.Trim();
				while (line!=null) {
					if (line.Length>0)
					{
						break;
					}
					line=reader.ReadLine();
					if (line!=null) {
						line=line.Trim();
					}
				}
			}
			return line;
		}
	}
}
