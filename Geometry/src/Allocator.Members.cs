namespace Geometry
{
    using System;

    public partial class Allocator
    {
        /// <summary>Loads a program text, one slot a line (see LoadRecords).</summary>
        public void LoadText(string text)
        {
            this.LoadRecords(text);
        }

        /// <summary>Loads a program text, one slot a line (see LoadRecords).</summary>
        public void Analyze(string text)
        {
            this.LoadRecords(text);
        }

        /// <summary>Loads a program text, one slot a line (see LoadRecords).</summary>
        public void LoadLayout(string text)
        {
            this.LoadRecords(text);
        }

        /// <summary>The loaded program text: the slot lines joined as LoadRecords split them.</summary>
        public string ToText()
        {
            string[] lines = new string[this.slots.Length];
            for (int i = 0; i < this.slots.Length; i++)
            {
                lines[i] = this.slots[i].Label;
            }
            return string.Join(StringDecoder.DecodeString3(1419167418), lines);
        }

        /// <summary>
        /// A script's G-code line (MotionScript.code): cleaned and queued as EnqueueCommand does,
        /// then run as Begin runs its commands: the planner is busy while its worker parses the
        /// queue, and this returns once the moves have ended, with the program's step where it
        /// was. Without a loaded program the line belongs to no step.
        /// </summary>
        public bool ParseAndQueue(string line, int index, bool immediate = false)
        {
            int entryIndex = this.EntryIndex;
            this.isIdle = false;
            this.isBusy = true;
            bool queued = this.EnqueueCommand(line, this.slots != null ? index : -1, immediate);
            while ((this.pendingCount2 > 0 || this.pendingQueue.Count > 0 || this.isClosed || this.Source != null || this.isLooping) && this.PendingEnd && !AppPaths.IsStopRequested())
            {
                Initializer.WaitStep();
            }
            this.isBusy = false;
            this.EntryIndex = entryIndex;
            return queued;
        }

        /// <summary>Millimetre (G21) or inch (G20) units, as the program's G20/G21 set them.</summary>
        public void SetMillimeterMode(bool value)
        {
            this.ApplyRunState(value);
        }

        /// <summary>Millimetre (G21) or inch (G20) units, as the program's G20/G21 set them.</summary>
        public void SetMetric(bool value)
        {
            this.ApplyRunState(value);
        }

        /// <summary>Stores the devices and axis settings (see DumpDeviceState).</summary>
        public void SaveLayout()
        {
            this.DumpDeviceState();
        }

        /// <summary>Stops a running machine and disposes the devices (see ClearPatches).</summary>
        public void CloseAll()
        {
            this.ClearPatches();
        }

        // The settings panel's calls (SettingsPanel, SettingsPanel.StateAndStoredValues.cs)

        /// <summary>The axis entries in use (the removed devices' entries stay in the list).</summary>
        public int Count()
        {
            return this.ValueCount;
        }

        public ShapeState GetColumn(int index)
        {
            return this.GetEntry(index);
        }

        public ShapeState GetItem(int index)
        {
            return this.GetEntry(index);
        }

        /// <summary>The panel's position box for axis entry index sets that axis's value.</summary>
        public void SetComponent(int index, double value)
        {
            this.SetEntryValue(index, value);
        }

        /// <summary>
        /// The panel's run toggle switched on: the devices are opened and the machine made ready
        /// (the other version's panel calls Start here).
        /// </summary>
        public void Suspend()
        {
            this.Commit();
        }

        /// <summary>
        /// The run toggle switched off: the ports are set back and the devices closed (the other
        /// version's panel calls Stop here).
        /// </summary>
        public void Resume()
        {
            this.Refresh();
        }

        // The other version's program display (SurfacePlot) reads the program under these names;
        // each is the member version A's display (ModelView) reads at the same place.
        public bool HasData() { return this.IsBusy; }

        public bool HasPoints() { return this.IsAnimating; }

        public double Scale() { return this.Energy; }

        public bool AlwaysVisible() { return this.IsLocked; }

        public bool IsVisible() { return this.IsStable; }

        public System.Windows.Media.Media3D.Point3D Origin() { return this.CenterOfMass; }

        public CamOperation CurrentTool() { return this.ForceField; }

        public int PointCount() { return this.ActivePin; }

        public string Label() { return this.CurrentCommand; }

        public bool HasLabel() { return this.IsActive; }

        public bool IsSorted() { return this.HasAnchorB; }

        public bool IsClosed() { return this.HasAnchorA; }

        public bool IsFilled() { return this.HasSelection; }

        public double Threshold() { return this.Progress; }

        public int Capacity() { return this.PinCount; }

        /// <summary>Puts the program back on the slot it stood at before a replay (ModelView sets ActivePin so).</summary>
        public void Restore(int pointCount) { this.ActivePin = pointCount; }
    }
}
