/*
 * Reads a text file line by line and turns what it collects into contours exposed through Views.
 * Load resets the offsets and zoom, calls the OnLoading hook, and counts the file's lines up front
 * so CharCount and LinesRead can report progress. It then hands each line to the overridable
 * ProcessLine hook, which does nothing in this class, and raises Changed after every line.
 * OnLoadCompleted runs once reading stops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using TORVITRO;

namespace Geometry
{
    public class PlotDocument
    {
        /// <summary>
        /// Возращает список точек контура изделия
        /// </summary>
        public List<Contour> Views
        {
            get
            {
                // A new list is built on every get, with one Contour per Outline in Segments
                // order, so changes to the returned list do not reach Segments.
                List<Contour> contours = new List<Contour>();

                foreach (Outline outline in Segments)
                    contours.Add(outline.ToContour());

                return contours;
            }
        }
        
        // Список точек контура изделия.
        protected List<System.Windows.Media.Media3D.Point3D> Points;

        public PlotDocument()
        {
            Points = new List<Point3D>();
            Segments = new List<Outline>();
        }

        protected List<Outline> Segments;

        // в каких единицах возращается список контура изделия Views
        protected TORVITRO.GraphicsUnit unit = TORVITRO.GraphicsUnit.Millimeter;
       
        protected bool IsActive = true;

        public bool Load(string path)
        {
            int startTime;
            string line;

            if (System.IO.File.Exists(path))
            {
                OffsetX = 0;
                OffsetY = 0;
                Zoom = 1;

                OnLoading();
                AppInfo.SetCancelRequested(false);

                // The whole file is read once here only to count lines. For a 400-line file
                // CharCount is 400, and LinesRead climbs from 0 to 400 as the loop below advances.
                charCount = System.IO.File.ReadAllLines(path).Length;
                linesRead = 0;

                System.IO.StreamReader sr = new System.IO.StreamReader(path);
                try
                {
                    startTime = Environment.TickCount;

                    line = sr.ReadLine();

                    // If a cancel is requested, the loop stops early, but OnLoadCompleted still
                    // runs and Load still returns true.
                    while (line != null && !AppInfo.IsCancelRequested())
                    {
                        this.ProcessLine(line);
                        line = sr.ReadLine();

                        linesRead++;

                        OnChanged();

                        // Diagnostics2.Refresh runs at most once per 250 ms of ticks, while
                        // OnChanged fires for every line.
                        if (Environment.TickCount - startTime > 250)
                        {
                            startTime = Environment.TickCount;
                            Diagnostics2.Refresh();
                        }
                    }

                    OnLoadCompleted();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception thrown while reading or processing is logged by its message
                    // and turned into a false result instead of propagating.
                    Logger2.Write(ex.Message);
                    return false;
                }
                finally
                {
                    // The finally block runs on success, failure and cancel alike, so the reader
                    // is closed and the loading flag is cleared on every exit path.
                    sr.Close();
                    AppInfo.SetLoading(false);
                }
            }

            // A missing file returns false before offsets, zoom or counters are touched.
            return false;
        }

        protected virtual void OnWarning(string message)
        {
        }

        protected virtual void ProcessLine(string line)
        {
        }

        protected virtual void OnLoadCompleted()
        {
        }

        protected virtual void OnLoading()
        {
        }

        // -------------------------------------
        // Количество строк в файле
        protected int charCount;
		public int CharCount { get { return charCount; } }	

	    // Текущая строка файла
        protected int linesRead;
		public int LinesRead { get { return linesRead; } }


        // Получить единицы измерения списка контура Views
        public TORVITRO.GraphicsUnit Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        // -------------------------------
        // Changed event

        private System.EventHandler changedHandler;

        public event System.EventHandler Changed
        {
            add
            {
                System.EventHandler evHandler;
                System.EventHandler evCurrent = changedHandler;

                // The combined delegate is stored only if changedHandler still equals the value
                // read. If another thread swapped it in between, the loop retries with the newer
                // value.
                do
                {
                    evHandler = evCurrent;
                    System.EventHandler evNew = (System.EventHandler)Delegate.Combine(evHandler, value);
                    evCurrent = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref changedHandler, evNew, evHandler);

                } while (evCurrent != evHandler);
            }

            remove
            {
            }
        }

        /// <summary>
        /// Raised synchronously with empty arguments, which Load does once per line read.
        /// </summary>
        protected void OnChanged()
        {
            if (changedHandler != null)
                changedHandler(this, EventArgs.Empty);
        }

        // --------------------------------
        // масштабный коэфициент смещения по оси X
        protected double OffsetX;

        // масштабный коэфициент смещения по оси Y
        protected double OffsetY;

        // Знак масштабного коэфициента
        protected int Zoom;

        internal static string GetNodeName(System.Xml.XmlReader reader, int key1, int key2)
        {
            // Returns the name of the reader's current node as is.
            return reader.Name;
        }
    }
}
