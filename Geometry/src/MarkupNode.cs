using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Xml;

namespace Geometry {
    [DefaultMember("Item")]
    /// <summary>
    /// A tree-like storage node.
    /// </summary>
    public class MarkupNode {
        /// <summary>
        /// The child nodes of this node.
        /// </summary>
        protected SectionCollection2 Children;

        /// <summary>
        /// The string that holds the name of the node.
        /// </summary>
        protected string Name;

        protected string Value;

        protected string Key;

        /// <summary>
        /// The object that holds the value of the node.
        /// </summary>
        protected object Content;

        /// <summary>
        /// The nodes parent node.
        /// </summary>
        protected MarkupNode Parent;

        /// <summary>
        /// The collection that holds this node's Xml attributes.
        /// </summary>
        protected SectionCollection2 Attributes;

        /// <summary>
        /// The type of the node.
        /// </summary>
        protected SectionKind Kind;

        private DocumentFile document;

        private int depth;

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        /// <value>The name of the node.</value>
        [SpecialName]
        public string GetName() {
            return this.Name;
        }

        /// <summary>
        /// Gets or sets the value of the node.
        /// </summary>
        /// <value>The value of the node.</value>
        [SpecialName]
        public object GetValue() {
            return this.ResolveContent();
        }

        [SpecialName]
        public void SetValue(object value) {
            this.Assign(value);
        }

        [SpecialName]
        /// <summary>
        /// Gets the collection that holds this instance's child nodes.
        /// </summary>
        /// <value>The child nodes of this node.</value>
        public SectionCollection2 GetChildren() {
            return this.Children;
        }

        [SpecialName]
        /// <summary>
        /// Gets the collection that holds this node's Xml attributes.
        /// </summary>
        /// <value>The attributes collection.</value>
        public SectionCollection2 GetAttributes() {
            return this.Attributes;
        }

        [SpecialName]
        /// <summary>
        /// Gets or sets the type of this node.
        /// </summary>
        /// <value>The type of this node.</value>
        /// <remarks>
        /// This property can be used to specify what this node represents so as to give
        /// some meaning to the child nodes of this node.
        /// </remarks>
        public SectionKind GetKind() {
            return this.Kind;
        }

        [SpecialName]
        public void SetKind(SectionKind kind) {
            this.Kind = kind;
        }

        [SpecialName]
        public MarkupNode GetDocument() {
            return this.document;
        }

        [SpecialName]
        /// <summary>
        /// Gets the depth of this node in the tree, or rather the number of ancestors this node has.
        /// </summary>
        /// <value>A number that indicates the depth of this node.</value>
        public int GetDepth() {
            return this.depth;
        }

        [SpecialName]
        /// <summary>
        /// Gets the parent node.
        /// </summary>
        /// <value>The parent node.</value>
        public MarkupNode GetParent() {
            return this.Parent;
        }

        [SpecialName]
        public void SetParent(MarkupNode parent) {
            this.Parent = parent;
            // A node takes its document from its parent, or uses the parent itself when the parent
            // is the document node. A null parent leaves the document and depth unchanged.
            if (parent != null && this.Parent.document != null) {
                this.document = this.Parent.document;
            } else if (parent != null && this.Parent.GetKind() == SectionKind.Document) {
                this.document = (DocumentFile) this.Parent;
            }
            if (parent != null) {
                // Depth is fixed when the parent is set and is not refreshed for existing
                // descendants. A node moved to another parent keeps stale depths below it.
                this.depth = this.Parent.GetDepth() + 1;
            }
        }

        [SpecialName]
        /// <summary>
        /// Gets the child node of this node denoted by a name.
        /// </summary>
        /// <value>The child node for the provided name.</value>
        public MarkupNode FindChild(string name) {
            return this.Children.FindByName(name);
        }

        /// <summary>
        /// Initializes a new instance of the MarkupNode class.
        /// </summary>
        public MarkupNode() {
            this.InitializeCollections();
        }

        /// <summary>
        /// Initializes a new instance of the MarkupNode class with the provided name and kind.
        /// </summary>
        /// <param name="name">The name of this node.</param>
        /// <param name="kind">The kind of this node.</param>
        public MarkupNode(string name, SectionKind kind) {
            this.Name = name;
            // The name is split around a marker into Key and Value. Value is set only when the
            // split produced something different from the name.
            this.Key = ConversionHelpers.GetAfterMarker(name, StringDecoder.DecodeString3(1596659206));
            if (CrossShape.IsDifferent(name, this.Key, 789, 883)) {
                this.Value = ConversionHelpers.GetBeforeMarker(name, StringDecoder.DecryptString(428062903));
            }
            this.Kind = kind;
            this.InitializeCollections();
        }

        /// <summary>
        /// Initializes a new instance of the MarkupNode class with the provided kind.
        /// </summary>
        /// <param name="kind">The kind of this node.</param>
        public MarkupNode(SectionKind kind) {
            this.Name = StringDecoder.DecodeText(1401822842);
            this.Kind = kind;
            this.InitializeCollections();
        }

        private void InitializeCollections() {
            this.Attributes = new SectionCollection2(this);
            this.Children = new SectionCollection2(this);
        }

        /// <summary>
        /// Gets the value of this node as an object.
        /// </summary>
        /// <returns>This node's value as an object.</returns>
        /// <remarks>
        /// The value returned from this method is based on the node's kind. Attribute, text, CDATA
        /// and comment nodes return their stored value. Element nodes return the value of their
        /// first text or CDATA child. All other nodes return null.
        /// </remarks>
        public object ResolveContent() {
            switch (this.Kind) {
                case SectionKind.Attribute:
                case SectionKind.Text:
                case SectionKind.CDATA:
                case SectionKind.Comment:
                    return Content;

                case SectionKind.Element:
                    // Only the first text or CDATA child counts. Later text children are ignored.
                    foreach (MarkupNode child in this.Children) {
                        if (child.GetKind() == SectionKind.CDATA || child.GetKind() == SectionKind.Text) {
                            return child.GetValue();
                        }
                    }
                    break;
            }

            return null;
        }

        public double GetDoubleOrDefault(double defaultValue) {
            object value = this.ResolveContent();

            if (ConversionHelpers.IsStringValue(value)) {
                // This assumes the node belongs to a document node, because it casts that node and
                // passes the document's value to the conversion.
                return PackageHeader.ConvertToDouble(value, ((DocumentFile)this.GetDocument()).GetValue(), 67, 39);
            }

            return defaultValue;
        }

        public string GetStringOrDefault(string defaultValue) {
            object value = ResolveContent();

            if (ConversionHelpers.IsStringValue(value)) {
                return (string)value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of this node as a string.
        /// </summary>
        public string GetStringValue() {
            object value = this.ResolveContent();

            if (ConversionHelpers.IsStringValue(value)) {
                return (string)value;
            }

            return StringDecoder.ResolveCachedString(1265196957);
        }

        public void Assign(object value) {
            switch (this.Kind) {
                case SectionKind.Attribute:
                case SectionKind.Text:
                case SectionKind.CDATA:
                case SectionKind.Comment:
                    Content = value;
                    return;

                case SectionKind.Element:
                    // For an element, the value is stored in its first text or CDATA child. If
                    // there is none, a text child is created. For example, assigning "5" to an
                    // empty element adds one text child that holds "5". Kinds not listed here
                    // ignore the value.
                    foreach (MarkupNode child in this.Children) {
                        if (child.GetKind() == SectionKind.CDATA || child.GetKind() == SectionKind.Text) {
                            child.SetValue(value);
                            return;
                        }
                    }

                    this.GetChildren().AddOfKind(SectionKind.Text).SetValue(value);
                    return;
            }
        }

        /// <summary>
        /// Adds a child to this node.
        /// </summary>
        /// <param name="childNode">The child node to add.</param>
        /// <exception cref="NullReferenceException">Invalid node</exception>
        public MarkupNode AddChild(MarkupNode childNode) {
            // The parent is set before the node is stored, so depth and document are valid by the
            // time the collection holds it. Attribute-kind nodes go to Attributes and all other
            // kinds go to Children.
            childNode.SetParent(this);

            if (childNode.GetKind() == SectionKind.Attribute) {
                this.Attributes.Add(childNode);
            } else {
                this.Children.Add(childNode);
            }

            return childNode;
        }

        /// <summary>
        /// Checks if this node has the specified child node.
        /// </summary>
        /// <param name="name">The node name.</param>
        public bool HasChild(string name) {
            return this.GetChildren().Contains(name);
        }

        /// <summary>
        /// Loads the node from the provided xml string.
        /// </summary>
        /// <param name="xml">The xml string that contains a node definition</param>
        protected virtual bool ParseXml(string xml) {
            MarkupNode current = null;
            string text = BranchGenerator.TrimText(xml, 761, 676);
            bool success = true;
            StringReader stringReader = null;
            XmlTextReader reader = null;

            try {
                stringReader = new StringReader(text);
                reader = new XmlTextReader(stringReader);
                // With no resolver, the reader does not fetch DTDs or external entities that the
                // text refers to.
                reader.XmlResolver = null;

                current = this;

                while (reader.Read()) {
                    SectionKind kind = VectorFontLoader.ReadNodeType(reader, 503, 494);

                    // End tags, whitespace and declarations produce no nodes. Nesting comes only
                    // from reader depth, so end tags are not needed.
                    if (ConversionHelpers.MatchesAny(kind, new object[] { SectionKind.EndEntity, SectionKind.EndElement, SectionKind.Whitespace, SectionKind.XmlDeclaration })) {
                        continue;
                    }

                    // This climbs back up to the node that owns the reader's current depth. It
                    // relies on this node having depth 0, matching the reader's top level. Nodes
                    // added below it then get depth 1, 2 and so on, which line up with reader
                    // depths 0, 1, 2.
                    while (current.GetDepth() > ImageBinder.GetReaderDepth(reader, 979, 963)) {
                        current = current.GetParent();
                    }

                    var node = new MarkupNode(D3DIndexBuffer.GetNodeName(reader, 800, 839), VectorFontLoader.ReadNodeType(reader, 817, 808));

                    if (ConversionHelpers.IsStringValue(ShapeEventArgs.ReadXmlValue(reader, 573, 563))) {
                        node.SetValue(ShapeEventArgs.ReadXmlValue(reader, 323, 333));
                    }

                    current.AddChild(node);

                    // Attributes are read after the element is attached. That way each attribute's
                    // SetParent sees the element's final depth and document.
                    while (reader.MoveToNextAttribute()) {
                        node.AddChild(new MarkupNode(D3DIndexBuffer.GetNodeName(reader, 362, 269), SectionKind.Attribute)).SetValue(ShapeEventArgs.ReadXmlValue(reader, 1012, 1018));
                    }

                    // Every node becomes current, even text or comment nodes. The next Read climbs
                    // back out of it through the depth loop above, because its siblings report the
                    // same or a lower reader depth.
                    current = node;
                }
            }
            catch (XmlException ex) {
                // This assumes the node is or belongs to a document, so the error can be recorded there.
                // The return value is false when the XML is malformed. Nodes added before the
                // error stay in the tree.
                (this.document ?? (this as DocumentFile)).SetLastError(ex.ToString());
                ConversionHelpers.WriteTrace(ex.ToString());
                success = false;
            } finally {
                reader.Close();
            }

            return success;
        }

        [SpecialName]
        /// <summary>
        /// Returns a string that represents the current node and its descendants.
        /// </summary>
        /// <returns>A string representation of the node.</returns>
        public virtual string GetText() {
            return this.SerializeXml();
        }

        [SpecialName]
        /// <summary>
        /// Loads node and child nodes from the specified xml string.
        /// </summary>
        /// <param name="xml">The Xml string to load the definition from.</param>
        public virtual void SetText(string xml) {
            // Existing attributes and children are cleared first, so the parse replaces the
            // content instead of appending to it. The parse result is discarded, so a failed load
            // leaves a partial tree.
            DrawingLayer.ClearCollection(Attributes, 120, 82);
            DrawingLayer.ClearCollection(Children, 4, 46);
            ParseXml(xml);
        }

        /// <summary>
        /// Gets a string that represents the node definition in Xml.
        /// </summary>
        /// <returns>The node xml.</returns>
        public string SerializeXml() {
            return Serialize(StringDecoder.DecryptString3(871140242), false);
        }

        /// <summary>
        /// Generates a string representation of this node.
        /// </summary>
        /// <param name="indentUnit">The string added once per indentation level.</param>
        /// <param name="pretty">If set to true, line breaks and indentation are written.</param>
        /// <returns>A custom string containing nodes and their respective contents.</returns>
        public string Serialize(string indentUnit, bool pretty) {
            return Serialize(indentUnit, pretty, 0);
        }

        /// <summary>
        /// Generates a string representation of this node.
        /// </summary>
        /// <param name="indentUnit">The string added once per indentation level.</param>
        /// <param name="pretty">If set to true, line breaks and indentation are written.</param>
        /// <param name="level">Indentation offset</param>
        /// <returns>A custom string containing nodes and their respective contents.</returns>
        public string Serialize(string indentUnit, bool pretty, int level) {
            string result = StringDecoder.DecodeString3(1596659218);

            string lineBreak = StringDecoder.DecryptString3(871140242);
            // Document nodes never emit a line break before themselves, even when pretty printing.
            if (pretty && this.Kind != SectionKind.Document) {
                lineBreak = StringDecoder.DecodeString4(978986911);
            }

            string indent = StringDecoder.DecryptString4(1188681552);

            TimerHelper.Launch();

            // The indent is indentUnit repeated level times. For example, a level of 3 with a
            // two-space unit gives six spaces.
            for (int i = 0; i < level; i++) {
                indent = PageEnumerator.JoinText(indent, indentUnit, 385, 393);
            }

            switch (this.Kind) {
                case SectionKind.ProcessingInstruction:
                case SectionKind.XmlDeclaration:
                    result = SlideGroup.Concatenate(result, indent, StringDecoder.DecodeString(1390533241), this.Name, 514, 525);

                    foreach (MarkupNode attribute in this.Attributes) {
                        result = PageEnumerator.JoinText(result, attribute.Serialize(StringDecoder.ResolveCachedString(1265196957), pretty), 3, 11);
                    }

                    result = PageEnumerator.JoinText(result, StringDecoder.ResolveCachedString(1265196986), 488, 480);
                    break;

                case SectionKind.Attribute:
                    // Attribute values are written between the document's name on both sides. This
                    // requires the node to belong to a document.
                    result = HatchPattern.JoinParts(new string[] { result, StringDecoder.DecodeString3(1596659207), this.Name, StringDecoder.DecryptString3(871140252), document.GetName(), ConversionHelpers.ToStringOrEmpty(Content), document.GetName() }, 638, 596);
                    break;

                case SectionKind.Comment:
                    result = HatchPattern.JoinParts(new string[] { result, lineBreak, indent, StringDecoder.DecodeText(1401822786), ConversionHelpers.ToStringOrEmpty(Content), StringDecoder.DecryptString2(920046855) }, 171, 129);
                    break;

                case SectionKind.CDATA:
                    // A text or CDATA value goes on its own indented line only when it has
                    // siblings. A lone value stays inline with its element's tags.
                    if (pretty && TORVITRO.Motion.MotionScript.GetCollectionCount(this.Parent.Children, 731, 722) > 1) {
                        result = ShapeBody.JoinThree(result, lineBreak, indent, 895, 775);
                    }

                    result = SlideGroup.Concatenate(result, StringDecoder.DecodeString2(417595572), ConversionHelpers.ToStringOrEmpty(Content), StringDecoder.ResolveCachedString(1265196987), 248, 247);
                    break;

                case SectionKind.Text:
                    if (pretty && TORVITRO.Motion.MotionScript.GetCollectionCount(this.Parent.Children, 433, 440) > 1) {
                        result = ShapeBody.JoinThree(result, lineBreak, indent, 507, 387);
                    }

                    result = PageEnumerator.JoinText(result, ConversionHelpers.ToStringOrEmpty(Content), 744, 736);
                    break;

                case SectionKind.Entity:
                    result = HatchPattern.JoinParts(new string[] { result, lineBreak, indent, StringDecoder.DecodeString(1390533240), this.Name, StringDecoder.ResolveCachedString(1265196950), document.GetName(), ConversionHelpers.ToStringOrEmpty(Content), document.GetName(), StringDecoder.DecryptString3(871140283) }, 1011, 985);
                    break;

                case SectionKind.DocumentType:
                    result = HatchPattern.JoinParts(new string[] { result, lineBreak, indent, StringDecoder.DecodeString2(417595575), this.Name, StringDecoder.DecryptString2(920046854) }, 1022, 980);

                    foreach (MarkupNode child in this.Children) {
                        result = PageEnumerator.JoinText(result, child.Serialize(indentUnit, pretty, level + 1), 495, 487);
                    }

                    result = ShapeBody.JoinThree(result, indent, StringDecoder.DecodeText(1401822787), 596, 556);
                    break;

                case SectionKind.Element:
                    result = HatchPattern.JoinParts(new string[] { result, lineBreak, indent, StringDecoder.DecryptString3(871140282), this.Name }, 725, 767);

                    foreach (MarkupNode attribute in this.Attributes) {
                        result = PageEnumerator.JoinText(result, attribute.Serialize(indentUnit, pretty, level + 1), 379, 371);
                    }

                    // An element with no children is written in short self-closing form, with no
                    // separate end tag.
                    if (TORVITRO.Motion.MotionScript.GetCollectionCount(Children, 841, 832) == 0) {
                        result = PageEnumerator.JoinText(result, StringDecoder.DecryptString2(920046849), 988, 980);
                        break;
                    }

                    result = PageEnumerator.JoinText(result, StringDecoder.ResolveCachedString(1265196984), 279, 287);

                    foreach (MarkupNode child in this.Children) {
                        result = PageEnumerator.JoinText(result, child.Serialize(indentUnit, pretty, level + 1), 441, 433);
                    }

                    if (pretty) {
                        // The closing tag moves to a new indented line unless the only child is
                        // text or CDATA. This keeps a tag and its simple value on one line.
                        if (Children.Count != 1 ||
                            (Children.GetItem(0).GetKind() != SectionKind.Text && Children.GetItem(0).GetKind() != SectionKind.CDATA)) {
                            result = result + lineBreak + indent;
                        }
                    }

                    result = result + StringDecoder.DecryptString4(1188681592) + this.Name + StringDecoder.DecodeText(1401822788);
                    break;

                case SectionKind.Document:
                    foreach (MarkupNode child in this.Children) {
                        // Top-level children always start at level 0, whatever level was passed
                        // in.
                        result += child.Serialize(indentUnit, pretty, 0);
                    }

                    break;
            }

            return result;
        }

        [SecuritySafeCritical]
        static MarkupNode() {
            StringDecoder.Initialize();
        }

        internal static void SetBorderStyle(System.Windows.Forms.Form form, System.Windows.Forms.FormBorderStyle style, int key1, int key2) {
            // The form's border changes only when the two keys XOR to 96. Otherwise the call does
            // nothing.
            if ((key2 ^ key1) == 96) {
                form.FormBorderStyle = style;
            }
        }

        /// <summary>
        /// This is true only when the keys are equal and the control has focus.
        /// </summary>
        internal static bool IsControlFocused(System.Windows.Forms.Control control, int key1, int key2)
        => (key2 ^ key1) == 0 && control.Focused;

        internal static void SaveBytes(string path, byte[] data, int key1, int key2) {
            // The file is written only when the keys XOR to 29. Otherwise nothing is written and
            // no error is raised.
            if ((key2 ^ key1) == 29) {
                System.IO.File.WriteAllBytes(path, data);
            }
        }

        internal static PdfSharp.Drawing.XColor CreateColor(int alpha, int red, int green, int blue, int key1, int key2) {
            // The keys are not used, so the colour is always created.
            return PdfSharp.Drawing.XColor.FromArgb(alpha, red, green, blue);
        }

        internal static void RaiseFileChanged(System.IO.FileSystemEventHandler handler, object sender, System.IO.FileSystemEventArgs args, int key1, int key2) {
            // The handler is invoked only when the keys XOR to 30.
            if ((key2 ^ key1) == 30) {
                handler(sender, args);
            }
        }

        internal static void SetParity(System.IO.Ports.SerialPort port, System.IO.Ports.Parity parity, int key1, int key2) {
            // The parity is set only when the keys XOR to 80.
            if ((key2 ^ key1) == 80) {
                port.Parity = parity;
            }
        }
    }
}
