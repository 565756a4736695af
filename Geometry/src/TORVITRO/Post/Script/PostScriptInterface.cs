using Geometry;
using PririTra.Script;

namespace TORVITRO.Post.Script
{
    public class PostScriptInterface
    {
	    // The other version's GCodeWriter (left out of the build) is reached late-bound.
	    private dynamic post;

	    private PostGenerator generator;

        public PostScriptInterface(dynamic post)
        {
		    this.post = post;
	    }

	    /// <summary>
	    /// Version A's post processor: each script call reaches PostGenerator's own emit method
	    /// and position, which PostGenerator declares in the order this interface names them.
	    /// </summary>
        public PostScriptInterface(PostGenerator generator)
        {
		    this.generator = generator;
	    }

        /// <summary>
        /// current x
        /// </summary>
        public double X {
		    // Each script-facing property reads and writes the writer's state directly, so a
		    // script assignment changes what later emitted moves use.
		    get { return generator != null ? generator.LastX : post.CurrentX; }
		    set { if (generator != null) generator.LastX = value; else post.CurrentX = value; }
	    }

        /// <summary>
        // current y
        /// </summary>
        public double Y {
		    get { return generator != null ? generator.LastY : post.CurrentY; }
		    set { if (generator != null) generator.LastY = value; else post.CurrentY = value; }
	    }

        /// <summary>
        // current z
        /// </summary>
        public double Z {
		    get { return generator != null ? generator.LastZ : post.CurrentZ; }
		    set { if (generator != null) generator.LastZ = value; else post.CurrentZ = value; }
	    }

        /// <summary>
        /// current u
        /// </summary>
        public double U {
		    // GCodeWriter's getter and setter name different members that hold one value; version
		    // A's PostGenerator keeps U, V and W in its X, Y and Z, as GCodeWriter does, and I, J
		    // and K in its offsets.
		    get { return generator != null ? generator.LastX : post.CurrentXValue; }
		    set { if (generator != null) generator.LastX = value; else post.CurrentUValue = value; }
	    }

        /// <summary>
        // current v
        /// </summary>
        public double V {
		    get { return generator != null ? generator.LastY : post.CurrentYValue; }
		    set { if (generator != null) generator.LastY = value; else post.CurrentXValue = value; }
	    }

	    /// <summary>
	    // current w
	    /// </summary>
	    public double W {
		    get { return generator != null ? generator.LastZ : post.CurrentZValue; }
		    set { if (generator != null) generator.LastZ = value; else post.CurrentYValue = value; }
	    }

	    /// <summary>
	    // current a
	    /// </summary>
	    public double AxisA {
		    get { return generator != null ? generator.LastA : post.LastX; }
		    set { if (generator != null) generator.LastA = value; else post.LastX = value; }
	    }

	    /// <summary>
	    // current b
	    /// </summary>
	    public double AxisB {
		    get { return generator != null ? generator.LastB : post.LastY; }
		    set { if (generator != null) generator.LastB = value; else post.LastY = value; }
	    }

	    /// <summary>
	    // current c
	    /// </summary>
	    public double AxisC {
		    get { return generator != null ? generator.LastC : post.LastZ; }
		    set { if (generator != null) generator.LastC = value; else post.LastZ = value; }
	    }

	    /// <summary>
	    // current i
	    /// </summary>
	    public double I {
		    get { return generator != null ? generator.OffsetX : post.OffsetX; }
		    set { if (generator != null) generator.OffsetX = value; else post.CurrentZValue = value; }
	    }

	    /// <summary>
	    // current j
	    /// </summary>
	    public double J {
		    get { return generator != null ? generator.OffsetY : post.OffsetY; }
		    set { if (generator != null) generator.OffsetY = value; else post.OffsetX = value; }
	    }

	    /// <summary>
	    // current k
	    /// </summary>
	    public double K {
		    get { return generator != null ? generator.OffsetZ : post.OffsetZ; }
		    set { if (generator != null) generator.OffsetZ = value; else post.OffsetY = value; }
	    }

	    /// <summary>
	    // safe height
	    /// </summary>
	    public double safe {
		    // This property is read-only; scripts cannot change the safe height through this
		    // interface.
		    get { return generator != null ? generator.Offset : post.ElapsedTime; }
	    }

	    /// <summary>
	    // feed rate
	    /// </summary>
	    public double feed_rate {
		    get { return generator != null ? generator.FeedRate : post.FeedRate; }
	    }

	    /// <summary>
	    // plung rate
	    /// </summary>
	    public double plung_rate {
		    get { return generator != null ? generator.Depth : post.PlungeRate; }
	    }

	    public int tool_number {
		    get { return generator != null ? generator.CurrentOperation.Width : post.CurrentTool.GetPasses(); }
	    }

	    public double tool_height {
		    // The cast throws InvalidCastException when the current tool is not a MillTool, and a
		    // null current tool throws here and in tool_number.
		    get { return generator != null ? ((MillTool)generator.CurrentOperation).GetEnabled() : ((MillTool)post.CurrentTool).GetEnabled(); }
	    }

	    public System.Windows.Media.Color color {
		    get { return generator != null ? generator.ToolColor : post.Color; }
	    }

	    /// <summary>
	    /// true when the program is in millimeters
	    /// </summary>
        public bool is_millimeter()
        {
		    return generator != null ? generator.IsMillimeter : post.IsMetric;
	    }

	    /// <summary>
	    /// true when the program is in inches
	    /// </summary>
	    public bool is_inch() {
		    return generator != null ? generator.IsInch : post.IsImperial;
	    }

	    /// <summary>
	    /// convert a float to a posible minimum formated part program  float string (without the trailing zeros )
	    /// </summary>
        public string float_to_str(float value)
        {
		    // Formats the value, then strips trailing '0' characters so the emitted number is as
		    // short as possible.
		    string s = CadScriptInterface.FormatText(StringDecoder.DecodeString(1390533613), value, 392, 389);
		    string ss = FolderNode.TrimEndChars(s, new char[] {'0'}, 892, 783);
		    // When the trimmed text ends with the checked suffix, its last character is dropped so
		    // that no dangling separator remains after the zeros are removed.
		    if (ShapeFileImporter.MatchesAffix(ss, StringDecoder.DecryptString(428062870), 724, 751)) {
			    ss = ss.Remove(ss.Length - 1);
		    }
		    return ss;
	    }

	    /// <summary>
	    /// output debbuging message
	    /// </summary>
	    public void log ( string s ) {
		    FileLogger.Write(new object[] { s }); 
	    }

	    /// <summary>
	    /// Move to, Rapid Move to (with a straight, linear traverse)
	    /// on x axis
	    ///
	    /// - X is the position number to move to in the axis parallel to the X axis. The value can be positive or negative. 
	    /// - G0 X... Y... Z... 
	    ///
	    /// Syntax: nG00X _ Y _ Z _ F _ 
	    /// G00 = Rapid Positioning 
	    /// X___ = X coordinate of ending point 
	    /// Y___ = Y coordinate of ending point 
	    /// Z___ = Z coordinate of ending point 
	    /// F___ = Feedrate (in/min) 
	    ///
	    /// Usage: G0 is used for quick, non-machining approaches and retracts to and from the initial start position of a tool. It can also be 
	    /// used to more quickly relocate (traverse) the tool between machining operations. 
	    /// </summary>
	    public void rapid_x ( double x ) {
		    // Script entry points forward directly to the writer; each call emits output at the
		    // point the script makes it, so the script's call order is the order of the program.
		    if (generator != null) { generator.MoveToX(x); return; }
		    post.MoveZ(x);
	    }

	    /// <summary>
	    /// Move to, Rapid Move to (with a straight, linear traverse)
	    /// on y axis
	    /// </summary>
	    public void rapid_y ( double y ) {
		    if (generator != null) { generator.MoveToY(y); return; }
		    post.MoveY(y);
	    }

	    /// <summary>
	    /// Move to, Rapid Move to (with a straight, linear traverse)
	    /// on xy axis
	    /// </summary>
	    public void rapid_xy ( double x, double y ) {
		    if (generator != null) { generator.RapidTo(x, y); return; }
		    post.MoveXY(x, y);
	    }

	    /// <summary>
	    /// Move to, Rapid Move to (with a straight, linear traverse)
	    /// on xyz axis
	    /// </summary>
	    public void rapid ( double x, double y, double z ) {
		    if (generator != null) { generator.RapidTo(x, y, z); return; }
		    post.MoveXYZ(x, y, z);
	    }

	    /// <summary>
	    /// Move to, Rapid Move to (with a straight, linear traverse)
	    /// on z axis
	    /// </summary>
	    public void rapid_z ( double z ) {
		    if (generator != null) { generator.MoveToZ(z); return; }
		    post.MoveZOnly(z);
	    }

	    /// <summary>
	    /// Linear motion at feed rate on x axis
	    /// </summary>
	    public void linear_x ( double x ) {
		    if (generator != null) { generator.LinearToX(x); return; }
		    post.PlungeX(x);
	    }

	    /// <summary>
	    /// Linear motion at feed rate on y axis
	    /// </summary>
	    public void linear_y ( double y ) {
		    if (generator != null) { generator.LinearToY(y); return; }
		    post.PlungeY(y);
	    }

	    /// <summary>
	    /// Linear motion at feed rate on xy axis
	    /// </summary>
	    public void linear_xy ( double x, double y ) {
		    if (generator != null) { generator.LinearTo(x, y); return; }
		    post.PlungeXY(x, y);
	    }

	    /// <summary>
	    /// Linear motion at feed rate on xyz axis
	    /// </summary>
	    public void linear ( double x, double y, double z ) {
		    if (generator != null) { generator.LinearTo(x, y, z); return; }
		    post.PlungeXYZ(x, y, z);
	    }

	    /// <summary>
	    /// Linear motion at feed rate on z axis
	    /// </summary>
	    public void linear_z ( double z ) {
		    if (generator != null) { generator.EmitDepth(z); return; }
		    post.PlungeZ(z);
	    }

	    /// <summary>
	    /// This is the move to safe plane
	    /// </summary>
	    public void rapid_safe () {
		    // Takes no target; the retract height comes from the writer's own state.
		    if (generator != null) { generator.EmitCurrentFeed(); return; }
		    post.EmitCurrentZ();
	    }

	    /// <summary>
	    /// Move on a axis
	    /// </summary>
	    public void rapid_a ( double a ) {
		    if (generator != null) { generator.EmitAxisA(a); return; }
		    post.EmitDepthLine(a);
	    }

	    /// <summary>
	    /// Move on b axis
	    /// </summary>
	    public void rapid_b ( double b ) {
		    if (generator != null) { generator.EmitAxisB(b); return; }
		    post.EmitFeedY(b);
	    }

	    /// <summary>
	    /// Move on c axis
	    /// </summary>
	    public void rapid_c ( double c ) {
		    if (generator != null) { generator.EmitAxisC(c); return; }
		    post.EmitFeedZ(c);
	    }

	    /// <summary>
	    /// Move on axy axis
	    /// </summary>
	    public void rapid_axy ( double a, double x, double y ) {
		    if (generator != null) { generator.RapidWithA(a, x, y); return; }
		    post.EmitRotation(a, x, y); 
	    }

	    /// <summary>
	    /// Move on axyz axis
	    /// </summary>
	    public void rapid_axyz ( double a, double x, double y, double z ) {
		    if (generator != null) { generator.RapidWithA(a, x, y, z); return; }
		    post.EmitRotationXYZ(a, x, y, z);
	    }

	    /// <summary>
	    /// Linear motion on a axis
	    /// </summary>
	    public void linear_a ( double a ) {
		    if (generator != null) { generator.LinearAxisA(a); return; }
		    post.EmitDrillX(a);
	    }

	    /// <summary>
	    /// Linear motion on b axis
	    /// </summary>
	    public void linear_b ( double b ) {
		    if (generator != null) { generator.LinearAxisB(b); return; }
		    post.EmitDrillY(b);
	    }

	    /// <summary>
	    /// Linear motion on c axis
	    /// </summary>
	    public void linear_c ( double c ) {
		    if (generator != null) { generator.LinearAxisC(c); return; }
		    post.EmitDrillZ(c);
	    }

	    /// <summary>
	    /// Linear motion on axy
	    /// </summary>
	    public void linear_axy (double a, double x, double y ) {
		    if (generator != null) { generator.LinearWithA(a, x, y); return; }
		    post.EmitTapping(a, x, y); 
	    }

	    /// <summary>
	    /// Linear motion on axyz
	    /// </summary>
	    public void linear_axyz ( double a, double x, double y, double z ) {
		    if (generator != null) { generator.LinearWithA(a, x, y, z); return; }
		    post.EmitBoring(a, x, y, z);
	    }

	    public void append(string s) {
		    if (generator != null) { generator.EmitRawText(s); return; }
		    post.EmitProgramName(s);
	    }

	    public void pause ( double time ) {
		    if (generator != null) { generator.EmitFeed(time); return; }
		    post.EmitClearance(time);
	    }

	    /// <summary>
	    /// The arguments are start, centre and destination points in XY. The arc itself is left to
	    /// the writer to emit.
	    /// </summary>
	    public void cw ( double sx, double sy, double cx, double cy, double dx, double dy) {
		    if (generator != null) { generator.ArcClockwise(sx, sy, cx, cy, dx, dy); return; }
		    post.ArcClockwise(sx, sy, cx, cy, dx, dy);
	    }

	    public void ccw ( double sx, double sy, double cx, double cy, double dx, double dy) {
		    if (generator != null) { generator.ArcCounterClockwise(sx, sy, cx, cy, dx, dy); return; }
		    post.ArcCounterClockwise(sx, sy, cx, cy, dx, dy);
	    }

	    public void cw_interpolated ( 
		    double sx, double sy, 
		    double cx, double cy, 
		    double dx, double dy
	    ) {
		    // Instead of a single arc command, the arc is broken into straight feed moves. The
		    // step tolerance comes from a stored setting, with a default of 0.1 in millimetre
		    // programs and 0.004 in inch programs, so the same setting gives similar accuracy in
		    // either unit.
		    System.Collections.Generic.List<double[]> r = null;
		    if (is_millimeter()) r = CurveGeometry.InterpolateArc(sx, sy, 0,    cx, cy,    dx, dy, 0,   true, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533612), 0.1));
		    else r = CurveGeometry.InterpolateArc(sx, sy, 0,    cx, cy,    dx, dy, 0,   true, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533182), 0.004));
		    // Each interpolated point becomes a feed move in XY only; Z is passed as 0 to the
		    // interpolation and is never moved, so the tool stays at its current height.
		    foreach (double[] p in r) {
			    if (generator != null) { generator.LinearTo(p[0], p[1]); continue; }
			    post.PlungeXY(p[0], p[1]);
		    }
	    }

	    public void ccw_interpolated ( 
		    double sx, double sy, 
		    double cx, double cy, 
		    double dx, double dy
	    ) {
		    System.Collections.Generic.List<double[]> r = null;
		    // Identical to cw_interpolated except for the direction flag, which is false here, and
		    // separately stored tolerance settings.
		    if (is_millimeter()) r = CurveGeometry.InterpolateArc(sx, sy, 0,   cx, cy,     dx, dy, 0,   false, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986999), 0.1));
		    else r = CurveGeometry.InterpolateArc(sx, sy, 0,   cx, cy,     dx, dy, 0,   false, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986525), 0.004));
		    foreach (double[] p in r) {
			    if (generator != null) { generator.LinearTo(p[0], p[1]); continue; }
			    post.PlungeXY(p[0], p[1]);
		    }
	    }

	    /// <summary>
	    /// Log a comment
	    /// </summary>
	    public void comment ( string s ) {
		    if (generator != null) { generator.EmitComment(s); return; }
		    post.EmitFile(s);
	    }

	    public void feed ( double s ) {
		    if (generator != null) { generator.EmitFeedRate(s); return; }
		    post.EmitDepthValue(s);
	    }

	    public void new_line ( ) {
		    if (generator != null) { generator.ResetCycleCounter(); return; }
		    post.EmitStart();
	    }

	    public void start_spindle() {
		    if (generator != null) { generator.EmitCoolantOn(); return; }
		    post.EmitRapid();
	    }

	    public void stop_spindle() {
		    if (generator != null) { generator.EmitCoolantOff(); return; }
		    post.EmitCoolantOn();
	    }

	    public void start_ccw_spindle() {
		    if (generator != null) { generator.EmitCoolantEnd(); return; }
		    post.EmitLinear();
	    }

	    public void start_flood() {
		    if (generator != null) { generator.EmitFloodCoolant(); return; }
		    post.EmitCoolantOff();
	    }

	    public void start_mist() {
		    if (generator != null) { generator.EmitMistCoolant(); return; }
		    post.EmitSpindleOn();
	    }

	    public void stop_coolant() {
		    if (generator != null) { generator.EmitCoolantStop(); return; }
		    post.EmitSpindleOff();
	    }

	    public void left() {
		    if (generator != null) { generator.EmitCutterCompLeft(); return; }
		    post.EmitDwell();
	    }

	    public void right() {
		    if (generator != null) { generator.EmitCutterCompRight(); return; }
		    post.EmitToolChange();
	    }

	    public void middle() {
		    if (generator != null) { generator.EmitCutterCompOff(); return; }
		    post.EmitHome();
	    }

	    /// <summary>
	    /// These compensation calls forward to the same writer methods as left, right and middle,
	    /// so both names produce identical output.
	    /// </summary>
	    public void tool_left_radius_compensation() {
		    if (generator != null) { generator.EmitCutterCompLeft(); return; }
		    post.EmitDwell();
	    }

	    public void tool_right_radius_compensation() {
		    if (generator != null) { generator.EmitCutterCompRight(); return; }
		    post.EmitToolChange();
	    }

	    public void tool_cancel_radius_compensation() {
		    if (generator != null) { generator.EmitCutterCompOff(); return; }
		    post.EmitHome();
	    }

	    public void absolute() {
		    if (generator != null) { generator.EmitAbsolute(); return; }
		    post.EmitPause();
	    }

	    public void relative() {
		    if (generator != null) { generator.EmitIncremental(); return; }
		    post.EmitEnd();
	    }

	    public void rate_inverse_time() {
		    if (generator != null) { generator.EmitPlaneXY(); return; }
		    post.EmitComment();
	    }

	    public void rate_minute() {
		    if (generator != null) { generator.EmitPlaneXZ(); return; }
		    post.EmitUnits();
	    }

	    public void rate_revolution() {
		    if (generator != null) { generator.EmitPlaneYZ(); return; }
		    post.EmitAbsolute();
	    }

	    public void inch() {
		    if (generator != null) { generator.EmitInch(); return; }
		    post.EmitIncremental();
	    }

	    public void millimeter() {
		    if (generator != null) { generator.EmitMetric(); return; }
		    post.EmitPlane();
	    }


	    public void diameter() {
		    if (generator != null) { generator.EmitOptionalStop(); return; }
		    post.EmitFeedRate();
	    }

	    public void radius() {
		    if (generator != null) { generator.EmitProgramStop(); return; }
		    post.EmitSpindleSpeed();
	    }

	    /// <summary>
	    /// The drilling cycles pass the target point, a retract height, and a dwell or peck
	    /// increment straight to the writer; no checks are made here.
	    /// </summary>
	    public void drilling (double x, double y, double z, double retract, double pause) {
		    if (generator != null) { generator.Drill(x, y, z, retract, pause); return; }
		    post.Drill(x, y, z, retract, pause);
	    }

	    public void peck (double x, double y, double z, double retract, double delta ) {
		    if (generator != null) { generator.PeckDrill(x, y, z, retract, delta); return; }
		    post.PeckDrill(x, y, z, retract, delta);
	    }

	    public void tapping (double x, double y, double z, double retract ) {
		    if (generator != null) { generator.Tap(x, y, z, retract); return; }
		    post.Tap(x, y, z, retract);
	    }

	    public void boring (double x, double y, double z, double retract, double pause ) {
		    if (generator != null) { generator.Bore(x, y, z, retract, pause); return; }
		    post.Bore(x, y, z, retract, pause);
	    }

	    public void tool_length_compensation(int tool_number, int height_number) {
		    if (generator != null) { generator.EmitToolOffset(tool_number, height_number); return; }
		    post.EmitPosition(tool_number, height_number);
	    }

	    public void tool_cancel_length_compensation() {
		    if (generator != null) { generator.EmitHomeAll(); return; }
		    post.EmitStop();
	    }

	    public void program_pause() {
		    if (generator != null) { generator.EmitHomeZ(); return; }
		    post.EmitRetract();
	    }

        internal static System.Windows.GridLength GetScrollBarRowHeight(int key1, int key2)
        {
            return new System.Windows.GridLength(System.Windows.SystemParameters.HorizontalScrollBarHeight);
        }
    }
}
