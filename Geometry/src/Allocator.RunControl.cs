namespace Geometry {
public partial class Allocator {
public void ResetWaypoints()
{
{
foreach (MotionDevice device in cells) {
for (int axis=0;axis<device.GetAxisCount();(axis)++) {
// Device axis positions are zeroed only while a run is active; column values are always cleared.
if (isForward) {
device.WriteAxisPosition(axis,0);
}
columns[axis].Threshold=(double)0.000000;
columns[axis].Min=0;
}
}
}
position=new System.Windows.Media.Media3D.Point3D(0,0,0);
}

public void BeginRun()
{
isForward=true;
isIdle=false;
{
foreach (MotionDevice device in cells) {
device.Connect();
}
this.OnRunStarted();
{
foreach (AxisSetup column in columns) {
if (column.StartIndex!=-1) {
column.Config.WriteOutputPort(column.StartIndex,column.Direction);
// Each column's start output is set before its axis is written with its scaled Threshold.
column.Config.WriteAxisPosition(column.Rank,column.ScaleValue(column.Threshold));
}
}
this.SampleSegments();
}
}
}

public void StopRun()
{
isForward=false;
isActive2=false;
isIdle=false;
{
foreach (AxisSetup column in columns) {
if (column.StartIndex!=-1) {
if (column.Direction==0) {
// Drive the start output to the opposite of its Direction; Direction 0 writes 1, any other value
// writes 0.
column.Config.WriteOutputPort(column.StartIndex,1);
}
else {
column.Config.WriteOutputPort(column.StartIndex,0);
}
}
}
}
this.OnRunStopped();
{
foreach (MotionDevice device in cells) {
device.Disconnect();
}
}
}

public void RestoreWaypoints()
{
isActive2=false;
isIdle=true;
// Wait for outstanding offset or dirty work to drain before copying saved values back, unless the
// run is already stopped.
while (isForward && (hasOffset || isDirty)){
global::Geometry.DispatcherPump.DoEvents();
}
isIdle=false;
for (int index=0;index<activeCount;index++) {
columns[index].Threshold=bearings[index];
columns[index].Min=statusCodes[index];
}
this.ResetState();
}

public void ProcessSlots()
{
if (isActive2) {
return;
}
isActive2=true;
isIdle=false;
// Resume one past the current line; when nothing is queued and the reader has advanced, retry that
// line instead. Clamp at 0 so a reader of -1 or less starts from the first line.
int index=this.CharReader+1;
if (commandQueue.Count==0 && this.CharReader>0) {
index--;
}
if (index<0) {
index=0;
}
if (filters!=null) {
while (isForward && isActive2 && index<filters.Length && !global::Geometry.RunGuard.IsCancelled()){
if (filters[index].IsActive) {
this.ParseAndQueue(filters[index].Label,index,false);
}
index=(index+1);
global::Geometry.ControlHelpers.Initialize();
}
}
// Only return once motion, queued commands and pending state are all clear, or the run stops or is
// cancelled; isActive2 stays true until then so a second call returns at once.
while ((pendingCount>0 || isLocked || commandQueue.Count>0 || hasOffset || CurrentState!=null || isAligned) && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.DispatcherPump.DoEvents();
}
isActive2=false;
}

public void Reset()
{
isActive2=false;
isIdle=true;
this.ResetPlayback();
this.CharReader=0;
this.SampleSegments();
}

public void AdvanceSlots()
{
isActive2=true;
isIdle=false;
// A negative reader is moved to the first enabled line before stepping.
if (this.CharReader<0) {
this.CharReader=0;
while (this.CharReader<filters.Length && !filters[this.CharReader].IsActive && !global::Geometry.RunGuard.IsCancelled()){
this.CharReader++;
}
}
// Queue only the next line that ParseAndQueue accepts, then skip ahead over disabled lines so the
// reader rests on the next enabled one. Nothing is queued once the reader has passed the last
// line.
if (this.CharReader<filters.Length) {
bool queued=false;
while (!queued && this.CharReader<filters.Length && !global::Geometry.RunGuard.IsCancelled()){
if (filters[this.CharReader].IsActive) {
queued=this.ParseAndQueue(filters[this.CharReader].Label,this.CharReader,false);
}
this.CharReader++;
}
while (this.CharReader<filters.Length && !filters[this.CharReader].IsActive && !global::Geometry.RunGuard.IsCancelled()){
this.CharReader++;
}
}
while ((pendingCount>0 || commandQueue.Count>0 || hasOffset || CurrentState!=null || isAligned) && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.DispatcherPump.DoEvents();
}
isActive2=false;
}

public void ShutdownSlots()
{
// The reader is saved and restored so these out-of-band commands, queued with slot -1, do not move
// job progress.
int savedReader=this.CharReader;
currentToken=global::Geometry.StringDecoder.DecryptString2(920046895);
isIdle=false;
isActive2=true;
this.ParseAndQueue(global::Geometry.StringDecoder.DecryptString4(1188681308),-1,false);
this.ParseAndQueue(global::Geometry.StringDecoder.DecodeString4(978986674),-1,false);
while ((pendingCount>0 || commandQueue.Count>0 || hasOffset || CurrentState!=null || isAligned) && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.DispatcherPump.DoEvents();
}
isActive2=false;
this.CharReader=savedReader;
}

public void ApplyWaypointUpdates()
{
int savedReader=this.CharReader;
currentToken=global::Geometry.StringDecoder.DecodeString2(417595552);
isActive2=true;
isIdle=false;
{
foreach (AxisSetup column in columns) {
if (column.MinStep>-1) {
if (column.Cursor<0) {
// Bias is divided by 60 and UpperBound by 3600 after scaling; e.g. Bias 600 with Scale 2 gives 20.
// Cursor below 0 probes negative, otherwise positive.
column.Config.ProbeNegative(column.Rank,column.MinStep,column.MaxStep,column.Bias*column.Scale/60d,column.UpperBound*column.Scale/3600d);
}
else {
column.Config.ProbePositive(column.Rank,column.MinStep,column.MaxStep,column.Bias*column.Scale/60d,column.UpperBound*column.Scale/3600d);
}
}
}
}
this.SampleSegments();
isActive2=false;
this.CharReader=savedReader;
}

public void UpdateChannels()
{
// Sends the opposite of the current state, then spins until the isActive flag flips, the run stops
// or is cancelled.
bool wasActive=isActive2;
isActive2=true;
if (isActive) {
this.SendRoute(-1,false);
while (isActive && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.ControlHelpers.Initialize();
}
}
else {
this.SendDistance(-1,false);
while (!isActive && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.ControlHelpers.Initialize();
}
}
isActive2=wasActive;
}

private void SendDistance(int slot,bool force=false)
{
if (!isBatching) {
this.Propagate(deviceId,channelCode,mode,slot);
if (delaySeconds>0.000000) {
this.BuildSamples(deviceId,frameCode,scaleZ,offsetY,delaySeconds,slot);
}
if (delaySecondsTotal>0.000000) {
// The delay in seconds is converted to milliseconds, e.g. 1.5 becomes 1500.
this.ApplyNode((int)(delaySecondsTotal*1000d),slot);
}
}
}

private void SendRoute(int slot,bool force=false)
{
if (!isBatching) {
if (delaySeconds>0.000000) {
this.BuildSamples(deviceId,frameCode,scaleZ,offsetY,(double)0.000000,slot);
}
// Writes the inverse of mode: 1 becomes 0, anything else becomes 1.
if (mode==1) {
this.Propagate(deviceId,channelCode,0,slot);
}
else {
this.Propagate(deviceId,channelCode,1,slot);
}
}
}

public void DispatchRemaining()
{
bool wasActive=isActive2;
isActive2=true;
if (isHolding) {
this.SendPosition(-1,false);
// As in UpdateChannels, this wait ends on cancellation too.
while (isHolding && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.ControlHelpers.Initialize();
}
}
else {
this.SendStatus(-1,false);
while (!isHolding && isForward && !global::Geometry.RunGuard.IsCancelled()){
global::Geometry.ControlHelpers.Initialize();
}
}
isActive2=wasActive;
}

private void SendStatus(int slot,bool force=false)
{
if (!isBatching) {
this.Propagate(altDeviceId,deviceCode,lastState,slot);
}
}

private void SendPosition(int slot,bool force=false)
{
if (!isBatching) {
if (lastState==1) {
this.Propagate(altDeviceId,deviceCode,0,slot);
}
else {
this.Propagate(altDeviceId,deviceCode,1,slot);
}
}
}

}
}
