using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using TORVITRO;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Documents;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on ShapeFileImporter, copied from ShapeFileImporter.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class ShapeFileImporter
    {
        /// <summary>
        /// 文字列が指定された文字列で始まる、または終わるかを判定する
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="value">比較する文字列</param>
        /// <param name="key1">分岐数値</param>
        /// <param name="key2">分岐数値</param>
        /// <returns>判定結果</returns>
        internal static Boolean MatchesAffix(String text, String value, Int32 key1, Int32 key2)
        {
            // The two keys are XORed to pick the test. 0x3A checks the start of the text, 0x3B
            // checks the end, and any other result also checks the start.
            switch (key2 ^ key1)
            {
                case 0x3A:
                    return text.StartsWith(value) == true;

                case 0x3B:
                    return text.EndsWith(value) == true;
            }
            return text.StartsWith(value) == true;
        }

        /// <summary>
        /// プロパティの値を取得する
        /// </summary>
        /// <param name="property">プロパティ情報</param>
        /// <param name="target">対象オブジェクト</param>
        /// <param name="flags">バインディングフラグ</param>
        /// <param name="binder">バインディング</param>
        /// <param name="index">インデックス</param>
        /// <param name="culture">カルチャ情報</param>
        /// <param name="key1">分岐数値</param>
        /// <param name="key2">分岐数値</param>
        /// <returns>プロパティの値</returns>
        internal static Object GetPropertyValue(
            System.Reflection.PropertyInfo property,
            Object target,
            System.Reflection.BindingFlags flags,
            System.Reflection.Binder binder,
            Object[] index,
            System.Globalization.CultureInfo culture,
            Int32 key1,
            Int32 key2)
        {
            // Every key combination reads the property the same way.
            switch (key2 ^ key1)
            {
                case 0x5F:
                    return property.GetValue(target, flags, binder, index, culture);
                default:
                    break;
            }
            return property.GetValue(target, flags, binder, index, culture);
        }
    }
}
