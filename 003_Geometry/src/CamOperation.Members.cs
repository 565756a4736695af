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

        internal static void Ⴜ(System.Windows.Controls.Panel panel, System.Windows.Media.Brush brush, int key1, int key2)
        {
            panel.Background = brush;
        }
    }
}
