/*
 * Loads triangle facets from a file into a list of Edge2 objects, each holding a normal and three
 * vertices. ReadBinaryTracks is the entry point. It checks the first bytes to choose between the
 * text reader ReadAsciiTracks and its own binary loop. It also falls back to the binary layout
 * whenever the text pass yields no facets. ReadAsciiTracks turns each vertex line into a point
 * through ParsePoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{

public class TrackReader {


		/// <summary>
		/// Calls AppInfo.BeginOperation on entry and EndOperation before the final return. If the
		/// existence check fails, the empty list is returned. Any exception inside the try is
		/// swallowed, so the caller receives whatever facets were added before the failure.
		/// </summary>
		public List<Edge2> ReadBinaryTracks(string path){
			AppInfo.BeginOperation(false);
			List<Edge2> tracks = new List<Edge2>();

			if(FileChecker.FileExists(path,570,536)){

			try{

			FileStream stl = new FileStream(path, FileMode.Open);
			BinaryReader br = new BinaryReader(stl);

			// The first five bytes are decoded to text and compared with a stored string. On a
			// match both streams are closed before ReadAsciiTracks opens the path again and reads
			// it from the start.
			byte[] header = SelectionCanvas.ReadBlock(br,5,939,996);

			if(ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(Vector3DExtensions.DecodeBytes(PathImporter.PickEncoding(78,89),header,652,710),118,40),StringDecoder.DecodeString6(224053932),913,995)){

			br.Close();
			stl.Close();


			tracks = (this.ReadAsciiTracks(path));



			}
			else{
			br.Close();
			stl.Close();
			}

			// A file that matched the text header but produced no facets falls through to the
			// binary parse, just like a non-matching one, on a fresh stream.
			if(tracks.Count > 0){
			return tracks;
			}

			FileStream fs = new FileStream(path, FileMode.Open);
			BinaryReader binReader = new BinaryReader(fs);

			// A leading block is read and discarded before the facet count that bounds the loop.
			// If the count exceeds the data, a read past the end throws into the catch, and the
			// facets added so far are kept.
			SelectionCanvas.ReadBlock(binReader,80,660,731);

			int numTris = Polyline3D.ReadInteger(binReader,497,485);

			double xMin = double.MaxValue;
			double yMin = double.MaxValue;
			double zMin = double.MaxValue;
			double xMax = double.MinValue;
			double yMax = double.MinValue;
			double zMax = double.MinValue;

			double X = 0;
			double Y = 0;
			double Z = 0;


			for(int k = 0;k < numTris;k++){


                // Each record is read in a fixed order: the normal, then three vertices, each as
                // X, Y and Z, then a two-byte field that is discarded so the next record starts
                // aligned.
                Edge2 facet = new Edge2();

                X = DrillToolpath2.ReadFloat(binReader,431,463);
                Y = DrillToolpath2.ReadFloat(binReader,61,93);
            	Z = DrillToolpath2.ReadFloat(binReader,782,878);

            	facet.SetNormal(new Point3D(X,Y,Z));

                X = DrillToolpath2.ReadFloat(binReader,931,963);
            	Y = DrillToolpath2.ReadFloat(binReader,96,0);
            	Z = DrillToolpath2.ReadFloat(binReader,557,589);

            	facet.SetVertex1(new Point3D(X,Y,Z));

                    if(X > xMax){
                    	xMax = X;
                    }

                    if(Y > yMax){
                    	yMax = Y;
                    }

                    if(Z > zMax){
                    	zMax = Z;
                    }


                    if(X < xMin){
                    	xMin = X;
                    }

                    if(Y < yMin){
                    	yMin = Y;
                    }

                    if(Z < zMin){
                    	zMin = Z;
                    }


                X = DrillToolpath2.ReadFloat(binReader,420,452);
            	Y = DrillToolpath2.ReadFloat(binReader,590,558);
            	Z = DrillToolpath2.ReadFloat(binReader,395,491);

            	facet.SetVertex2(new Point3D(X,Y,Z));

                    if(X > xMax){
                    	xMax = X;
                    }

                    if(Y > yMax){
                    	yMax = Y;
                    }

                    if(Z > zMax){
                    	zMax = Z;
                    }


                    if(X < xMin){
                    	xMin = X;
                    }

                    if(Y < yMin){
                    	yMin = Y;
                    }

                    if(Z < zMin){
                    	zMin = Z;
                    }


                X = DrillToolpath2.ReadFloat(binReader,354,258);
            	Y = DrillToolpath2.ReadFloat(binReader,28,124);
            	Z = binReader.ReadSingle();

            	facet.SetVertex3(new Point3D(X,Y,Z));

                    if(X > xMax){
                    	xMax = X;
                    }

                    if(Y > yMax){
                    	yMax = Y;
                    }

                    if(Z > zMax){
                    	zMax = Z;
                    }


                    if(X < xMin){
                    	xMin = X;
                    }

                    if(Y < yMin){
                    	yMin = Y;
                    }

                    if(Z < zMin){
                    	zMin = Z;
                    }


                //Padding to next iteration
                binReader.ReadInt16();


                tracks.Add(facet);

    		}//for loop

    		binReader.Close();
    		fs.Close();

			}//try

			catch {
					}


			}//if


			AppInfo.EndOperation(false);

return tracks;

}



/// <summary>
/// Scans line by line, and only a line starting with a stored prefix begins a facet. That facet
/// then consumes the following lines: one skipped, then one per vertex. Lines outside a facet are
/// ignored.
/// </summary>
private List<Edge2> ReadAsciiTracks(string path){

List<Edge2> facets = new List<Edge2>();

using (StreamReader reader = new StreamReader(path)){

double xMin = double.MaxValue;
double yMin = double.MaxValue;
double zMin = double.MaxValue;
double xMax = double.MinValue;
double yMax = double.MinValue;
double zMax = double.MinValue;

string line; 

Point3D vertex;

while((line = reader.ReadLine()) != null){
line = ViewportControl.ParseText(line,27,69);
 if(Position3D.TextStartsWith(line,StringDecoder.DecryptString(1890623764),118,55)){

Edge2 facet = new Edge2();

// The normal's coordinates come from the facet line with two stored strings removed.
facet.SetNormal(this.ParsePoint(ViewportControl.ParseText(SplineShape.SelectString(SplineShape.SelectString(line,StringDecoder.Decrypt(957506468),StringDecoder.DecodeString2(1906432652),795,871),StringDecoder.DecodeString2(1906432979),StringDecoder.Decrypt(957506102),552,596),120,38)));

// This line is read and discarded before the first vertex line.
Gauge.ReadNextLine(reader,559,583);
line = SplineShape.SelectString(Gauge.ReadNextLine(reader,712,672),StringDecoder.DecodeString3(1540053152),StringDecoder.DecryptString2(687115555),277,361);

vertex = this.ParsePoint(ViewportControl.ParseText(line,659,717));

if(vertex.X > xMax){//x
xMax = vertex.X;
}

if(vertex.X < xMin){//x
xMin = vertex.X;
}


if(vertex.Y > yMax){//y
yMax = vertex.Y;
}

if(vertex.Y < yMin){//y
yMin = vertex.Y;
}


if(vertex.Z > zMax){//z
zMax = vertex.Z;
}

if(vertex.Z < zMin){//z
zMin = vertex.Z;
}

facet.SetVertex1(vertex);

line = SplineShape.SelectString(Gauge.ReadNextLine(reader,55,95),StringDecoder.Decrypt(957506471),StringDecoder.DecodeString2(1906432652),88,36);

vertex = this.ParsePoint(ViewportControl.ParseText(line,358,312));

if(vertex.X > xMax){//x
xMax = vertex.X;
}

if(vertex.X < xMin){//x
xMin = vertex.X;
}


if(vertex.Y > yMax){//y
yMax = vertex.Y;
}

if(vertex.Y < yMin){//y
yMin = vertex.Y;
}


if(vertex.Z > zMax){//z
zMax = vertex.Z;
}

if(vertex.Z < zMin){//z
zMin = vertex.Z;
}

facet.SetVertex2(vertex);

// If the file ends before this line, ReadLine returns null and the call throws. The exception
// reaches the caller's catch, which returns its still-empty list.
line = reader.ReadLine().Replace(StringDecoder.ResolveString(1017064927),StringDecoder.DecodeString(540082149)).Trim();

vertex = this.ParsePoint(line);

if(vertex.X > xMax){//x
xMax = vertex.X;
}

if(vertex.X < xMin){//x
xMin = vertex.X;
}


if(vertex.Y > yMax){//y
yMax = vertex.Y;
}

if(vertex.Y < yMin){//y
yMin = vertex.Y;
}


if(vertex.Z > zMax){//z
zMax = vertex.Z;
}

if(vertex.Z < zMin){//z
zMin = vertex.Z;
}

facet.SetVertex3(vertex);

    facets.Add(facet);

 }
}

reader.Close();

}
return facets;
}



/// <summary>
/// Splits on spaces by hand. The first token becomes x, the second y, and further tokens ending in
/// a space are dropped. double.MinValue marks a coordinate as unfilled, so with "5 7" x becomes 5,
/// y stays double.MinValue, and the text after the last space becomes z.
/// </summary>
private Point3D ParsePoint(string text){
double x = double.MinValue;
double y = double.MinValue;
double z = double.MinValue;

string temp = "";

for(int k = 0;k < text.Length;k++){
if(PropertyEditorWindow.GetCharAt(text,k,910,1004) == ' '){

if(SuggestionBox.GetLength(temp,0,37) > 0){

if(x == double.MinValue){
x = AlignmentHelper.ParseDouble(temp,523,570);
}

else if(y == double.MinValue){
y = AlignmentHelper.ParseDouble(temp,794,811);
}

temp = StringDecoder.ResolveString(1017064632);
}
}

else{
temp = temp + PropertyEditorWindow.GetCharAt(text,k,714,680);
}
}

// z comes from whatever follows the last space. It is parsed with the invariant culture, so a dot
// is the decimal separator whatever the machine's locale.
z = System.Convert.ToDouble(temp, System.Globalization.CultureInfo.InvariantCulture);

Point3D vertex = new Point3D(x,y,z);

return vertex;
}

    /// <summary>
    /// Returns the column's Width unchanged; the two integer arguments are not read.
    /// </summary>
    internal static System.Windows.GridLength GetColumnWidth(System.Windows.Controls.ColumnDefinition column, int key1, int key2)
    {
        return column.Width;
    }
 }


 } 
