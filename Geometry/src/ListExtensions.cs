/*
 * Extension helpers return a list's final element or throw when the list is empty, and two
 * internal wrappers pass straight through to an Assimp scene and a StringReader.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public static class ListExtensions
    {
        public static string GetLast2(this List<string> list)
        {
            // The last index is Count - 1, so a three-item list returns list[2].
            if (list.Count > 0)
                return list[list.Count - 1];

            throw new IndexOutOfRangeException(StringDecoder.DecodeString4(1467998256));
        }
        public static object GetLast(this List<object> list)
        {
            if (list.Count > 0)
                return list[list.Count - 1];

            throw new IndexOutOfRangeException(StringDecoder.DecryptString2(687116077));
        }

        internal static Assimp.ManagedAssimp.Node GetRootNode(Assimp.ManagedAssimp.Scene scene, int key1, int key2)
        {
            return scene.getRootNode();
        }

        /// <summary>
        /// Returns the next character as an int, or -1 at end of input.
        /// </summary>
        internal static int ReadChar(System.IO.StringReader reader, int key1, int key2)
        {
            return reader.Read();
        }
    }
}
