/*
 * Section type with empty readers, so the document loader walks past its lines itself, two at a
 * time.
 */
using System.IO;

namespace Geometry
{
    public partial class ItemSection : Section
    {
        public override void Read(string[] lines)
        {
        }

        public override void Read(StreamReader reader)
        {
        }

        public ItemSection(ReportDocument document)
            : base(document)
        {
        }

    }
}
