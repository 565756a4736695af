/*
 * Supplies a base set of language settings and text pieces that subclasses can replace member by
 * member, since every instance member is virtual. The defaults are constant: booleans and the
 * indent size are fixed, the lifecycle and 3D hooks do nothing, and each string member returns a
 * StringDecoder value while ignoring its arguments. The string members cycle through the same few
 * StringDecoder calls, so many of them return identical text. The two static helpers at the end
 * are one-line property accessors shared with other classes, such as ActivationWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class LanguageProvider
    {
        public virtual bool IsSupported() => true;
        /// <summary>
        /// The getter always returns null and the setter discards the value, so a script is kept
        /// only if a subclass overrides this property.
        /// </summary>
        public virtual TORVITRO.Script.Script Script
        {
            get => null;
            set { }
        }
        public virtual string GetLanguageName() => StringDecoder.Decrypt(957506102);
        public virtual string GetFileExtension() => StringDecoder.DecodeString4(1467998781);
        public virtual string GetCommentPrefix() => StringDecoder.DecryptString2(687115555);
        /// <summary>
        /// A fixed default of 6 that is not derived from GetTabText.
        /// </summary>
        public virtual int GetIndentSize() => 6;
        public virtual System.Text.Encoding GetEncoding() => AppInfo.GetEncoding();
        public virtual bool SupportsInteractive() => true;
        public virtual bool IsCaseSensitive() => false;
        public virtual bool SupportsDebugging() => false;

        /// <summary>
        /// These 3D hooks are empty. A Rect3D or Point3D passed to the base class has no effect.
        /// </summary>
        public virtual void ApplyRect3D(Rect3D bounds) {}
        public virtual void DrawPoint3D(Point3D point, double first, double second, double third) { }

        /// <summary>
        /// All five lifecycle calls are no-ops here, so they can be called in any order and any
        /// number of times.
        /// </summary>
        public virtual void Initialize()  {}
        public virtual void Shutdown() {}
        public virtual void Flush() {}
        public virtual void Restart() {}
        public virtual void Suspend() {}

        public virtual string GetErrorPrefix() => StringDecoder.DecodeString2(1906432652);
        public virtual string GetWarningPrefix() => StringDecoder.DecodeString5(1434660460);
        /// <summary>
        /// The value is ignored, so every number gives the same StringDecoder result.
        /// </summary>
        public virtual string FormatNumber(double value) => StringDecoder.DecodeString3(1540053451);
        public virtual string GetLineTerminator() => StringDecoder.DecodeString(540082149);
        public virtual string GetTabText() => StringDecoder.DecodeString6(224054228);
        public virtual string FormatString(string value) => StringDecoder.Decrypt(957506102);

        public virtual string GetPromptText() => StringDecoder.DecodeString4(1467998781);
        /// <summary>
        /// The char and double arrays are never read, so null or mismatched arrays cause no error
        /// at this level.
        /// </summary>
        public virtual string FormatCharsA(char[] letters, double[] values) => StringDecoder.DecryptString2(687115555);
        public virtual string FormatCharsB(char[] letters, double[] values) => StringDecoder.ResolveString(1017064632);
        public virtual string FormatCharsC(char[] letters, double[] values) => StringDecoder.DecryptString(1890623625);
        public virtual string FormatCharsD(char[] letters, double[] values) => StringDecoder.DecodeString2(1906432652);
        public virtual string FormatNumberA(double value) => StringDecoder.DecodeString5(1434660460);
        public virtual string FormatIntWithSuffix(int value, string suffix="") => StringDecoder.DecodeString3(1540053451);
        public virtual string FormatNumberB(double value) => StringDecoder.DecodeString(540082149);
        public virtual string GetHelpText() => StringDecoder.DecodeString6(224054228);
        public virtual string GetNameA() => StringDecoder.Decrypt(957506102);
        public virtual string GetNameB() => StringDecoder.DecodeString4(1467998781);
        public virtual string FormatDoubleA(double value) => StringDecoder.DecryptString2(687115555);
        public virtual string GetSymbolA() => StringDecoder.ResolveString(1017064632);
        public virtual string GetSymbolB() => StringDecoder.DecryptString(1890623625);
        public virtual string GetSymbolC() => StringDecoder.DecodeString2(1906432652);
        public virtual string GetSymbolD() => StringDecoder.DecodeString5(1434660460);
        public virtual string GetSymbolE() => StringDecoder.DecodeString3(1540053451);
        public virtual string GetSymbolF() => StringDecoder.DecodeString(540082149);
        public virtual string GetSymbolG() => StringDecoder.DecodeString6(224054228);
        public virtual string GetSymbolH() => StringDecoder.Decrypt(957506102);
        public virtual string GetSymbolI() => StringDecoder.DecodeString4(1467998781);
        public virtual string GetSymbolJ() => StringDecoder.DecryptString2(687115555);
        public virtual string GetSymbolK() => StringDecoder.ResolveString(1017064632);
        public virtual string GetSymbolL() => StringDecoder.DecryptString(1890623625);

        public virtual string GetSymbolM() => StringDecoder.DecodeString2(1906432652);
        /// <summary>
        /// Both integers are ignored, and the result matches GetWarningPrefix and FormatNumberA
        /// because all three make the same call.
        /// </summary>
        public virtual string GetSymbolN(int first, int second) => StringDecoder.DecodeString5(1434660460);
        public virtual string GetSymbolO() => StringDecoder.DecodeString3(1540053451);
        public virtual string GetSymbolP() => StringDecoder.DecodeString(540082149);
        /// <summary>
        /// The extra double parameters are also unused, and these four overloads return the same
        /// strings as GetTabText, GetLanguageName, GetPromptText and GetCommentPrefix.
        /// </summary>
        public virtual string FormatCharsE(char[] letters, double[] values, double first, double second) => StringDecoder.DecodeString6(224054228);
        public virtual string FormatCharsF(char[] letters, double[] values, double first, double second) => StringDecoder.Decrypt(957506102);
        public virtual string FormatCharsG(char[] letters, double[] values, double first) => StringDecoder.DecodeString4(1467998781);
        public virtual string FormatCharsH(char[] letters, double[] values, double first, double second) => StringDecoder.DecryptString2(687115555);
        public virtual string GetSymbolQ() => StringDecoder.ResolveString(1017064632);
        public virtual string GetSymbolR() => StringDecoder.DecryptString(1890623625);
        public virtual string GetSymbolS() => StringDecoder.DecodeString2(1906432652);
        public virtual string GetSymbolT() => StringDecoder.DecodeString5(1434660460);
        public virtual string GetSymbolU() => StringDecoder.DecodeString3(1540053451);

        /// <summary>
        /// Always true in the base class, like IsSupported and SupportsInteractive.
        /// </summary>
        public virtual bool SupportsFeatureX() => true;

        /// <summary>
        /// ActivationWindow.ApplyLanguage uses this to set HintText and InfoText. Both integer
        /// arguments are ignored.
        /// </summary>
        internal static void SetTextValue(TextBlock textBlock, string text, int key1, int key2) => textBlock.Text = text;

        /// <summary>
        /// Returns HardMarginX from the given page settings and ignores the two integers.
        /// </summary>
        internal static float GetHardMarginX(System.Drawing.Printing.PageSettings settings, int key1, int key2) => settings.HardMarginX;
    }
}
