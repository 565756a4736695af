/*
 * Keeps the application's pages, each a CameraList identified by its Title. The first PageList
 * constructed becomes the shared Instance. LoadPages reads every page file from a data subfolder
 * and keeps only the first page of each title. It then adds the built-in pages through SetPage,
 * which replaces any page already stored under the same key. The built-in pages look up their
 * sections through SectionList.Instance, so sections must be loaded before LoadPages runs.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

namespace Geometry
{
  [DefaultMember("Item")]
  public class PageList : List<CameraList>
  {
    /// <summary>
    /// Path made by joining the data folder with a subfolder name; the constructor sets it.
    /// </summary>
    private string folder;
    /// <summary>
    /// The first PageList ever constructed; later instances leave it pointing at that first one.
    /// </summary>
    public static PageList Instance;

    [SpecialName]
    public CameraList FindPage(string title)
    {
      // Scans the list in order and returns the first page whose Title matches under
      // MeshBuilder.StringEquals, or null when none matches or the list is empty.
      CameraList found = null;
      using (List<CameraList>.Enumerator enumerator = this.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          CameraList page = enumerator.Current;
          if (MeshBuilder.StringEquals(page.Title, title, 939, 896))
          {
            found = page;
            break;
          }
        }
      }
      return found;
    }

    [SpecialName]
    public void SetPage(string title, CameraList page)
    {
      // Replaces the first page whose Title matches, keeping its position, and otherwise appends.
      // For example, with [A, B], SetPage("B", X) gives [A, X] and SetPage("C", Y) then gives [A,
      // X, Y].
      for (int index = 0; index < this.Count; ++index)
      {
        if (MeshBuilder.StringEquals(this[index].Title, title, 765, 726))
        {
          this[index] = page;
          return;
        }
      }
      this.Add(page);
    }

    public PageList()
    {
      // The folder is set on every construction, but Instance is claimed only when no PageList
      // holds it yet.
      this.folder = CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.ResolveString3(1195819635), 899, 1000);
      if (PageList.Instance != null)
        return;
      PageList.Instance = this;
    }

    private void AddDefaultPages()
    {
      // Each built-in page is marked dirty and gets one or more cameras, each built from a section
      // looked up by name. BuildSections returns null for an unknown name, and that null is passed
      // straight into the Camera.
      CameraList page1 = new CameraList();
      page1.Title = StringDecoder.DecodeString2(673209496);
      page1.IsDirty = true;
      // SectionList.Instance must already exist here, because reading BuildSections from a null
      // Instance throws.
      page1.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867020)), 0.35, -45.0, 5.0, 0.0));
      this.SetPage(StringDecoder.DecodeString2(673209496), page1);
      CameraList page2 = new CameraList();
      page2.Title = StringDecoder.DecodeString3(1419167335);
      page2.IsDirty = true;
      page2.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString2(2082973706)), 0.35, -45.0, 15.0, 0.0));
      this.SetPage(StringDecoder.DecodeString3(1419167335), page2);
      CameraList page3 = new CameraList();
      page3.Title = StringDecoder.DecodeString4(877434014);
      page3.IsDirty = true;
      page3.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecryptString(65597203)), 0.35, -45.0, 10.0, 0.0));
      page3.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString2(2082973705)), 0.35, 45.0, 10.0, 5.0));
      // SetPage matches on its first argument, not on page3.Title, so the key that decides
      // replacement comes from a different decoder call than the title set above.
      this.SetPage(StringDecoder.DecodeString3(1419167334), page3);
      CameraList page4 = new CameraList();
      page4.Title = StringDecoder.DecodeString4(877434013);
      page4.IsDirty = true;
      // The four cameras on this page share every argument except the section and the last value,
      // which steps 0, 5, 10, 15.
      page4.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecryptString(65597203)), 0.35, -45.0, 35.0, 0.0));
      page4.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString2(2082973706)), 0.35, -45.0, 35.0, 5.0));
      page4.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867020)), 0.35, -45.0, 35.0, 10.0));
      page4.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecodeString(1266591473)), 0.35, -45.0, 35.0, 15.0));
      this.SetPage(StringDecoder.DecodeString5(1122166609), page4);
      CameraList page5 = new CameraList();
      page5.Title = StringDecoder.DecodeString2(673209499);
      page5.IsDirty = true;
      page5.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867027)), 0.35, -45.0, 10.0, 0.0));
      page5.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecodeString(1266591473)), 0.35, -45.0, 10.0, 5.0));
      this.SetPage(StringDecoder.DecodeString5(1122166610), page5);
      CameraList page6 = new CameraList();
      page6.Title = StringDecoder.DecodeString2(673209498);
      page6.IsDirty = true;
      page6.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867027)), 0.35, -45.0, 10.0, 0.0));
      page6.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecodeString(1266591472)), 0.35, -45.0, 10.0, 5.0));
      this.SetPage(StringDecoder.DecodeString5(1122166611), page6);
      CameraList page7 = new CameraList();
      page7.Title = StringDecoder.DecodeString2(673209493);
      page7.IsDirty = true;
      page7.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867020)), 0.35, -45.0, 10.0, 0.0));
      page7.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecodeString(1266591473)), 0.35, 45.0, 10.0, 0.0));
      this.SetPage(StringDecoder.DecodeString5(1122166620), page7);
      CameraList page8 = new CameraList();
      page8.Title = StringDecoder.DecodeString2(673209492);
      page8.IsDirty = true;
      page8.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.ResolveString(1296867020)), 0.35, -45.0, 5.0, 0.0));
      page8.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.DecodeString(1266591487)), 0.35, 45.0, 10.0, 0.0));
      page8.Add(new Camera(SectionList.Instance.BuildSections(StringDecoder.Decode(1825513590)), 0.35, 45.0, 10.0, 5.0));
      this.SetPage(StringDecoder.ResolveString3(1195819634), page8);
    }

    public void LoadPages()
    {
      // BeginLoad and EndLoad bracket the file reads with the same false argument.
      AppPaths.BeginLoad(false);
      List<string> files = FileHelper.GetFiles(CuboidModel.Concat(AppPaths.GetDataFolder(), StringDecoder.DecodeString(1266591486), 114, 25), StringDecoder.Decode(1825513589));
      foreach (string file in files)
      {
        CameraList page = new CameraList();
        page.LoadFromFile(file);
        // A file whose title is already in the list is dropped, so the earliest file returned by
        // GetFiles wins for each title.
        if (this.FindPage(page.Title) == null)
          this.Add(page);
      }
      AppPaths.EndLoad(false);
      // The built-in pages run last, so they overwrite any loaded page stored under the same key.
      this.AddDefaultPages();
    }

    public void Refresh()
    {
    }

    [SecuritySafeCritical]
    static PageList()
    {
      // Runs once, before the type is first used.
      Bootstrap.Initialize();
    }
  }
}
