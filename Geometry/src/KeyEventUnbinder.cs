using System.Text;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The post processor that turns machining steps into G-code text; ScriptHost implements it
    /// with a post script. PostGenerator asks it under the names of the G-code steps below, which
    /// hand on to the members the script host overrides. The pairing follows the G-code writer of
    /// the other document version (GCodeWriter), whose calls stand in the same places and whose
    /// script host (ScriptHost.cs) declares its members in the same order as ScriptHost.PostProcessor.cs.
    /// </summary>
    public abstract class KeyEventUnbinder
    {
        public abstract string Name();

        public abstract string Title();

        public abstract string Extension();

        public abstract TORVITRO.Script.Script Script();

        public abstract void AttachScript(TORVITRO.Script.Script script);

        public abstract Encoding Encoding();

        public abstract bool CanCompile();

        public abstract bool CanDebug();

        public abstract int TabSize();

        public abstract bool IsLoaded();

        public abstract string GetHelpText();

        public abstract string GetDescription();

        public abstract string Format(string text);

        public abstract string GetSignature();

        public abstract string GetSummary();

        public abstract string GetCategory();

        public abstract string FormatNumber(double number);

        public abstract string ParseBuffer(char[] codes, double[] values);

        public abstract string ParseFragment(char[] codes, double[] values);

        public abstract string ParseRange(char[] codes, double[] values);

        public abstract string ParseTokens(char[] codes, double[] values);

        public abstract string FormatDuration(double number);

        public abstract string FormatIndex(int index, string text = "");

        public abstract string FormatRatio(double number);

        public abstract string GetAuthor();

        public abstract string GetVersion();

        public abstract string GetLicense();

        public abstract string FormatAngle(double number);

        public abstract string GetCopyright();

        public abstract string GetUrl();

        public abstract string GetNotes();

        public abstract string GetPath();

        public abstract string GetBody();

        public abstract string GetFooter();

        public abstract string GetLabel();

        public abstract string GetCaption();

        public abstract string GetKeywords();

        public abstract string GetRemark();

        public abstract string GetTooltip();

        public abstract string GetSubtitle();

        public abstract string GetPrefix();

        public abstract string FormatRange(int first, int second);

        public abstract string GetSuffix();

        public abstract string GetAlias();

        public abstract string ParseWindow(char[] codes, double[] values, double first, double second);

        public abstract string ParseSpan(char[] codes, double[] values, double first, double second);

        public abstract string ParseCurve(char[] codes, double[] values, double first);

        public abstract string ParseGrid(char[] codes, double[] values, double first, double second);

        public abstract string GetToken();

        public abstract string GetMarker();

        public abstract string GetSeparator();

        public abstract string GetDelimiter();

        public abstract string GetPattern();

        public abstract bool IsReadOnly();

        /// <summary>
        /// Whether the program is written to a file; a post that does not say so writes one.
        /// </summary>
        public virtual bool WritesFile()
        {
            return true;
        }

        // Hooks a post processor can override; the run and the workpiece are told to it here.

        public virtual void NotifyStarted()
        {
        }

        public virtual void NotifyStopped()
        {
        }

        public virtual void NotifyPaused()
        {
        }

        public virtual void NotifyResumed()
        {
        }

        public virtual void NotifyFinished()
        {
        }

        public virtual void SetWorkpiece(Point3D origin, double sizeX, double sizeY, double sizeZ)
        {
        }

        // The G-code steps PostGenerator asks for.

        public string ProgramName() { return this.Title(); }

        public string FileExtension() { return this.Extension(); }

        public Encoding FileEncoding() { return this.Encoding(); }

        public bool CanGenerate() { return this.IsLoaded(); }

        public int Decimals() { return this.TabSize(); }

        public bool AlwaysOutputAxes() { return this.CanDebug(); }

        public bool AlwaysOutputArcAxes() { return this.CanCompile(); }

        public bool IncrementalArcCenters() { return this.IsReadOnly(); }

        public string LineSuffix() { return this.GetSignature(); }

        public string FormatHeader() { return this.GetHelpText(); }

        public string FormatFooter() { return this.GetCopyright(); }

        public string FormatProgramEnd() { return this.GetDescription(); }

        public string FormatProgramStop() { return this.GetPattern(); }

        public string FormatOptionalStop() { return this.GetDelimiter(); }

        public string FormatComment(string text) { return this.Format(text); }

        public string FormatDepthComment(double depth) { return this.FormatNumber(depth); }

        public string FormatAbsolute() { return this.GetPath(); }

        public string FormatIncremental() { return this.GetBody(); }

        public string FormatPlaneXY() { return this.GetFooter(); }

        public string FormatPlaneXZ() { return this.GetLabel(); }

        public string FormatPlaneYZ() { return this.GetCaption(); }

        public string FormatMetric() { return this.GetRemark(); }

        public string FormatInch() { return this.GetKeywords(); }

        public string FormatActiveStart() { return this.GetNotes(); }

        public string FormatInactiveStart() { return this.GetUrl(); }

        public string FormatToolChange(int tool, string name) { return this.FormatIndex(tool, name); }

        public string FormatToolOffset(int tool, int offset) { return this.FormatRange(tool, offset); }

        public string FormatToolOn() { return this.GetSummary(); }

        public string FormatToolOff() { return this.GetCategory(); }

        public string FormatSpindleSpeed(double speed) { return this.FormatAngle(speed); }

        public string FormatFeed(double feed) { return this.FormatRatio(feed); }

        public string FormatDwell(double time) { return this.FormatDuration(time); }

        public string FormatCoolantOn() { return this.GetAuthor(); }

        public string FormatCoolantOff() { return this.GetVersion(); }

        public string FormatFloodCoolant() { return this.GetMarker(); }

        public string FormatMistCoolant() { return this.GetToken(); }

        public string FormatCoolantEnd() { return this.GetLicense(); }

        public string FormatCoolantStop() { return this.GetSeparator(); }

        public string FormatCutterCompLeft() { return this.GetTooltip(); }

        public string FormatCutterCompRight() { return this.GetSubtitle(); }

        public string FormatCutterCompOff() { return this.GetPrefix(); }

        public string FormatHomeAll() { return this.GetSuffix(); }

        public string FormatHomeZ() { return this.GetAlias(); }

        public string FormatRapid(char[] axes, double[] values) { return this.ParseBuffer(axes, values); }

        public string FormatLinear(char[] axes, double[] values) { return this.ParseFragment(axes, values); }

        public string FormatClockwiseArc(char[] axes, double[] values) { return this.ParseRange(axes, values); }

        public string FormatCounterClockwiseArc(char[] axes, double[] values) { return this.ParseTokens(axes, values); }

        public string FormatDrillCycle(char[] axes, double[] values, double retract, double dwell) { return this.ParseWindow(axes, values, retract, dwell); }

        public string FormatPeckCycle(char[] axes, double[] values, double retract, double step) { return this.ParseSpan(axes, values, retract, step); }

        public string FormatTapCycle(char[] axes, double[] values, double retract) { return this.ParseCurve(axes, values, retract); }

        public string FormatBoreCycle(char[] axes, double[] values, double retract, double dwell) { return this.ParseGrid(axes, values, retract, dwell); }
    }
}
