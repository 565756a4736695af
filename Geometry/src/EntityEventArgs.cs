using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// Event data for a drawing tool, carrying either one target shape with its group or a list of
    /// created entities. It is version A's form of the other version's ArcEventArgs (group,
    /// element, ready flag or a list of elements), so the other version's ChangeHandler methods,
    /// which take ArcEventArgs, bind to ChangeHandler; they find no DrawingItem in it.
    /// </summary>
    public partial class EntityEventArgs : ArcEventArgs
    {
        /// <summary>
        /// Defaults to false; only the group/target constructor sets it.
        /// </summary>
        public bool IsFinal = false;
        Shape2 mTarget = null;
        ElementGroup mPlacement = null;
        List<Shape2> mEntities;
        public Shape2 Target()
        {
            return mTarget;
        }
        public void Target(Shape2 value)
        {
            mTarget = value;
        }
        public ElementGroup Placement()
        {
            return mPlacement;
        }
        public void Placement(ElementGroup value)
        {
            mPlacement = value;
        }
        public List<Shape2> Entities()
        {
            return mEntities;
        }
        public void Entities(List<Shape2> value)
        {
            mEntities = value;
        }
        public EntityEventArgs(ElementGroup placement, Shape2 target, bool isFinal = false)
        {
            this.Target(target);
            this.Placement(placement);
            this.IsFinal = isFinal;
        }
        /// <summary>
        /// Leaves Target and Placement null, so handlers must check which constructor was used.
        /// </summary>
        public EntityEventArgs(List<Shape2> entities)
        {
            this.Entities(entities);
        }
    }
}
