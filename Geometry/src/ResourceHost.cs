namespace Geometry
{
    public static class ResourceHost
    {
        /// <summary>
        /// The texts of the current language.
        /// </summary>
        public static Localizer Boxer
        {
            get { return Localizer.ResourceLookup; }
        }
    }
}
