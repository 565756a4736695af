/*
 * Base of the edit elements. It keeps the layout scene and geometry manager passed to the
 * constructor, plus the ready, frozen and dirty flags that subclasses set. Each virtual hook here
 * does nothing or returns false, null or an empty list, so a subclass overrides only the steps it
 * uses. Freeze sets isFrozen and Reset clears isReady and isFrozen, so overrides call the base to
 * keep these flags right.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.IO;

namespace Geometry
{
    public partial class ViewElement : IDisposable
    {
        protected LayoutState scene;
        protected GeometryManager context;
        protected bool isReady = false;
        protected bool isFrozen = false;
        protected bool isDirty;
        public bool IsReady()
        {
            return this.isReady;
        }
        public bool IsFrozen()
        {
            return this.isFrozen;
        }

        public ViewElement(LayoutState layout, GeometryManager manager)
        {
            this.scene = layout;
            this.context = manager;
        }

        public virtual void Dispose()
        {
            renderer.Reset();
        }
        public virtual bool HitTest(Point3D point)
        {
            return false;
        }

        public virtual bool SelectBetween(Point3D worldPoint, Point3D screenPoint)
        {
            return false;
        }

        public virtual void Populate(Shape2 shape)
        {
        }

        public virtual void Release()
        {
        }

        public virtual void Freeze()
        {
            this.isFrozen = true;
        }

        public virtual List<Shape2> GetChildren()
        {
            return new List<Shape2>();
        }
        public virtual void Reset()
        {
            // Clears both flags in one assignment.
            this.isReady = (this.isFrozen = false);
        }
        public virtual ColorChangedArgs CreateMarker()
        {
            return null;
        }
        public virtual ColorChangedArgs CreateMarkerAt(Point3D point, Shape2 shape)
        {
            return null;
        }

        /// <summary>
        /// Returns how many bytes were read, which may be fewer than count and is 0 at end of
        /// stream.
        /// </summary>
        internal static int ReadBlock(Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            return stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Rotation about Z, angle in radians.
        /// </summary>
        internal static SlimDX.Matrix CreateRotationZ(float angle, int key1, int key2)
        {
            return SlimDX.Matrix.RotationZ(angle);
        }
    }
}
