/*
 * Holds a name fixed at construction, passed through StringExtensions2.Capitalize, and a
 * changeable value that raises PropertyChanged when it changes.
 */
using System.ComponentModel;

namespace Geometry
{
    public class NamedItem : INotifyPropertyChanged
    {

        /// <summary>
        /// Leaves both name and value null.
        /// </summary>
        public NamedItem()
        {

        }

        private string name;
        private string value;


        public string Name
        {
            get { return name; }
        }


        public string Value
        {
            get { return value; }
            set
            {
                // Strings are compared by content, so assigning an equal string raises no event.
                if ((this.value != value))
                {
                    this.value = value;
                    this.OnPropertyChanged(StringDecoder.DecodeString4(978986846));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null))
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public NamedItem(string name, string value)
        {
            this.name = StringExtensions2.Capitalize(name);
            this.value = value;
        }
        

        /// <summary>
        /// GetText and GetValue both return Value.
        /// </summary>
        public string GetText()
        {
            return this.Value;
        }

        public string GetValue()
        {
            return this.Value;
        }
    }
}
