// The kind of a queued motion block under another name: Ⴃ and ႳႷ are the two move kinds
// (MotionProfile.Linear and MotionProfile.Rapid) whose status the allocator takes over.
global using ႥႠႠ = Geometry.MotionProfile;
