using System;

namespace Geometry
{
    /// <summary>
    /// Asks the handler for the text to show for a value, such as a slider position.
    /// </summary>
    public class ProgressArgs : EventArgs
    {
        private object value;

        private string text;

        public ProgressArgs(object value)
        {
            this.value = value;
            this.text = Convert.ToString(value);
        }

        public object GetValue()
        {
            return value;
        }

        public string GetText()
        {
            return text;
        }

        public void SetText(string text)
        {
            this.text = text;
        }
    }
}
