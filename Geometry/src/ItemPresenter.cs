namespace Geometry
{
    /// <summary>
    /// Holds a resource, an optional index source and a count for the vertex buffer manager.
    /// </summary>
    public class ItemPresenter
    {
        #region Fields (4) 

        public VertexBufferManager View;
        private ResourceHandle awc;
        private BufferBase awd;
        private int awe;

        #endregion Fields 

        #region Properties (3) 

        public ResourceHandle Model
        {
            get { return this.awc; }
            set { this.awc = value; }
        }

        public BufferBase Target
        {
            get { return this.awd; }
            set { this.awd = value; }
        }

        public int Index
        {
            get { return this.awe; }
            set { this.awe = value; }
        }

        #endregion Properties 

        #region Constructors (1) 
        /// <summary>
        /// View is never checked for null; Dispatch calls it directly.
        /// </summary>
        public ItemPresenter(VertexBufferManager View)
        {
            this.View = View;
        }
        #endregion Constructors 

        #region Methods (1) 

        public void Dispatch()
        {
            // A non-null Target takes priority, and then Index is ignored; with Target null, Model
            // and Index go to SetIndexRange, so set Target back to null to switch to a plain index
            // range.
            if (this.Target == null)
                this.View.SetIndexRange(this.Model, this.Index);
            else
                this.View.ApplyIndexSource(this.Model, this.Target);
        }
        #endregion Methods 
    }
}
