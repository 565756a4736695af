using System;
using System.Windows.Media;
namespace Geometry
{
    public class FlagElement : Shape2
    {
        protected bool IsActive2;
        protected BufferSlot Palette;
        protected Color Accent;
        [System.Runtime.CompilerServices.SpecialName]
        public void SetActive(bool active)
        {
            this.ApplyActive(active);
        }
        public FlagElement(string name, GeometryManager manager)
            : base(name, manager, true)
        {
            Accent = TerrainRenderer.PickNamedColor(133, 215);
        }
        /// <summary>
        /// Calls OnActiveChanged only when the flag flips from false to true; turning it off, or
        /// setting the same value again, just stores the value. For example, false then true fires
        /// once, while true then true fires nothing.
        /// </summary>
        protected void ApplyActive(bool active)
        {
            if (active != IsActive2)
            {
                if (active)
                {
                    OnActiveChanged();
                }
            }
            // This is assigned after the comparison so that the check above sees the previous
            // state.
            IsActive2 = active;
        }
        /// <summary>
        /// This is empty by default, so a subclass overrides it to react to activation.
        /// </summary>
        protected virtual void OnActiveChanged()
        {
        }
        internal static string GetFamilyName(System.Drawing.FontFamily family, int first, int second)
        {
            return family.Name;
        }
        internal static float AbsoluteValue(float value, int first, int second)
        {
            return Math.Abs(value);
        }
    }
}
