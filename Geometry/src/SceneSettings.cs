/*
 * Holds nine indexed scene settings: an integer, two doubles, four colors and two flags. The
 * constructor loads each one from FontFactory.Api, falling back to a built-in default, and stores
 * it with SetValue. After that, callers read, write and label settings by index (0 to 8) through
 * GetValue, TrySetParam and GetName. The explicit IFontProvider and IValueProvider members only
 * forward to the public methods.
 */
using System;
using Material = Assimp.ManagedAssimp.Material;
using Scene = Assimp.ManagedAssimp.Scene;
using MatrixStack = SlimDX.Direct3D9.MatrixStack;
using Result = SlimDX.Result;
using FontFamily = System.Windows.Media.FontFamily;

namespace Geometry
{
   public class SceneSettings : FontFactory, ItemNode, IValueProvider
   {

      #region Constructor

      /// <summary>
      /// Each setting is read from the shared FontFactory.Api under a key from StringDecoder, and
      /// the second argument is the fallback. Examples are 250000 for the integer, 5000 for both
      /// doubles, false for both flags, and fixed colors built with PlotSeries, ConvertHelper and
      /// DrawingImporter.
      /// </summary>
      public SceneSettings()
      {
         FontFactory api = FontFactory.Api;

         this.SetValue(StringDecoder.DecodeString(1266591556), api.ReadInt(StringDecoder.ResolveString2(2082974143), 250000));
         this.SetValue(StringDecoder.Decode(1825513929), api.ReadDouble(StringDecoder.ResolveString(1296867283), 5000d));
         this.SetValue(StringDecoder.ResolveString(1296867178), api.ReadDouble(StringDecoder.DecryptString(65597091), 5000d));
         this.SetValue(StringDecoder.DecryptString(65597088), api.ReadColor(StringDecoder.DecodeString(1266591555), PlotSeries.PickColor(445, 427)));
         this.SetValue(StringDecoder.ResolveString2(2082974142), api.ReadColor(StringDecoder.Decode(1825513838), ConvertHelper.CreateColor(564, 638)));
         this.SetValue(StringDecoder.ResolveString(1296867177), api.ReadColor(StringDecoder.DecryptString(65597089), DrawingImporter.MakeColor(170, 170, 170, 673, 725)));
         this.SetValue(StringDecoder.DecodeString2(673209796), api.ReadColor(StringDecoder.DecodeString4(877434351), DrawingImporter.MakeColor(200, 200, 200, 696, 716)));
         this.SetValue(StringDecoder.Decode(1825513928), api.ReadBool(StringDecoder.ResolveString(1296867176), false));
         this.SetValue(StringDecoder.DecodeString(1266591554), api.ReadBool(StringDecoder.ResolveString2(2082974141), false));
      }

      #endregion

      #region Implementation of IValueProvider

      /// <summary>
      /// An empty key list, with HasOption and CanRead always returning false, means the explicit
      /// IsHidden and IsReadOnly(int) members report no index as hidden or read-only.
      /// </summary>
      public virtual int[] GetKeys() { return new int[0]; }
      public bool HasOption(int index) { return false; }
      public bool CanRead(int index) { return false; }

      /// <summary>
      /// Indices 0 to 2 store the converted number only when it is greater than zero, so a value
      /// converting to 0 or below leaves the previous setting in place. Indices 3 to 6 convert
      /// through DelegateRemover.ToColor. Indices 7 and 8 unbox directly, so a non-bool value
      /// throws InvalidCastException and null throws NullReferenceException.
      /// </summary>
      public virtual bool TrySetParam(int index, object value)
      {
         switch (index)
         {
            case 0:
               if (ValueConverter2.ToInt(value, 0) > 0)
                  this.SetValue(StringDecoder.DecodeString2(673209799), ValueConverter2.ToInt(value, 0));
               break;
            case 1:
               if (ValueConverter2.ToDouble(value, 0d) > 0d)
                  this.SetValue(StringDecoder.Decode(1825513929), ValueConverter2.ToDouble(value, 0d));
               break;
            case 2:
               if (ValueConverter2.ToDouble(value, 0d) > 0d)
                  this.SetValue(StringDecoder.DecodeString5(1122166510), ValueConverter2.ToDouble(value, 0d));
               break;
            case 3:
               this.SetValue(StringDecoder.DecodeString3(1419167438), DelegateRemover.ToColor(value));
               break;
            case 4:
               this.SetValue(StringDecoder.DecodeString5(1122166511), DelegateRemover.ToColor(value));
               break;
            case 5:
               this.SetValue(StringDecoder.DecodeString4(877433955), DelegateRemover.ToColor(value));
               break;
            case 6:
               this.SetValue(StringDecoder.DecodeString2(673209796), DelegateRemover.ToColor(value));
               break;
            case 7:
               this.SetValue(StringDecoder.ResolveString3(1195819990), (bool)value);
               break;
            case 8:
               this.SetValue(StringDecoder.DecodeString3(1419167545), (bool)value);
               break;
         }

         // True is returned even for an unknown index or an ignored non-positive number, so
         // callers cannot use the result to detect rejection.
         return true;
      }

      /// <summary>
      /// Each value is boxed with its stored type (int, double, color or bool), so callers must
      /// cast to match the index. Any index outside 0 to 8 yields null.
      /// </summary>
      public virtual object GetValue(int index)
      {
         switch (index)
         {
            case 0:
               return this.GetInt(StringDecoder.DecodeString3(1419167544));
            case 1:
               return this.GetDouble(StringDecoder.DecodeString(1266591553));
            case 2:
               return this.GetDouble(StringDecoder.DecodeString5(1122166510));
            case 3:
               return this.GetColor(StringDecoder.DecryptString(65597088));
            case 4:
               return this.GetColor(StringDecoder.DecodeString4(877433943));
            case 5:
               return this.GetColor(StringDecoder.ResolveString(1296867177));
            case 6:
               return this.GetColor(StringDecoder.DecodeString2(673209796));
            case 7:
               return this.GetBool(StringDecoder.Decode(1825513928));
            case 8:
               return this.GetBool(StringDecoder.ResolveString3(1195819993));
            default:
               return null;
         }
      }

      /// <summary>
      /// Supplies the display label for each index, and any out-of-range index gets a single
      /// fallback label instead of null.
      /// </summary>
      public virtual string GetName(int index)
      {
         switch (index)
         {
            case 0:
               return StringDecoder.DecodeString(1266591552);
            case 1:
               return StringDecoder.ResolveString2(2082974140);
            case 2:
               return StringDecoder.Decode(1825513927);
            case 3:
               return StringDecoder.ResolveString(1296867183);
            case 4:
               return StringDecoder.DecryptString(65597102);
            case 5:
               return StringDecoder.DecodeString(1266591675);
            case 6:
               return StringDecoder.ResolveString2(2082974021);
            case 7:
               return StringDecoder.Decode(1825513926);
            case 8:
               return StringDecoder.ResolveString(1296867182);
            default:
               return StringDecoder.DecryptString(65597238);
         }
      }

      /// <summary>
      /// Nine matches the cases 0 to 8 handled by TrySetParam, GetValue and GetName. Exposed as
      /// IFontProvider.GetCount, it tells consumers how many indices to walk.
      /// </summary>
      public virtual int GetDepth()
      {
         return 9;
      }

      /// <summary>
      /// Surfaced through IFontProvider.IsModified, so that interface always reports false unless a
      /// subclass overrides this.
      /// </summary>
      public virtual bool IsReadOnly()
      {
         return false;
      }

      /// <summary>
      /// No index supplies its own font family, so consumers get null for every index.
      /// </summary>
      public virtual FontFamily GetFont(int index)
      {
         return null;
      }

      #endregion

      #region Static Members

      /// <summary>
      /// Bootstrap.Initialize runs once, before the first static member access or instance creation
      /// of SceneSettings.
      /// </summary>
      [System.Security.SecuritySafeCritical]
      static SceneSettings()
      {
         Bootstrap.Initialize();
      }

      /// <summary>
      /// Returns whatever scene.getMaterials() yields, with no copying or filtering here.
      /// </summary>
      internal static Material[] GetSceneMaterials(Scene scene, int key1, int key2)
      {
         return scene.getMaterials();
      }

      /// <summary>
      /// Applies the scale directly to the caller's MatrixStack, mutating it, and passes back the
      /// SlimDX Result from Scale.
      /// </summary>
      internal static Result ScaleStack(MatrixStack stack, float x, float y, float z, int key1, int key2)
      {
         return stack.Scale(x, y, z);
      }

      #endregion

      #region Index

      /// <summary>
      /// Returns 0 until SetIndex is called, since the field starts at its default.
      /// </summary>
      public int GetIndex()
      {
         return this.index;
      }

      public void SetIndex(int index)
      {
         this.index = index;
      }

      private int index;

      #endregion

       /// <summary>
       /// The explicit interface members call the public virtual methods, so overrides in
       /// subclasses also take effect through IFontProvider and IValueProvider.
       /// </summary>
       bool IFontProvider.SetValue(int index, object value) { return this.TrySetParam(index, value); }
       string IFontProvider.GetLabel(int index) { return this.GetName(index); }
       int IFontProvider.GetCount() { return this.GetDepth(); }
       System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFont(index); }
       int[] IFontProvider.GetIndexList() { return this.GetKeys(); }
       bool IValueProvider.IsHidden(int index) { return this.HasOption(index); }
       bool IValueProvider.IsReadOnly(int index) { return this.CanRead(index); }

       bool IFontProvider.IsModified() { return this.IsReadOnly(); }
       /// <summary>
       /// Always an empty array, independent of the settings held.
       /// </summary>
       int[] IFontProvider.FormatHelper() { return new int[0]; }
   }
}
