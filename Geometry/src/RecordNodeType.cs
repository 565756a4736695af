// The node kinds of an ElementRecord (IArchive) reader are those of the XmlReader it reads through;
// IArchive returns them under the name ArchiveNodeType.
global using RecordNodeType = System.Xml.XmlNodeType;
global using ArchiveNodeType = System.Xml.XmlNodeType;
