// The circle tool's input mode under another name: Wall is CenterAndRim, Door ThreePoints and
// Adjusting CenterOnly (the radius is given).
global using TrajectoryMode = Geometry.CircleInputMode;
