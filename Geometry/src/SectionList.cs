/*
 * Keeps the known sections, each a Section2 identified by its name. The first SectionList
 * constructed becomes the shared Instance, which PageList's built-in pages read. LoadSections
 * loads every section file from a data subfolder and keeps only the first of each name. It then
 * adds the built-in names, unlike PageList, which overwrites: here a default is added only when
 * its name is still missing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

namespace Geometry
{
  [DefaultMember("Item")]
  public partial class SectionList : List<Section2>
  {
    private string folder;
    /// <summary>
    /// The first SectionList constructed; later instances leave it unchanged.
    /// </summary>
    public static SectionList Instance;

    [SpecialName]
    public Section2 BuildSections(string name)
    {
      // Returns the first section whose name matches under MeshBuilder.StringEquals, or null when
      // none does.
      Section2 found = null;
      using (List<Section2>.Enumerator enumerator = this.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          Section2 section = enumerator.Current;
          if (MeshBuilder.StringEquals(section.Name(), name, 650, 673))
          {
            found = section;
            break;
          }
        }
      }
      return found;
    }

    [SpecialName]
    public void SetSection(string name, Section2 section)
    {
      // Replaces the first section with a matching name in place, or appends the section when none
      // matches.
      for (int index = 0; index < this.Count; ++index)
      {
        if (MeshBuilder.StringEquals(this[index].Name(), name, 140, 167))
        {
          this[index] = section;
          return;
        }
      }
      this.Add(section);
    }

    public SectionList()
    {
      // Instance is claimed only when it is still null.
      this.folder = CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString3(1195819637), 251, 144);
      if (SectionList.Instance != null)
        return;
      SectionList.Instance = this;
    }

    public void LoadSections()
    {
      AppPaths.BeginLoad(false);
      List<string> files = FileHelper.GetFiles(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591367), 97, 10), StringDecoder.Decode(1825513584));
      foreach (string file in files)
      {
        Section2 section = new Section2();
        section.LoadFile(file);
        // A file whose section name is already present is discarded, so the earliest file in
        // GetFiles order wins.
        if (this.BuildSections(section.Name()) == null)
          this.Add(section);
      }
      AppPaths.EndLoad(false);
      // Must run after the files load, so that a loaded section keeps its name and the default is
      // skipped.
      this.AddDefaultSections();
    }

    /// <summary>
    /// The built-in sections: the names PageList's default pages and ElementGroup (arc arrows and
    /// its default slot) look up, so BuildSections finds them. No dash lengths for them stand in
    /// the code, so each is written solid (an empty pattern); a file of the same name keeps its own.
    /// </summary>
    private void AddDefaultSections()
    {
      string[] names = new string[11]
      {
        StringDecoder.ResolveString(1296867020),
        StringDecoder.ResolveString2(2082973706),
        StringDecoder.DecryptString(65597203),
        StringDecoder.ResolveString2(2082973705),
        StringDecoder.DecodeString(1266591473),
        StringDecoder.ResolveString(1296867027),
        StringDecoder.DecodeString(1266591472),
        StringDecoder.DecodeString(1266591487),
        StringDecoder.Decode(1825513590),
        StringDecoder.ResolveString(1296867155),
        StringDecoder.ResolveString3(1195819904)
      };
      foreach (string name in names)
      {
        // If the loaded files hold 3 of the 11 names, the other 8 are appended in array order.
        if (this.BuildSections(name) != null)
          continue;
        Section2 section = new Section2(name, new double[0]);
        section.SetEnabled(true);
        this.Add(section);
      }
    }

    public void Refresh()
    {
    }

    [SecuritySafeCritical]
    static SectionList()
    {
      // Runs once, before the type is first used.
      Bootstrap.Initialize();
    }
  }
}
