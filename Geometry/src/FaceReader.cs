namespace Geometry
{
    internal static class FaceReader
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static uint[] GetIndices(Assimp.ManagedAssimp.Face face, int key1, int key2)
        {
            return face.getIndices();
        }
    }
}
