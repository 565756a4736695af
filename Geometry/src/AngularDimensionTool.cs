/*
 * Turns canvas picks into one angular dimension: Populate feeds picked arcs and segments into an
 * AngularDimension builder and sets ShapeComplete, PaintNode refreshes that builder's preview
 * against the pointer, and BuildNodes hands out a clone and starts over. The builder is the only
 * per-pick state. Reset and Dispose both dispose it, and Reset replaces it with a fresh one built
 * on the same geometry manager. Picks must come before BuildNodes, which itself calls Reset, so
 * each BuildNodes call yields one dimension.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Media.Media3D;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The canvas's angle dimension tool: two picked lines or segments give an angular dimension.
    /// It stood under the name StringDecoder, which the string table holds; it is built under its
    /// own name and reads the string table as StringDecoder. Its step flag is ToolBase's ShapeComplete.
    /// </summary>
    public partial class AngularDimensionTool : ToolBase
    {
        #region Static members...

        private static readonly char[] CharTable1;
        private static readonly string[] StringTable1;
        private static readonly char[] CharTable2;
        private static readonly string[] StringTable2;
        private static readonly char[] CharTable3;
        private static readonly string[] StringTable3;
        private static readonly char[] CharTable4;
        private static readonly string[] StringTable4;
        private static readonly char[] CharTable5;
        private static readonly string[] StringTable5;
        private static readonly char[] CharTable6;
        private static readonly string[] StringTable6;
        private static readonly char[] CharTable7;
        private static readonly string[] StringTable7;
        private static readonly char[] CharTable8;
        private static readonly string[] StringTable8;
        private static readonly char[] CharTable9;
        private static readonly string[] StringTable9;
        private static readonly char[] CharTable10;
        private static readonly string[] StringTable10;

        [System.Security.SecuritySafeCritical]
        static AngularDimensionTool()
        {
            // Bootstrap.Initialize runs before any table is filled. Each string table is then
            // created at its fixed length, with every slot starting as null.
            Bootstrap.Initialize();
            CharTable5 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable5 = new string[519];
            CharTable6 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable6 = new string[536];
            CharTable1 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable1 = new string[519];
            CharTable4 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable4 = new string[480];
            CharTable7 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable7 = new string[519];
            CharTable9 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable9 = new string[549];
            CharTable3 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable3 = new string[531];
            CharTable2 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable2 = new string[587];
            CharTable8 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable8 = new string[532];
            CharTable10 = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
            StringTable10 = new string[525];
        }

        #endregion

        /// <summary>
        /// These are plain accessors over the root field, and nothing else in this class reads or
        /// writes root.
        /// </summary>
        public LayoutState get_Root()
        {
            return root;
        }

        public void set_Root(LayoutState value)
        {
            this.root = value;
        }
    
        /// <summary>
        /// This is the dimension under construction. Reset disposes and replaces it, so a reference
        /// taken before Reset points to a disposed object.
        /// </summary>
        AngularDimension builder;

        public AngularDimensionTool(GeometryManager manager) : base(manager)
        {
            // Reset passes the same manager and trailing true, so a reset builder is set up like
            // this first one apart from its first argument.
            this.builder = new AngularDimension(StringDecoder.DecodeString2(673209530), manager, true);
        }


        LayoutState root;

        public override void Dispose()
        {
            // The builder is disposed before the base, in the same order Reset uses.
            this.builder.Dispose();
            base.Dispose();
        }

        public override void Reset()
        {
            // Disposing the old builder discards the picks made so far. base.Reset runs last,
            // after the new builder exists.
            this.builder.Dispose();
            this.builder = new AngularDimension(StringDecoder.DecodeString4(877434034), this.geometryManager, true);
            
            base.Reset();
        }

        public override void Populate(Point3D point, Shape2 shape)
        {
            // A null shape means the pick hit no shape. Shape kinds other than Arc and Segment do
            // nothing.
            if (shape != null)
            {
	            if (shape.Layout() == ShapeKind.Arc)
	            {
	                // An arc picked after the first line has been recorded sets ShapeComplete; before it, the
	                // dimension takes no arc (SetEndpoint takes lines only).
	                if (this.builder.DefaultDepth() != null)
	                    this.ShapeComplete = true;
	                else
	                {
	                    this.builder.SetEndpoint(shape, point);
	                    this.builder.Commit();
	                }
	            }
	            else if (shape.Layout() == ShapeKind.Segment)
	            {
	                // A line is accepted while either DefaultDepth or Color is still unset; once
	                // both are set, further line picks are ignored.
	                if (this.builder.DefaultDepth() == null || this.builder.Color() == null)
	                {
	                    this.builder.SetEndpoint(shape, point);
	                    this.builder.Commit();
	                }
	            }
            }
            else
            {
                // Picking empty space sets ShapeComplete only after the first pick; before that it does
                // nothing.
                if (this.builder.DefaultDepth() != null)
                    this.ShapeComplete = true;
            }
        }

        public override void PaintNode(Point3D point, System.Windows.Media.Color color, Shape2 target)
        {
             // Until DefaultDepth is non-null, the preview is left untouched. After that, index 1
             // takes the pointer position, and then Invalidate and UpdateLayout run in that order
             // to redraw.
             if(this.builder.DefaultDepth() != null)
	    	{
	            this.builder.ApplyPointOffset(1, point);
	            this.builder.Invalidate();
	            this.builder.UpdateLayout();
	            
        	}
        }

        public override List<Shape2> BuildNodes(ElementGroup group)
        {
            List<Shape2> list = new List<Shape2>();
            // The clone must be taken before Reset, because Reset disposes this.builder. The group
            // supplies the clone's color and is also passed as its renderer.
            AngularDimension dimension = (AngularDimension)this.builder.Clone();
            dimension.Color(group.GetColor());
            dimension.Renderer(group);
			// Resetting here readies the tool for the next dimension, and the returned list holds
			// exactly one shape.
			this.Reset();
			
			list.Add(dimension);
			
			return list;
        }
    }
}
