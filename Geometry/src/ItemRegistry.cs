/*
 * Loads VectorFontLoader items from files in a folder under the application directory and finds
 * them by title. The constructor scans two file patterns in turn and keeps each file whose Load
 * returns true. The first registry built is kept in Instance.
 */
using System.Collections.Generic;
namespace Geometry
{
	public class ItemRegistry : List<VectorFontLoader>
	{
		string directory;
		public static ItemRegistry Instance;
		public ItemRegistry()
		{
			// Only the first registry built becomes Instance; later ones still fill themselves but
			// are not published.
			if (Instance == null) Instance = this;
			directory = PageEnumerator.JoinText(AppPaths.GetDirectory(), StringDecoder.DecryptString2(920046634), 409, 401);
			if (ScriptCollection.DirectoryExists(directory, 142, 240))
			{
				string[] words;
				words = MeshGroup.FindFiles(directory, StringDecoder.DecryptString(428063134), 292, 357);
				for (int i = 0; i < words.Length; i++)
				{
					VectorFontLoader l = new VectorFontLoader();
					if (l.Load(words[i])) Add(l);
				}
				words = MeshGroup.FindFiles(directory, StringDecoder.DecodeString4(978986651), 566, 631);
				for (int i = 0; i < words.Length; i++)
				{
					VectorFontLoader l = new VectorFontLoader();
					if (l.Load(words[i])) Add(l);
				}
			}
		}
		///<summary>Returns the item with the given title</summary>
		public VectorFontLoader FindItem(string name)
		{
				// This is a linear scan that returns the first title match; the result is null
				// when nothing matches.
				foreach (VectorFontLoader l in this) if (PolylineVisual3D.StringEquals(l.Title, name, 81, 59)) return l;
			return null;
		}
		public TurtleDocument FindEntry(string name)
		{
			return this.FindItem(name) as TurtleDocument;
		}
	}
}
