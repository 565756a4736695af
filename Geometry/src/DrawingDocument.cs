using System.IO;
using System.Text;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// A drawing file with its CAM job: the drawing (a ClusterBuilder), its operations (an
    /// OperationSet) and the job settings the G-code generator reads. Version holds the format
    /// version of the file being read, and the program's own version otherwise.
    /// </summary>
    public class DrawingDocument
    {
        public static uint Version = Document2.Version;

        private int layoutMode;

        private ClusterBuilder model;

        private OperationSet operations;

        private string path;

        private string outputFile;

        private string outputFolder;

        private string postCommand;

        private string postArgument;

        private Point3D homePosition;

        private TORVITRO.GraphicsUnit unit;

        private CoolingMode plane;

        private bool absoluteMode;

        private bool absoluteHeights;

        public DrawingDocument(int layoutMode)
        {
            this.layoutMode = layoutMode;
            this.path = string.Empty;
            this.outputFolder = AppPaths.GetDocumentsFolder();
            this.postArgument = string.Empty;
            this.homePosition = new Point3D(0.0, 0.0, 0.0);
            this.unit = TORVITRO.GraphicsUnit.Millimeter;
            this.plane = CoolingMode.XY;
            this.absoluteMode = true;
            this.absoluteHeights = true;
        }

        public void SetBuilder(ClusterBuilder builder)
        {
            model = builder;
        }

        public ClusterBuilder GetModel()
        {
            return model;
        }

        public void SetOperations(OperationSet set)
        {
            operations = set;
        }

        public OperationSet GetCamSetup()
        {
            return operations;
        }

        /// <summary>
        /// Reads the file: a header text, the version text the file was written with (its digits
        /// are the format Version while reading), then the drawing and the operations. Version
        /// returns to the program's own afterwards.
        /// </summary>
        public void Load(string fileName, int mode)
        {
            path = fileName;
            layoutMode = mode;
            using (BinaryReader reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
            {
                try
                {
                    reader.ReadString();
                    Version = ParseVersion(reader.ReadString());
                    model.Deserialize(reader, this);
                    operations.ReadFrom(reader, this);
                }
                finally
                {
                    Version = Document2.Version;
                }
            }
        }

        private static uint ParseVersion(string text)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in text)
            {
                if (char.IsDigit(c))
                    digits.Append(c);
            }
            return uint.Parse(digits.ToString());
        }

        public string GetDocumentPath()
        {
            return path;
        }

        public string GetPath()
        {
            return path;
        }

        public string GetOutputFolder()
        {
            return outputFolder;
        }

        public void SetOutputFolder(string folder)
        {
            outputFolder = folder;
        }

        public void SetOutputFile(string file)
        {
            outputFile = file;
        }

        /// <summary>
        /// The command run on the written G-code file; null when there is none.
        /// </summary>
        public string GetPostCommand()
        {
            return postCommand;
        }

        public string GetPostArgument()
        {
            return postArgument;
        }

        public Point3D GetHomePosition()
        {
            return homePosition;
        }

        public TORVITRO.GraphicsUnit GetUnit()
        {
            return unit;
        }

        public TORVITRO.GraphicsUnit GetUnits()
        {
            return this.GetUnit();
        }

        public TORVITRO.GraphicsUnit GetLengthUnit()
        {
            return this.GetUnit();
        }

        public void SetUnit(TORVITRO.GraphicsUnit value)
        {
            unit = value;
        }

        public bool IsMetric()
        {
            return unit == TORVITRO.GraphicsUnit.Millimeter;
        }

        public CoolingMode GetPlane()
        {
            return plane;
        }

        public char GetXAxisLetter()
        {
            return 'X';
        }

        public char GetYAxisLetter()
        {
            return 'Y';
        }

        public char GetZAxisLetter()
        {
            return 'Z';
        }

        public bool IsAbsoluteMode()
        {
            return absoluteMode;
        }

        public bool UsesAbsoluteHeights()
        {
            return absoluteHeights;
        }
    }
}
