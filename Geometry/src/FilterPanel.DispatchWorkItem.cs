namespace Geometry
{
    public partial class FilterPanel
    {
        /// <summary>
        /// A piece of the panel's work handed to the dispatcher to run later.
        /// </summary>
        public delegate void DispatchWorkItem();
    }
}
