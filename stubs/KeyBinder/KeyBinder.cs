using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// The online registration check of a licence key and its owner. The service's protocol is not
    /// part of this program's code, so the check fails closed: Verify reports that the key could
    /// not be verified, and the key is never taken as activated. The static members are helpers
    /// the obfuscator moved here; their two trailing ints are ignored.
    /// </summary>
    public class KeyBinder
    {
        private readonly string key;
        private readonly string owner;
        private string message;
        private string updateInfo;
        private bool activated;
        private bool revoked;

        public KeyBinder(string key, string owner)
        {
            this.key = key;
            this.owner = owner;
            Load();
        }

        /// <summary>Starts a new check: no message, no update and no activation.</summary>
        public void Load()
        {
            message = string.Empty;
            updateInfo = string.Empty;
            activated = false;
            revoked = false;
        }

        /// <summary>
        /// Checks the key with the registration service at the given address. No service can be
        /// reached from this code, so the result is false and GetMessage tells why.
        /// </summary>
        public bool Verify(string server, string page)
        {
            Load();
            message = "The licence key of " + owner + " could not be verified with " + server + page + ".";
            return false;
        }

        public string GetMessage()
        {
            return message;
        }

        public string GetUpdateInfo()
        {
            return updateInfo;
        }

        public bool IsActivated()
        {
            return activated;
        }

        public bool IsRevoked()
        {
            return revoked;
        }

        internal static void AttachKeyDown(UIElement element, KeyEventHandler handler, int key1, int key2)
        {
            element.KeyDown += handler;
        }

        internal static void AttachKeyHandler(UIElement element, KeyEventHandler handler, int key1, int key2)
        {
            element.KeyDown += handler;
        }

        internal static void AddKeyDownHandler(UIElement element, KeyEventHandler handler, int key1, int key2)
        {
            element.KeyDown += handler;
        }

        internal static void WriteAllText(string path, string text, int key1, int key2)
        {
            File.WriteAllText(path, text);
        }
    }
}
