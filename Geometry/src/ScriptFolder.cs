/*
 * Loads a list of script hosts from the script files in a folder under the application's base
 * directory, and creates that folder if it is missing. Every host shares the single Python engine
 * made in the constructor. LoadFolder refills the list, and FindByName searches it.
 */
namespace Geometry
{
	public class ScriptFolder:System.Collections.Generic.List<ScriptHost>
	{ 

		private TORVITRO.Script.PythonScript scriptEngine;
		/// <summary>
		/// Stays null until LoadFolder runs.
		/// </summary>
		private string folderPath=null;
		public string GetFolderPath()
		{
			return folderPath;
		}
    		public ScriptFolder()
		{
			scriptEngine=new TORVITRO.Script.PythonScript();
		}
		public ScriptHost FindByName(string name)
		{
			// This is a linear scan with exact string equality, so the first host whose label
			// matches wins, and null means no match.
			foreach (ScriptHost item in this)
			{
			     if (item.GetLabel() == name)
			     {
				     return item;
			     }
			}
			
			return null;
			
		}
		
		public  void LoadFolder()
		{
			// Clearing first means calling this again replaces the hosts instead of appending
			// duplicates.
			this.Clear();
			folderPath= PageEnumerator.JoinText(AppPaths.GetBaseDirectory(), StringDecoder.DecryptString2(920046700), 545, 553);
			if (!System.IO.Directory.Exists(folderPath))
			{
			    System.IO.Directory.CreateDirectory(folderPath);
			}
			System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(folderPath);
			System.IO.FileInfo[] files = directory.GetFiles(StringDecoder.DecodeString3(1596658737));
			for (int index = 0; index <files.Length; index++)
			{
			     System.IO.FileInfo file =files[index];


			    ScriptHost host =new ScriptHost(PromptShape.GetNameOrExtension(file, 664, 676),scriptEngine);
				// Files whose script fails to load are skipped, so the list can hold fewer hosts
				// than there are files.
				if (host.LoadScript())
				{
			        this.Add(host);
				}

			}
		}

		[System.Security.SecuritySafeCritical]
		static ScriptFolder()
		{
			StringDecoder.Initialize();
		}

		internal static System.Windows.Visibility GetVisibility(System.Windows.UIElement element, int key1, int key2)
		{
			return element.Visibility;
		}

		internal static double GetTop(ref System.Windows.Thickness thickness, int key1, int key2)
		{
			return thickness.Top;
		}
	}
}
