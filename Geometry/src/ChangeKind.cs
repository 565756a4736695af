namespace Geometry
{
    /// <summary>
    /// The record codes the undo history replays: 0 undoes an addition, 2 a removal.
    /// </summary>
    public static class ChangeKind
    {
        public const int Add = 0;

        public const int Remove = 2;
    }
}
