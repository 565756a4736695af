/*
 * Loads material entries as TurtleDocument items and looks them up by name. The constructor builds
 * a path from AppInfo.Ⴅ() and "materials.mtl". When Vector3Extensions.DirectoryExists accepts that
 * path, it parses the strings from MarqueeControl.FindFiles, once with "\r\n" and once with "\n".
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
	public class ItemRegistry : List<TurtleDocument>
	{
		private string path;

		public static ItemRegistry Instance;

		public ItemRegistry()
		{
			// Only the first registry constructed becomes Instance.
			if (Instance == null)
			{
				Instance = this;
			}
			this.path = AppInfo.Ⴅ() + "materials.mtl";
			if (Vector3Extensions.DirectoryExists(this.path, 557, 611))
			{
				string[] array = MarqueeControl.FindFiles(this.path, "\r\n", 412, 450);
				for (int i = 0; i < array.Length; i++)
				{
					TurtleDocument document = new TurtleDocument();
					// Only documents whose parse returns true are kept.
					if (document.ParseDocument(array[i]))
					{
						this.Add(document);
					}
				}
				array = MarqueeControl.FindFiles(this.path, "\n", 905, 983);
				for (int j = 0; j < array.Length; j++)
				{
					TurtleDocument document2 = new TurtleDocument();
					if (document2.ParseDocument(array[j]))
					{
						this.Add(document2);
					}
				}
			}
		}

		/// <summary>
		/// Does a linear, case-sensitive search and returns the first match, or null.
		/// </summary>
		public TurtleDocument FindEntry(string name)
		{
			foreach (TurtleDocument current in this)
			{
				if (current.GetName().Equals(name))
				{
					return current;
				}
			}
			return null;
		}
	}
}
