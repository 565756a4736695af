using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// The base of the documents and folders shown in the script tree: each carries a list of
    /// named parameters and its display name in several languages.
    /// </summary>
    public abstract class DocumentBase
    {
        private KeyValueList parameters = new KeyValueList();

        private NameList names = new NameList();

        public KeyValueList GetParameters()
        {
            return parameters;
        }

        public NameList GetNames()
        {
            return names;
        }

        /// <summary>
        /// A display name in one language.
        /// </summary>
        public class NameEntry
        {
            private string language;

            private string text;

            public NameEntry(string language, string text)
            {
                this.language = language;
                this.text = text;
            }

            public string GetLanguage()
            {
                return language;
            }

            public string GetText()
            {
                return text;
            }
        }

        /// <summary>
        /// Display names by language.
        /// </summary>
        public class NameList : List<NameEntry>
        {
            /// <summary>
            /// The name in that language; null when there is none.
            /// </summary>
            public string Find(string language)
            {
                foreach (NameEntry entry in this)
                {
                    if (entry.GetLanguage() == language)
                        return entry.GetText();
                }
                return null;
            }
        }
    }
}
