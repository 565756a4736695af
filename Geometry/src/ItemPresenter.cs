/*
 * Stores a model handle plus either a target buffer or an index, and passes them to a
 * VertexBufferManager when Dispatch runs. The properties may be set in any order, and Target alone
 * decides which manager call Dispatch makes.
 */
namespace Geometry
{
    public class ItemPresenter
    {
        #region Fields (4) 

        public VertexBufferManager View;
        private ResourceHandle model;
        private BufferBase target;
        private int index;

        #endregion Fields 

        #region Properties (3) 

        public ResourceHandle Model
        {
            get { return this.model; }
            set { this.model = value; }
        }

        public BufferBase Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        #endregion Properties 

        #region Constructors (1) 
        /// <summary>
        /// View is stored unchecked, so a null View only fails when Dispatch calls it.
        /// </summary>
        public ItemPresenter(VertexBufferManager View)
        {
            this.View = View;
        }
        #endregion Constructors 

        #region Methods (1) 

        public void Dispatch()
        {
            // When Target is null, Index is sent; when Target is set, Index is ignored.
            if (this.Target == null)
                this.View.SetIndexRange(this.Model, this.Index);
            else
                this.View.ApplyIndexSource(this.Model, this.Target);
        }
        #endregion Methods 
    }
}
