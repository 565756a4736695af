using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace Geometry
{
    /// <summary>
    /// The texts of the user interface in the chosen language. LoadFrom reads every file of the
    /// language folder: the file name without extension names the language, and each line holds
    /// key=text (lines without '=' are skipped). A key missing from the chosen language gives the
    /// text of another loaded language when fallback is on, else the key itself.
    /// ResourceLookup, Creator and Culture are names for the one localizer the window creates.
    /// </summary>
    public class Localizer
    {
        private static Localizer current;

        private readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();

        private readonly List<string> languageNames = new List<string>();

        private string language = string.Empty;

        private bool fallback = true;

        private EventHandler languageChanged;

        public static Localizer ResourceLookup
        {
            get { return current; }
            set { current = value; }
        }

        public static Localizer Creator
        {
            get { return current; }
            set { current = value; }
        }

        public static Localizer Culture
        {
            get { return current; }
            set { current = value; }
        }

        public event EventHandler LanguageChanged
        {
            add { this.languageChanged += value; }
            remove { this.languageChanged -= value; }
        }

        public event EventHandler TranslationChanged
        {
            add { this.languageChanged += value; }
            remove { this.languageChanged -= value; }
        }

        public void LoadFrom(string folder)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                Dictionary<string, string> texts = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
                    }
                }
                string name = Path.GetFileNameWithoutExtension(file);
                if (!this.languages.ContainsKey(name))
                {
                    this.languageNames.Add(name);
                }
                this.languages[name] = texts;
            }
        }

        public void LoadLanguage(string folder)
        {
            this.LoadFrom(folder);
        }

        public void SetFallback(bool value)
        {
            this.fallback = value;
        }

        public void SetUseDefaults(bool value)
        {
            this.fallback = value;
        }

        public List<string> GetLanguages()
        {
            return new List<string>(this.languageNames);
        }

        public string GetLanguage()
        {
            return this.language;
        }

        public string GetCurrentLanguage()
        {
            return this.language;
        }

        public string GetCulture()
        {
            return this.language;
        }

        public string GetAxisMode()
        {
            return this.language;
        }

        /// <summary>
        /// The key of the language-dependent name entry: the name of the chosen language.
        /// </summary>
        public string GetKey()
        {
            return this.language;
        }

        public string NameKey()
        {
            return this.language;
        }

        /// <summary>
        /// Chooses the language and tells the listeners, so they can take their texts again.
        /// </summary>
        public void SetLanguage(object name)
        {
            this.language = Convert.ToString(name);
            if (this.languageChanged != null)
            {
                this.languageChanged(this, EventArgs.Empty);
            }
        }

        public void SetTitle(object name)
        {
            this.SetLanguage(name);
        }

        public void SetCaption(object name)
        {
            this.SetLanguage(name);
        }

        public void Apply(object name)
        {
            this.SetLanguage(name);
        }

        public string Translate(object key)
        {
            string name = Convert.ToString(key);
            string text;
            Dictionary<string, string> texts;
            if (this.languages.TryGetValue(this.language, out texts) && texts.TryGetValue(name, out text))
            {
                return text;
            }
            if (this.fallback)
            {
                foreach (string other in this.languageNames)
                {
                    if (this.languages[other].TryGetValue(name, out text))
                    {
                        return text;
                    }
                }
            }
            return name;
        }

        public string GetText(object key)
        {
            return this.Translate(key);
        }

        public string GetString(object key)
        {
            return this.Translate(key);
        }

        public string Get(object key)
        {
            return this.Translate(key);
        }

        public string Localize(object key)
        {
            return this.Translate(key);
        }

        public string ToText(object key)
        {
            return this.Translate(key);
        }

        public string Tooltip(object key)
        {
            return this.Translate(key);
        }

        public string Lookup(object key)
        {
            return this.Translate(key);
        }

        public string GetTranslation(object key)
        {
            return this.Translate(key);
        }

        public string LocalizeText(object key)
        {
            return this.Translate(key);
        }

        /// <summary>
        /// A name starting with '=' stands for the text of the key after it.
        /// </summary>
        public string ExpressionCalc(string name)
        {
            return this.Translate(name.Substring(1));
        }

        public void AddLanguageChanged(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void AddLanguageChangedHandler(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void AddChangedHandler(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void AddCultureChanged(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void AddCultureChangedHandler(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void AddAxisModeChanged(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void Subscribe(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void RegisterLanguageChanged(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        public void SubscribeLanguageChanged(EventHandler handler)
        {
            this.languageChanged += handler;
        }

        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetSelectionStart(TextBox textBox, int start, int key1, int key2)
        {
            textBox.SelectionStart = start;
        }

        internal static void MultiplyStack(SlimDX.Direct3D9.MatrixStack stack, SlimDX.Matrix matrix, int key1, int key2)
        {
            stack.MultiplyMatrix(matrix);
        }
    }
}
