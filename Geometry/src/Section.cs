/*
 * Base class for the file sections. It holds the owning document, a property map and the latest
 * code/value pair, which ReadCurrentLine advances two lines at a time. Subclasses override the
 * Read methods to consume their own pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    public class Section
    {

        protected int Kind;
        protected string CurrentLine;
        protected Dictionary<string, object> Properties;
        protected ReportDocument Document;

        public Section(ReportDocument document)
        {
            Document = document;
            Properties = new Dictionary<string, object>();
        }
        public virtual void Read(String[] lines)
        {
        }
        protected void ReadCurrentLine(StreamReader reader)
        {
            Kind = AppUtility.ToInt32(reader.ReadLine(), 0);
            // ReadLine returns null at end of stream, so CurrentLine becomes null there, and the
            // subclass loops test for that.
            CurrentLine = reader.ReadLine();
        }

        public virtual void Read(StreamReader reader)
        {
        }

        protected Document2 BuildNode()
        {
            Document2 node = new Document2();
            node.SetKind(CurrentLine);

            // Each call also resets the $NAME property.
            Properties["$NAME"] = "";

            return node;
        }
    }


}
