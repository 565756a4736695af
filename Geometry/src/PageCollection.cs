/*
 * Holds a list of camera states that can be loaded from a binary file, merged with per-entry files
 * from an application folder, and saved back as one file per entry. The first instance built
 * registers itself as the static Instance. Load reads the binary file through ReadFrom, then
 * merges folder files by title, and seeds one default entry if nothing was loaded. ExportNames,
 * called by Shutdown, saves each entry under its cleaned title, and Write produces the tagged
 * layout that ReadFrom's negative-count branch parses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Geometry{
	public class PageCollection : List<CameraState>{
		/// <summary>
		/// Set only by the first instance constructed; later instances leave it unchanged.
		/// </summary>
		public static PageCollection Instance=null;

		private string filename;			
		public int DefaultRate=2000;

		public PageCollection()
        {
			if (PageCollection.Instance == null)
				PageCollection.Instance = this;
			filename= AppPaths.GetConfigPath() + StringDecoder.DecodeString4(877433888);
		}

		/// <summary>
		/// Deep copy: each entry is cloned, so edits to the copy leave this list's entries
		/// untouched.
		/// </summary>
		public PageCollection CloneAll()
        {
			var cl=new PageCollection();

			foreach( var cx in this)
				cl.Add(cx.Clone());

			return cl;
		}

		/// <summary>
		/// Linear scan that returns the first entry whose title equals name, or null; with
		/// duplicate titles only the first is reachable.
		/// </summary>
		public CameraState FindByName(string name){
			foreach( CameraState c in this)
				if(c.GetTitle()==name)
					return c;
			return null;
		}

		/// <summary>
		/// Replaces only the first match in place; if no title matches it does nothing and never
		/// adds.
		/// </summary>
		public void ReplaceByName(string name, CameraState value){
			int count = this.Count;
			for(int i=0;i<count;i++){
				if(this[i].GetTitle()==name){
					this[i]=value;
					return;
				}
			}
		}
				
		/// <summary>
		/// Builds the single default entry that Load adds only when the list is still empty.
		/// </summary>
		private void SetupNewContourList()
        {
			CameraState app = new CameraState();
			app.SetTitle(StringDecoder.ResolveString2(2082973845));
			app.SetNote(StringDecoder.DecodeString5(1122166728));
			app.SetIndex(0);
			app.SetPanAngle(2000.0);
			app.SetTiltAngle(-10.0);
			app.SetZoomLevel(2000.0);
			app.SetOffsetX(10.0);
			app.SetOffsetY(0.0);
			app.SetDelay(CurveMath.NormalCut);
			app.SetDuration(0.0);
			app.SetEnabled(true);
			app.SetCooling(TORVITRO.Cam.CoolingType.None);
			app.SetIntensity(0.0);
			app.SetLooping(true);
			this.Add(app);
		}

        /// <summary>
        /// Sources are read in order: binary file, names listed line by line in a file, then every
        /// file matching a folder pattern; a later entry whose title already exists overwrites that
        /// entry through CopyFrom instead of adding a duplicate.
        /// </summary>
        public void Load() {
			FileStream fileStream = null;
			BinaryReader binaryReader=null;

			// A missing binary file is skipped silently, and read errors are logged while loading
			// goes on with the folder.
			if(File.Exists(filename))
				try
				{
					fileStream = new FileStream(filename, FileMode.Open);
					binaryReader = new BinaryReader(fileStream);
					this.ReadFrom(binaryReader);
					binaryReader.Close();
					fileStream.Close();
				}
				catch (Exception ex)
				{
					object[] oa={"MyContourList::ReadBinaryData: " + ex.Message};
					Logger.ShowLog(oa);
				}

			try
			{
				try
				{
					AppPaths.SetActive(false);
					if(Directory.Exists(AppPaths.GetPath()+StringDecoder.DecodeString3(1419167461))){
						if(File.Exists(AppPaths.GetPath()+StringDecoder.ResolveString(1296866898))){
							var ss= File.ReadAllLines(AppPaths.GetPath()+StringDecoder.DecodeString3(1419167460));
							string s;
							for(int i=0;i<ss.Length;i++){
								s=AppPaths.GetPath()+StringDecoder.ResolveString3(1195819760)+ss[i]+".cim";
								if(File.Exists(s)){
									var c =new CameraState();
									c.Load(s,DefaultRate);
									// For example, if the binary file and a folder file share a
									// title, the folder file's values win.
									if(FindByName(c.GetTitle())==null)
										this.Add(c);
									else
										FindByName(c.GetTitle()).CopyFrom(c);
								}
							}
						}
						var files= Directory.GetFiles(AppPaths.GetPath()+StringDecoder.DecodeString3(1419167461),StringDecoder.DecodeString3(1419167463));
						for(int i=0;i<files.Length;i++){
							var c =new CameraState();
							c.Load(files[i],DefaultRate);
							if(FindByName(c.GetTitle())==null)
								this.Add(c);
							else
								FindByName(c.GetTitle()).CopyFrom(c);
						}
					}
				}
				catch(Exception ex){
					object[] oa={"MyContourList:: ReadBinaryData: "+ex.Message};
					Logger.ShowLog(oa);
				}
			}
			finally
			{
				// Runs even when reading the folder throws.
				AppPaths.SetChanged(false);
			}

			if(Count==0)
				SetupNewContourList();		
		}

		/// <summary>
		/// A negative leading count marks the tagged layout written by Write; otherwise the count
		/// is the number of entries, each read with rate 1000.
		/// </summary>
		public void ReadFrom(BinaryReader br) {
			int cnt= br.ReadInt32();
			if (cnt<0){
				string tag=br.ReadString();
				while(tag!=StringDecoder.DecodeString2(673209353)){
					// Each entry is read with the current DefaultRate, so the rate tag affects
					// only entries that come after it.
					if(tag=="Version_2000")
						DefaultRate=br.ReadInt32();
					else if(tag==StringDecoder.DecodeString3(1419167462)){
						CameraState c=new CameraState();
						c.Read(br,DefaultRate);
						this.Add(c);
					}
					tag=br.ReadString();
				}
				return;
			}
			for(int i=0;i<cnt;i++){
				CameraState c=new CameraState();
				c.Read(br,1000);
				this.Add(c);
			}
		}

		/// <summary>
		/// On closing, the collection is saved.
		/// </summary>
		public void Shutdown() {
			ExportNames();
		}

		/// <summary>
		/// Deleting the binary file first means the next Load finds it missing and rebuilds the
		/// list from the per-entry files alone.
		/// </summary>
		public void ExportNames() {
			string name;

			try{
				FileHelper.DeleteFile(filename);
				FileHelper.CreateDirectory(AppPaths.GetPath()+StringDecoder.ResolveString(1296866897));
				AppPaths.SetActive(false);
				List<string> ss=new List<string>();
				foreach (CameraState c in this){
					name=c.GetTitle();
					if(name==null)
						continue;
					// Cleaning example: a title of "Front view" is saved as "Front_view"; two
					// titles that clean to the same name write to the same file.
					foreach(char ch in Path.GetInvalidFileNameChars())
						name=name.Replace(ch,'_');
					name=name.Replace(' ','_');
					c.Save(AppPaths.GetPath()+StringDecoder.DecodeString3(1419167457)+name+".cim");
					ss.Add(name);
				}
				// Writes the cleaned names one per line in list order; entries with a null title
				// are left out.
				FileHelper.WriteLines(AppPaths.GetPath()+StringDecoder.DecodeString4(877433895),ss.ToArray());
			}
			catch(Exception ex){
				object[] oa={"MyContourList:: SaveBinaryData: "+ex.Message};
				Logger.ShowLog(oa);		
			}
		}
		
		/// <summary>
		/// Layout: -1, the version tag, the rate, one tag before each entry, then a closing tag.
		/// </summary>
		public void Write(BinaryWriter bw) {
			bw.Write(-1);
			bw.Write("Version_2000");
			bw.Write(DefaultRate);
			foreach (CameraState c in this){
				bw.Write(StringDecoder.DecodeString2(673209352));
				c.Write(bw);
			}
			bw.Write(StringDecoder.ResolveString(1296866903));
		}	
	}

}
