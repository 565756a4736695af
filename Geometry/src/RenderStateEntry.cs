/*
 * Stores a value, index, optional payload and flags fixed at construction, plus a tag that can be
 * replaced later. Two static helpers wrap SlimDX calls: one builds a yaw-pitch-roll rotation
 * matrix and one reads a render state from a Direct3D9 device. Each helper runs its call only when
 * its two integer arguments XOR to a fixed constant, and the helpers share no state with the
 * instances.
 */
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{ 
    public class RenderStateEntry
    {
        private object value;

        /// <summary>
        /// Tag is the only field with a setter, so it is the only part of an entry that can change
        /// after construction.
        /// </summary>
        private object tag;

        private int index;

        private object payload;

        private int flags;

        public object GetValue()
        {
            return this.value;
        }

        public object GetTag()
        {
            return this.tag;
        }

        public void SetTag(object tag)
        {
            this.tag = tag;
            return;
        }

        public int GetIndex()
        {
            return this.index;
        }

        public object GetPayload()
        {
            return this.payload;
        }

        public int GetFlags()
        {
            return this.flags;
        }

        /// <summary>
        /// Payload stays null and flags stay 0 when these shorter constructors are used.
        /// </summary>
        public RenderStateEntry(object value, int index)
        {
            this.value = value;
            this.index = index;
        }

        public RenderStateEntry(object value, int index, object payload)
        {
            this.value = value;
            this.index = index;
            this.payload = payload;
        }

        public RenderStateEntry(object value, int index, object payload, int flags)
        {
            this.value = value;
            this.index = index;
            this.payload = payload;
            this.flags = flags;
        }

        internal static Matrix BuildRotationMatrix(float yaw, float pitch, float roll, int key, int check)
        {
            Matrix result;
            // The rotation is built only when check XOR key is 57, e.g. key 50 and check 11
            // (110010 ^ 001011 = 111001 = 57).
            switch (check ^ key)
            {
                case 57:
                {
                    result = Matrix.RotationYawPitchRoll(yaw, pitch, roll);
                    break;
                }
                default:
                {
                    for (;;)
                    {
                    }
                }
            }
            return result;
        }

        internal static int ReadRenderState(Device device, RenderState state, int key, int check)
        {
            int renderState;
            // The device is queried only when check XOR key is 117, e.g. key 100 and check 17
            // (1100100 ^ 0010001 = 1110101 = 117).
            switch (check ^ key)
            {
                case 117:
                {
                    renderState = device.GetRenderState(state);
                    break;
                }
                default:
                {
                    for (;;)
                    {
                    }
                }
            }
            return renderState;
        }
    }
}
