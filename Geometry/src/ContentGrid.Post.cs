using System;
using System.Text;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public abstract partial class ContentGrid
    {
        /// <summary>
        /// The main window hands the simulation to PostGenerator as its post processor, the way
        /// the other version hands its simulation, which derives from the post-processor base
        /// LanguageProvider, to its G-code generator. The post processor keeps LanguageProvider's
        /// defaults for the program text, lays the grid over the workpiece and runs the tool
        /// through the grid along every move; it writes no program file.
        /// </summary>
        public static implicit operator KeyEventUnbinder(ContentGrid grid)
        {
            return new SimulationPost(grid);
        }

        private sealed class SimulationPost : KeyEventUnbinder
        {
            private readonly ContentGrid grid;

            private readonly LanguageProvider defaults = new LanguageProvider();

            private Point3D position;

            public SimulationPost(ContentGrid grid)
            {
                this.grid = grid;
            }

            public override bool WritesFile()
            {
                return false;
            }

            public override void SetWorkpiece(Point3D origin, double sizeX, double sizeY, double sizeZ)
            {
                position = origin;
                grid.Arrange(origin.X, origin.Y, sizeX, sizeY);
            }

            /// <summary>
            /// The axes a move names take their new values; the others keep theirs.
            /// </summary>
            private Point3D Target(char[] codes, double[] values)
            {
                Point3D target = position;
                for (int i = 0; i < codes.Length && i < values.Length; i++)
                {
                    switch (char.ToUpperInvariant(codes[i]))
                    {
                        case 'X': target.X = values[i]; break;
                        case 'Y': target.Y = values[i]; break;
                        case 'Z': target.Z = values[i]; break;
                    }
                }
                return target;
            }

            private double Value(char[] codes, double[] values, char code)
            {
                for (int i = 0; i < codes.Length && i < values.Length; i++)
                {
                    if (char.ToUpperInvariant(codes[i]) == code)
                        return values[i];
                }
                return 0d;
            }

            private void Move(Point3D target, bool moveOnly)
            {
                grid.ProcessPoint(target, moveOnly);
                position = target;
            }

            /// <summary>
            /// Runs the tool along the arc from the current position to the move's end around the
            /// centre given by I and J, in steps of at most 5 degrees; Z changes evenly along it.
            /// </summary>
            private void Arc(char[] codes, double[] values, bool clockwise)
            {
                Point3D start = position;
                Point3D end = Target(codes, values);
                double centerX = Value(codes, values, 'I');
                double centerY = Value(codes, values, 'J');
                if (IncrementalArcCenters())
                {
                    centerX += start.X;
                    centerY += start.Y;
                }
                double radius = Math.Sqrt((start.X - centerX) * (start.X - centerX) + (start.Y - centerY) * (start.Y - centerY));
                double startAngle = Math.Atan2(start.Y - centerY, start.X - centerX);
                double sweep = Math.Atan2(end.Y - centerY, end.X - centerX) - startAngle;
                // A clockwise arc turns the negative way and a counterclockwise one the positive
                // way; an arc that ends where it starts is a full circle.
                if (clockwise && sweep >= 0d)
                    sweep -= 2d * Math.PI;
                if (!clockwise && sweep <= 0d)
                    sweep += 2d * Math.PI;
                int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 36d)));
                for (int i = 1; i < steps; i++)
                {
                    double angle = startAngle + sweep * i / steps;
                    Move(new Point3D(centerX + radius * Math.Cos(angle), centerY + radius * Math.Sin(angle), start.Z + (end.Z - start.Z) * i / steps), false);
                }
                Move(end, false);
            }

            /// <summary>
            /// A drilling cycle: over the hole, down to its bottom and back up to the retract
            /// level.
            /// </summary>
            private void Cycle(char[] codes, double[] values, double retract)
            {
                Point3D bottom = Target(codes, values);
                Move(new Point3D(bottom.X, bottom.Y, position.Z), true);
                Move(bottom, false);
                Move(new Point3D(bottom.X, bottom.Y, retract), true);
            }

            public override string ParseBuffer(char[] codes, double[] values)
            {
                Move(Target(codes, values), true);
                return defaults.FormatCharsA(codes, values);
            }

            public override string ParseFragment(char[] codes, double[] values)
            {
                Move(Target(codes, values), false);
                return defaults.FormatCharsB(codes, values);
            }

            public override string ParseRange(char[] codes, double[] values)
            {
                Arc(codes, values, true);
                return defaults.FormatCharsC(codes, values);
            }

            public override string ParseTokens(char[] codes, double[] values)
            {
                Arc(codes, values, false);
                return defaults.FormatCharsD(codes, values);
            }

            public override string ParseWindow(char[] codes, double[] values, double first, double second)
            {
                Cycle(codes, values, first);
                return defaults.FormatCharsE(codes, values, first, second);
            }

            public override string ParseSpan(char[] codes, double[] values, double first, double second)
            {
                Cycle(codes, values, first);
                return defaults.FormatCharsF(codes, values, first, second);
            }

            public override string ParseCurve(char[] codes, double[] values, double first)
            {
                Cycle(codes, values, first);
                return defaults.FormatCharsG(codes, values, first);
            }

            public override string ParseGrid(char[] codes, double[] values, double first, double second)
            {
                Cycle(codes, values, first);
                return defaults.FormatCharsH(codes, values, first, second);
            }

            // The rest is LanguageProvider's, member for member as the two G-code generators ask
            // for them.

            public override string Name() { return defaults.GetLanguageName(); }

            public override string Title() { return defaults.GetCommentPrefix(); }

            public override string Extension() { return defaults.GetFileExtension(); }

            public override TORVITRO.Script.Script Script() { return defaults.Script; }

            public override void AttachScript(TORVITRO.Script.Script script) { defaults.Script = script; }

            public override Encoding Encoding() { return defaults.GetEncoding(); }

            public override bool CanCompile() { return defaults.IsCaseSensitive(); }

            public override bool CanDebug() { return defaults.SupportsDebugging(); }

            public override int TabSize() { return defaults.GetIndentSize(); }

            public override bool IsLoaded() { return defaults.IsSupported(); }

            public override bool IsReadOnly() { return defaults.SupportsFeatureX(); }

            public override string GetHelpText() { return defaults.GetLineTerminator(); }

            public override string GetDescription() { return defaults.GetTabText(); }

            public override string Format(string text) { return defaults.FormatString(text); }

            public override string GetSignature() { return defaults.GetPromptText(); }

            public override string GetSummary() { return defaults.GetErrorPrefix(); }

            public override string GetCategory() { return defaults.GetWarningPrefix(); }

            public override string FormatNumber(double number) { return defaults.FormatNumber(number); }

            public override string FormatDuration(double number) { return defaults.FormatNumberA(number); }

            /// <summary>
            /// A tool change (FormatToolChange): the grid takes the named tool.
            /// </summary>
            public override string FormatIndex(int index, string text = "")
            {
                grid.SelectTool(text);
                return defaults.FormatIntWithSuffix(index, text);
            }

            public override string FormatRatio(double number) { return defaults.FormatNumberB(number); }

            public override string GetAuthor() { return defaults.GetHelpText(); }

            public override string GetVersion() { return defaults.GetNameA(); }

            public override string GetLicense() { return defaults.GetNameB(); }

            public override string FormatAngle(double number) { return defaults.FormatDoubleA(number); }

            public override string GetCopyright() { return defaults.GetSymbolA(); }

            public override string GetUrl() { return defaults.GetSymbolB(); }

            public override string GetNotes() { return defaults.GetSymbolC(); }

            public override string GetPath() { return defaults.GetSymbolD(); }

            public override string GetBody() { return defaults.GetSymbolE(); }

            public override string GetFooter() { return defaults.GetSymbolF(); }

            public override string GetLabel() { return defaults.GetSymbolG(); }

            public override string GetCaption() { return defaults.GetSymbolH(); }

            public override string GetKeywords() { return defaults.GetSymbolI(); }

            public override string GetRemark() { return defaults.GetSymbolJ(); }

            public override string GetTooltip() { return defaults.GetSymbolK(); }

            public override string GetSubtitle() { return defaults.GetSymbolL(); }

            public override string GetPrefix() { return defaults.GetSymbolM(); }

            public override string FormatRange(int first, int second) { return defaults.GetSymbolN(first, second); }

            public override string GetSuffix() { return defaults.GetSymbolO(); }

            public override string GetAlias() { return defaults.GetSymbolP(); }

            public override string GetToken() { return defaults.GetSymbolQ(); }

            public override string GetMarker() { return defaults.GetSymbolR(); }

            public override string GetSeparator() { return defaults.GetSymbolS(); }

            public override string GetDelimiter() { return defaults.GetSymbolT(); }

            public override string GetPattern() { return defaults.GetSymbolU(); }
        }
    }
}
