namespace Geometry
{
    /// <summary>
    /// A drawing node that may carry an expiry and refers to another node. CreateYawPitchRoll is
    /// a helper moved here; its two trailing ints are ignored.
    /// </summary>
    public abstract class Expirable : PathNode
    {
        protected Expirable(string name, BufferManager style, bool assignId = true)
            : base(name, style, assignId)
        {
        }

        public abstract object GetExpiry();

        public abstract void SetReference(object reference);

        internal static SlimDX.Matrix CreateYawPitchRoll(float yaw, float pitch, float roll, int key1, int key2)
        {
            return SlimDX.Matrix.RotationYawPitchRoll(yaw, pitch, roll);
        }
    }
}
