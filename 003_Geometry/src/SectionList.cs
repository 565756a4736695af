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
    public static SectionList Instance;

    /// <summary>
    /// Despite the name, this only searches. It returns the first section whose name matches, or
    /// null if none does.
    /// </summary>
    [SpecialName]
    public Section2 BuildSections(string name)
    {
      Section2 found = (Section2) null;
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

    /// <summary>
    /// Replaces the first section with a matching name, or appends one when none matches.
    /// </summary>
    [SpecialName]
    public void SetSection(string name, Section2 section)
    {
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
      this.folder = CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString3(1195819637), 251, 144);
      if (SectionList.Instance != null)
        return;
      SectionList.Instance = this;
    }

    /// <summary>
    /// Section files load before the defaults. A file whose name is already present is skipped, so
    /// the first file listed wins.
    /// </summary>
    public void LoadSections()
    {
      AppPaths.BeginLoad(false);
      List<string> files = FileHelper.GetFiles(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591367), 97, 10), StringDecoder.Decode(1825513584));
      foreach (string file in files)
      {
        Section2 section = new Section2();
        section.LoadFile(file);
        if (this.BuildSections(section.Name()) == null)
          this.Add(section);
      }
      AppPaths.EndLoad(false);
      this.SortSections();
    }

    /// <summary>
    /// Orders the sections by name once all files are in, so the order does not depend on file
    /// enumeration.
    /// </summary>
    public void SortSections()
    {
      this.Sort((first, second) => string.Compare(first.Name(), second.Name(), System.StringComparison.Ordinal));
    }

    public void Refresh()
    {
    }

    [SecuritySafeCritical]
    static SectionList()
    {
      Bootstrap.Initialize();
    }
  }
}
