// The node kinds of an ElementRecord reader are those of the XmlReader it reads through.
global using RecordNodeType = System.Xml.XmlNodeType;
