namespace Geometry
{
    public partial class CamOperation
    {
        // The other versions' callers reach these fields under their getter names: the tool's name
        // (kept by AssignFrom) as GetLabel and GetProgramName, Count as GetOrder, Feed as GetTolerance.
        public string GetLabel()
        {
            return Name;
        }

        public string GetProgramName()
        {
            return Name;
        }

        public int GetOrder()
        {
            return Count;
        }

        public double GetDepth()
        {
            return Depth;
        }

        public double GetStepover()
        {
            return Stepover;
        }

        public double GetTolerance()
        {
            return Feed;
        }

        public TORVITRO.Cam.ToolType GetToolKind()
        {
            return Tool;
        }

        public bool GetEnabled()
        {
            return Enabled;
        }

        // Whether the tool is written back to its group's folder (ToolLibrary.ResetAndImport); a new
        // tool is active. Notes holds the description of the group the tool was loaded into.
        private bool isActive = true;

        private string notes;

        public bool GetIsActive()
        {
            return isActive;
        }

        public void SetIsActive(bool value)
        {
            isActive = value;
        }

        public void SetNotes(string value)
        {
            notes = value;
        }

        public void CopyFrom(CamOperation source)
        {
            AssignFrom(source);
        }

        // The simulator's cutter calls (other version's names): ApplyOffset builds the profile,
        // SetPosition draws the tool at the point, SetHolder keeps the simulator's buffer. The tool
        // draws into its Target (BuildToolpaths), not into the holder.
        private BufferManager holder;

        public void ApplyOffset(double resolution, double scale = 1.0)
        {
            BuildProfile(resolution);
        }

        public void SetHolder(BufferManager value)
        {
            holder = value;
        }

        public void SetPosition(System.Windows.Media.Media3D.Point3D position)
        {
            Draw(position);
        }

        public void ReadBinary(System.IO.BinaryReader reader)
        {
            Load(reader);
        }

        public void Load(string path)
        {
            LoadFromText(path);
        }

        public void LoadFromFile(string path)
        {
            LoadFromText(path);
        }

        internal static System.Windows.Controls.RowDefinitionCollection GetRowDefinitions(System.Windows.Controls.Grid grid, int key1, int key2)
        {
            return grid.RowDefinitions;
        }

        internal static void SetBackground(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush, int key1, int key2)
        {
            panel.Background = brush;
        }

        internal static void SetPanelBackground(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush, int key1, int key2)
        {
            panel.Background = brush;
        }
    }
}
