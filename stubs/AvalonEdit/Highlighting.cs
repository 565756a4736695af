// Stands in for ICSharpCode.AvalonEdit.Highlighting and .Highlighting.Xshd (not served by any registry):
// the highlighting manager keeps the definitions registered with it by name; the loader reads a
// definition file as XML and keeps its name and file extensions. No colouring rules are read.
using System.Collections.Generic;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
	public interface IHighlightingDefinition
	{
		string Name { get; }
	}

	public interface IHighlightingDefinitionReferenceResolver
	{
		IHighlightingDefinition GetDefinition(string name);
	}

	public class HighlightingManager : IHighlightingDefinitionReferenceResolver
	{
		static readonly HighlightingManager instance = new HighlightingManager();
		readonly Dictionary<string, IHighlightingDefinition> definitions = new Dictionary<string, IHighlightingDefinition>();

		public static HighlightingManager Instance
		{
			get { return instance; }
		}

		/// <summary>The definition registered under name, or null when there is none.</summary>
		public IHighlightingDefinition GetDefinition(string name)
		{
			IHighlightingDefinition definition;
			return this.definitions.TryGetValue(name, out definition) ? definition : null;
		}

		/// <summary>
		/// Registers definition under name, replacing one of the same name. Definitions are looked up
		/// only by name, so the extensions are not kept.
		/// </summary>
		public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition definition)
		{
			this.definitions[name] = definition;
		}
	}
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
	public class XshdSyntaxDefinition
	{
		readonly List<string> extensions = new List<string>();

		public string Name { get; internal set; }

		public IList<string> Extensions
		{
			get { return this.extensions; }
		}
	}

	public static class HighlightingLoader
	{
		/// <summary>
		/// Reads a definition file: its root element's "name" and its ';'-separated "extensions".
		/// The rest of the file is read through, so a file that is not well-formed XML throws.
		/// </summary>
		public static XshdSyntaxDefinition LoadXshd(XmlReader reader)
		{
			var definition = new XshdSyntaxDefinition();
			reader.MoveToContent();
			definition.Name = reader.GetAttribute("name");
			string extensions = reader.GetAttribute("extensions");
			if (extensions != null) {
				foreach (string extension in extensions.Split(';')) {
					if (extension.Trim().Length > 0)
						definition.Extensions.Add(extension.Trim());
				}
			}
			reader.Skip();
			return definition;
		}

		/// <summary>
		/// Makes the highlighting definition of a loaded file. Imports between definitions are not
		/// read, so the resolver is not asked.
		/// </summary>
		public static IHighlightingDefinition Load(XshdSyntaxDefinition syntaxDefinition, IHighlightingDefinitionReferenceResolver resolver)
		{
			return new XshdHighlightingDefinition(syntaxDefinition.Name);
		}

		sealed class XshdHighlightingDefinition : IHighlightingDefinition
		{
			readonly string name;

			public XshdHighlightingDefinition(string name)
			{
				this.name = name;
			}

			public string Name
			{
				get { return this.name; }
			}
		}
	}
}
