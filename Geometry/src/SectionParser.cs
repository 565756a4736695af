using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Reads the section of drawing entities: each entity tag starts a node, which its own
    /// parser in Document2 fills, up to the section's closing marker.
    /// </summary>
    public class SectionParser : Section
    {
        private static Dictionary<string, int> entityCodes;

        private List<Document2> nodes;

        public SectionParser(ReportDocument document) : base(document)
        {
            this.nodes = new List<Document2>();
        }

        public new List<Document2> BuildNode()
        {
            return this.nodes;
        }

        /// <summary>
        /// The entity tags and their parsers are those of ElementParser, which reads the same
        /// entities inside a block.
        /// </summary>
        public override void Read(StreamReader reader)
        {
            this.ReadCurrentLine(reader);
            while (CurrentLine != null && CurrentLine != StringDecoder.DecodeString5(1122166128))
            {
                int code = GetEntityCode(CurrentLine);
                if (code < 0)
                {
                    // An unknown entity is skipped up to the next code 0 pair.
                    this.ReadCurrentLine(reader);
                    while (Kind != 0)
                    {
                        this.ReadCurrentLine(reader);
                    }
                    continue;
                }
                Document2 node = base.BuildNode();
                switch (code)
                {
                    case 0:
                        CurrentLine = node.ParseTitleFields(reader);
                        break;
                    case 1:
                        CurrentLine = node.ParseRangeFields(reader);
                        break;
                    case 2:
                        CurrentLine = node.ParseStyleFields(reader);
                        break;
                    case 3:
                        CurrentLine = node.ParseLayoutFields(reader);
                        break;
                    case 4:
                    case 5:
                        CurrentLine = node.ParseMarginFields(reader);
                        break;
                    case 6:
                        CurrentLine = node.ParseColorFields(reader);
                        break;
                    case 7:
                        CurrentLine = node.ParseSizeFields(reader);
                        break;
                    case 8:
                        CurrentLine = node.ParseFontFields(reader);
                        break;
                    case 9:
                        CurrentLine = node.ParseShadowFields(reader);
                        break;
                    case 10:
                        CurrentLine = node.ParseSectionList(reader);
                        break;
                    case 11:
                        CurrentLine = node.ParseFrameList(reader);
                        break;
                    case 12:
                        CurrentLine = node.ParseGlyphList(reader);
                        break;
                    case 13:
                        CurrentLine = node.ParseLabelList(reader);
                        break;
                    case 14:
                        CurrentLine = node.ParseTextFields(reader);
                        break;
                    case 15:
                        CurrentLine = node.ParseMeshList(reader);
                        break;
                }
                this.nodes.Add(node);
            }
        }

        private static int GetEntityCode(string line)
        {
            if (entityCodes == null)
            {
                entityCodes = new Dictionary<string, int>(16)
                {
                    { StringDecoder.DecodeString4(877434121), 0 },
                    { StringDecoder.DecodeString3(1419167658), 1 },
                    { StringDecoder.DecodeString2(673209706), 2 },
                    { StringDecoder.DecodeString5(1122166131), 3 },
                    { StringDecoder.ResolveString3(1195819956), 4 },
                    { StringDecoder.DecodeString4(877434120), 5 },
                    { StringDecoder.DecodeString3(1419167653), 6 },
                    { StringDecoder.DecodeString2(673209701), 7 },
                    { StringDecoder.DecodeString5(1122166140), 8 },
                    { StringDecoder.ResolveString3(1195819708), 9 },
                    { StringDecoder.Decode(1825513876), 10 },
                    { StringDecoder.DecodeString2(673209700), 11 },
                    { StringDecoder.ResolveString(1296867083), 12 },
                    { StringDecoder.DecodeString4(877434127), 13 },
                    { StringDecoder.DecryptString(65597182), 14 },
                    { StringDecoder.DecodeString5(1122166141), 15 }
                };
            }
            int code;
            if (!entityCodes.TryGetValue(line, out code))
            {
                return -1;
            }
            return code;
        }

        /// <summary>
        /// Lays the element out again: one outside the visual tree (a cursor template) is
        /// measured and arranged at its own size, one inside it is updated in place.
        /// </summary>
        internal static void RefreshVisual(FrameworkElement element, int key1, int key2)
        {
            if (VisualTreeHelper.GetParent(element) == null)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                element.Arrange(new Rect(element.DesiredSize));
            }
            else
            {
                element.InvalidateVisual();
                element.UpdateLayout();
            }
        }
    }
}
