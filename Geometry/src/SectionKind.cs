// The markup model's node kind is the framework's XmlNodeType: its nodes take the kind the XmlReader reports.
global using SectionKind = System.Xml.XmlNodeType;
