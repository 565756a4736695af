using System;
using System.Windows;

namespace Geometry
{
    public static class AppUtility
    {
        /// <summary>
        /// The number in the text, or fallback when the text holds none.
        /// </summary>
        public static int ToInt32(string text, int fallback)
        {
            int value;
            if (int.TryParse(text, out value))
            {
                return value;
            }
            return fallback;
        }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void HandleException(Exception exception)
        {
            ShowError(exception.Message);
        }
    }
}
