/*
 * Holds one document's state: its unit, paths, metadata and four content builders, a drawing with
 * its toolpath workbook and a panel model with its element workbook, of which the mode flag picks
 * one pair as the active model and workbook. Load resets everything, then reads a fixed header and
 * a loop of key-tagged sections from a binary file up to a terminator key, handing each section to
 * its builder or to a global registry (settings, cache entries, tools, property bag). WriteFile
 * writes the same header and tagged sections in a fixed order. While loading, progress flows from
 * layer and sheet events into UpdateProgress through counters those handlers share. The
 * IOptionDescriber members expose seven indexed properties to an editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Reset, Load and IsModified use drawing and toolpaths without null checks, so both builders
    /// must be assigned through their properties before those members are called; the panel and
    /// element builders are optional and are checked for null in most places.
    /// </summary>
    public class Document2 : BaseRecordSource, IOptionDescriber
    {
        /// <summary>
        /// Only the document's own dirty flag; IsModified also folds in the dirty state of every
        /// assigned builder.
        /// </summary>
        private bool modified;
        private CurvePathBuilder drawing;
        private ToolpathGenerator toolpaths;
        private PanelBuilder panels;
        private ElementBuilder elements;
        private StringDecoder viewer;
        private CameraController2 savedCamera;
        /// <summary>
        /// Written as the file's format number unless the active drawing is empty, in which case
        /// WriteFile writes a fixed 14 instead.
        /// </summary>
        private int formatVersion;
        private bool isActive;
        private DocumentKind kind;
        /// <summary>
        /// Read from the property bag at construction with a default of 5.0, and used only as the Z
        /// coordinate of homePosition.
        /// </summary>
        private double safeHeight;
        private Point3D homePosition;
        /// <summary>
        /// Set from a file section or the property editor (index 1); after a load it is applied
        /// once to every sheet and then reset to zero, so the same offset is never applied twice.
        /// </summary>
        private double sheetOffset;
        private char xAxisLetter;
        private char yAxisLetter;
        private char zAxisLetter;
        private bool isNew;
        private string fileName;
        private bool snapEnabled;
        private double snapDistance;
        private string description;
        private string author;
        private string appVersionName;
        /// <summary>
        /// Both dates travel through the file as DateTime.ToBinary values and are rebuilt with
        /// FromBinary; WriteFile sets modifiedAt to the moment the write starts.
        /// </summary>
        private DateTime createdAt;
        private DateTime modifiedAt;
        private TORVITRO.GraphicsUnit unit;
        private string workDirectory;
        private string macroFile;
        private string profileName;
        /// <summary>
        /// Selects the active pair: true means drawing with toolpaths, false means panels with
        /// elements.
        /// </summary>
        private bool drawingMode;
        /// <summary>
        /// Sum of every record-count section read during Load; UpdateProgress divides loadedRecords
        /// by it to get a percentage.
        /// </summary>
        private int totalRecords;
        private int loadedRecords;
        /// <summary>
        /// Counts progress ticks skipped since the last message, so messages appear only every so
        /// many records instead of on each one.
        /// </summary>
        private int progressStep;
        /// <summary>
        /// Read from the file as a 64-bit value and truncated to uint; written back as a named
        /// long.
        /// </summary>
        private uint revision;
        private bool isLoading;

        /// <summary>
        /// Static, so every instance shares these values; Load swaps in the file's version while
        /// reading and restores the application's own in its finally block.
        /// </summary>
        public static string VersionName;
        public static uint Version;

        public event EventHandler DrawingModeSelected;
        public event EventHandler PanelModeSelected;

        public CameraController2 SavedCamera
        {
            get { return savedCamera; }
        }

        /// <summary>
        /// True if the document itself or any assigned builder reports changes; setting it pushes
        /// the same value into every assigned builder, so false clears all dirty state at once.
        /// </summary>
        public bool IsModified
        {
            get
            {
                bool result = modified || drawing.OrderChanged || toolpaths.IsDirty();
                if (panels != null)
                    result |= panels.OrderChanged;
                if (elements != null)
                    result |= elements.IsDirty();
                return result;
            }
            set
            {
                modified = value;
                drawing.OrderChanged = value;
                toolpaths.IsDirty(value);
                if (panels != null)
                    panels.OrderChanged = value;
                if (elements != null)
                    elements.IsDirty(value);
            }
        }

        public bool IsNew
        {
            get { return isNew; }
            set { isNew = value; }
        }

        public StringDecoder Viewer
        {
            set { viewer = value; }
        }

        /// <summary>
        /// Pointing the builder's DefaultFormat back at this document lets it read document
        /// settings; Reset and Load set it again after clearing content.
        /// </summary>
        public CurvePathBuilder Drawing
        {
            get { return drawing; }
            set
            {
                drawing = value;
                if (drawing != null)
                    drawing.DefaultFormat = this;
            }
        }

        /// <summary>
        /// Registers this document with the workbook's sheet collection so its sheets can reach the
        /// document; Reset and Load repeat the call after clearing sheets.
        /// </summary>
        public ToolpathGenerator Toolpaths
        {
            get { return toolpaths; }
            set
            {
                toolpaths = value;
                if (toolpaths != null)
                    toolpaths.Sheets2().SetDocument(this);
            }
        }

        public PanelBuilder Panels
        {
            get { return panels; }
            set
            {
                panels = value;
                if (panels != null)
                    panels.DefaultFormat = this;
            }
        }

        public ElementBuilder Elements
        {
            get { return elements; }
            set
            {
                elements = value;
                if (elements != null)
                    elements.Sheets2().SetDocument(this);
            }
        }

        /// <summary>
        /// Returns the drawing in drawing mode and the panel model otherwise, which can be null
        /// when no panel builder is assigned.
        /// </summary>
        public CadObject ActiveModel
        {
            get
            {
                if (drawingMode)
                    return drawing;
                return panels;
            }
        }

        /// <summary>
        /// Same choice as ActiveModel, but for the workbook: toolpaths in drawing mode, elements
        /// otherwise.
        /// </summary>
        public Workbook ActiveWorkbook
        {
            get
            {
                if (drawingMode)
                    return toolpaths;
                return elements;
            }
        }

        public bool IsDrawingMode
        {
            get { return drawingMode; }
            // Raising stops after DrawingModeSelected when the new mode is drawing and that event
            // has handlers; otherwise PanelModeSelected is raised if it has any.
            set
            {
                drawingMode = value;
                if (drawingMode && DrawingModeSelected != null)
                {
                    DrawingModeSelected(this, EventArgs.Empty);
                    return;
                }
                if (PanelModeSelected != null)
                    PanelModeSelected(this, EventArgs.Empty);
            }
        }

        public bool IsMetric
        {
            // True only for Millimeter; any other unit value, Inch included, gives false.
            get { return unit == TORVITRO.GraphicsUnit.Millimeter; }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        public DocumentKind Kind
        {
            get { return kind; }
        }

        public double SheetOffset
        {
            set { sheetOffset = value; }
        }

        public Point3D HomePosition
        {
            get { return homePosition; }
        }

        public char XAxisLetter
        {
            get { return xAxisLetter; }
        }

        public char YAxisLetter
        {
            get { return yAxisLetter; }
        }

        public char ZAxisLetter
        {
            get { return zAxisLetter; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string MacroFile
        {
            get { return macroFile; }
            set { macroFile = value; }
        }

        public string ProfileName
        {
            get { return profileName; }
            set { profileName = value; }
        }

        public string WorkDirectory
        {
            get { return workDirectory; }
            set { workDirectory = value; }
        }

        public TORVITRO.GraphicsUnit Unit
        {
            get { return unit; }
            // The setter always calls ApplyUnit, even when the value is unchanged; Load writes the
            // field directly and calls ApplyUnit itself.
            set
            {
                unit = value;
                ApplyUnit();
            }
        }

        public int FormatVersion
        {
            set { formatVersion = value; }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; }
        }

        /// <summary>
        /// StringDecoder must be initialised before any decode call. Version is derived as in Load:
        /// the version name with one substring replaced, parsed as an unsigned integer.
        /// </summary>
        static Document2()
        {
            StringDecoder.Initialize();
            VersionName = StringDecoder.DecodeString4(978986596);
            Version = uint.Parse(VersionName.Replace(StringDecoder.DecryptString(428062870), StringDecoder.DecodeString4(978986909)));
        }

        /// <summary>
        /// Most defaults come from the global PropertyBag2 with fallbacks given inline. The Unit
        /// setter runs while drawingMode is still false and no panel builder is assigned, so
        /// ActiveModel is null and ApplyUnit only sets the shared scale and curve units before
        /// returning.
        /// </summary>
        public Document2(int formatVersion = 15)
        {
            this.formatVersion = formatVersion;
            modified = false;
            kind = DocumentKind.Standard;
            Unit = (TORVITRO.GraphicsUnit)PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString4(978986690), 1);
            workDirectory = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString2(417595881), StringDecoder.DecodeText(1401822842));
            macroFile = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.ResolveCachedString(1265196567), string.Concat(AppPaths.GetDataDirectory(), StringDecoder.ResolveCachedString(1265196545)));
            isActive = true;
            safeHeight = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046783), 5.0);
            // The home position sits at the origin, raised to the configured safe height; with the
            // default it is (0, 0, 5).
            homePosition = new Point3D(0.0, 0.0, safeHeight);
            xAxisLetter = 'X';
            yAxisLetter = 'Y';
            zAxisLetter = 'Z';
            isNew = true;
            fileName = StringDecoder.DecodeString2(417595552);
            snapEnabled = true;
            snapDistance = 0.1;
            sheetOffset = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986621), 0.0);
            description = StringDecoder.DecryptString(428062858);
            author = StringDecoder.DecryptString4(1188681552);
            // Both the static version name and the instance copy are set here; appVersionName is
            // what WriteFile writes and what Load restores after reading a file.
            VersionName = appVersionName = StringDecoder.DecodeText(1401823110);
            Version = uint.Parse(VersionName.Replace(StringDecoder.DecodeString4(978986890), StringDecoder.DecryptString(428062858)));
            createdAt = DateTime.Now;
            modifiedAt = createdAt;
            profileName = StringDecoder.DecodeString(1390533207);
            // Drawing mode is switched on only after Unit has been applied, so construction never
            // raises a mode event and never touches a builder.
            drawingMode = true;
        }

        /// <summary>
        /// Empties every builder while keeping the builders themselves. With refresh true it then
        /// recreates a default layer and sheet for the active pair only, and pushes the current
        /// unit into the active model and workbook.
        /// </summary>
        public void Reset(bool refresh = true)
        {
            savedCamera = null;
            // Each page's overlay is disposed before the page list is cleared, because clearing
            // alone only drops the references.
            foreach (PageSetup page in drawing.Pages())
                page.DisposeOverlay();
            drawing.Pages().Clear();
            drawing.DefaultFormat = this;

            // Removing the sheet at index 0 until the count reaches zero avoids changing the
            // collection while it is enumerated.
            while (Toolpaths.Sheets2().Count > 0)
                Toolpaths.Sheets2().RemoveSheet(Toolpaths.Sheets2()[0]);
            toolpaths.Sheets2().SetDocument(this);

            if (Elements != null)
            {
                while (Elements.Sheets2().Count > 0)
                    Elements.Sheets2().RemoveSheet(Elements.Sheets2()[0]);
                elements.Sheets2().SetDocument(this);
            }

            // Nodes are gathered from each layer before the layer is removed and disposed only
            // afterwards; the same list is cleared and reused for the panel layers.
            List<PathNode> nodes = new List<PathNode>();
            while (Drawing.Parts.Count > 0)
            {
                nodes.AddRange(Drawing.Parts[0]);
                Drawing.Parts.RemoveLayer(Drawing.Parts[0]);
            }
            foreach (PathNode node in nodes)
                node.Dispose();
            nodes.Clear();

            if (Panels != null)
            {
                while (Panels.Parts.Count > 0)
                {
                    nodes.AddRange(Panels.Parts[0]);
                    Panels.Parts.RemoveLayer(Panels.Parts[0]);
                }
                foreach (PathNode node in nodes)
                    node.Dispose();
                panels.DefaultFormat = this;
                nodes.Clear();
            }

            if (refresh)
            {
                // Both helpers act only when the active model or workbook is empty, so after the
                // clearing above they each add exactly one item.
                EnsureDefaultLayer();
                EnsureDefaultSheet();
            }
            ActiveWorkbook.ClearSheets();
            ActiveModel.Unit = unit;
            ActiveWorkbook.Unit(unit);
            AppPaths.Refresh();
        }

        public void EnsureDefaultLayer()
        {
            // Creates the first layer only when none exist, so repeated calls never add a second
            // one.
            if (ActiveModel.Parts.Count == 0)
                ActiveModel.CreateItem(StringDecoder.DecryptString3(871140242));
        }

        public void EnsureDefaultSheet()
        {
            // Returns at once when any sheet exists. Otherwise it finds or creates the default
            // sheet and, unless the property-bag flag (default true) is off, gives it a tool
            // holder looked up in the global cache store.
            if (ActiveWorkbook.Sheets2().Count != 0)
                return;
            OperationList sheet = ActiveWorkbook.FindOrCreateSheet(StringDecoder.DecodeString3(1596659218));
            if (PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986498), true))
                sheet.ToolHolder(CacheStore.Instance.FindByKey(StringDecoder.DecodeString(1390533345)));
        }

        /// <summary>
        /// Sets the shared node scale and curve units for the chosen unit, then invalidates text,
        /// dimension and label nodes in the active model so they re-measure. A unit other than
        /// millimetre or inch leaves the scale as it was.
        /// </summary>
        private void ApplyUnit()
        {
            if (unit == TORVITRO.GraphicsUnit.Millimeter)
            {
                PathNode.SetSharedScale(0.2);
                CurveGeometry.UseMetricUnits();
            }
            if (unit == TORVITRO.GraphicsUnit.Inch)
            {
                // The inch scale is the millimetre scale divided by 25.4: 0.2 / 25.4 =
                // 0.0078740157…
                PathNode.SetSharedScale(0.007874015748031498);
                CurveGeometry.UseInchUnits();
            }
            // ActiveModel is null when no panel builder is assigned outside drawing mode, as
            // during construction; then only the global scale changes.
            if (ActiveModel != null)
                ActiveModel.Unit = unit;
            if (ActiveModel == null)
                return;

            foreach (Layer3 layer in ActiveModel.Parts)
            {
                foreach (PathNode node in layer)
                {
                    ShapeKind anchor = node.GetAnchor();
                    // Only these three anchor kinds are invalidated; other geometry is left as it
                    // is after a unit change.
                    if (anchor == ShapeKind.Text || anchor == ShapeKind.Dimension || anchor == ShapeKind.Label)
                        node.Invalidate();
                }
            }
            ActiveModel.RaiseUpdated();
        }

        /// <summary>
        /// Returns false when the mode or version check rejects the file or when any exception
        /// other than EndOfStreamException occurs while reading. Reaching the physical end of the
        /// stream without a terminator key still returns true.
        /// </summary>
        public bool Load(string path, int supportedVersion)
        {
            isLoading = true;
            bool result = true;
            DateTime start = DateTime.Now;
            drawing.InvalidateStyle();
            drawing.InvalidateMessage(StringExtensions2.GetParent(path));
            fileName = path;
            ToolLibrary library = null;
            // Sheets are re-attached to the document before Reset, which clears them and attaches
            // them again.
            if (toolpaths != null)
                toolpaths.Sheets2().SetDocument(this);
            if (elements != null)
                elements.Sheets2().SetDocument(this);
            // Reset runs with refresh, so the active pair gets a default layer and sheet even if
            // the file turns out to hold nothing.
            Reset(true);
            savedCamera = null;
            totalRecords = 0;
            loadedRecords = 0;
            progressStep = 0;
            revision = 0u;

            // The file is opened outside the try blocks, so a failure to open propagates to the
            // caller instead of returning false.
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            // The drawing stays disabled for the whole read; the finally block enables it again
            // whether reading succeeds or fails.
            drawing.IsEnabled = false;
            FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString(428063088), path) });
            try
            {
                try
                {
                    // When the header does not match, no section is read at all and AssignTools
                    // runs against the freshly reset workbook.
                    string header = reader.ReadString();
                    if (header == StringDecoder.DecryptString(428063089))
                    {
                        VersionName = reader.ReadString();
                        // Version is the version name with one substring replaced, parsed as an
                        // unsigned integer. If any character outside 0-9 remains, uint.Parse
                        // throws FormatException, which the general catch logs and reports as a
                        // failed load.
                        Version = uint.Parse(VersionName.Replace(StringDecoder.DecodeText(1401822872), StringDecoder.DecodeString2(417595552)));
                        // Header order: version name, creation date, modification date, author,
                        // description; WriteFile writes these fields in the same order.
                        createdAt = DateTime.FromBinary(reader.ReadInt64());
                        modifiedAt = DateTime.FromBinary(reader.ReadInt64());
                        author = reader.ReadString();
                        description = reader.ReadString();
                        // Each section is a key string followed by its payload, and the loop ends
                        // at the terminator key. A key with no branch here reads no payload, so
                        // the next string read is taken as the next key.
                        string key = reader.ReadString();
                        while (key != StringDecoder.DecodeString3(1596659711))
                        {
                            if (key == StringDecoder.ResolveCachedString(1265196669))
                            {
                                // The stored revision is 64-bit; the cast keeps only its low 32
                                // bits.
                                revision = (uint)reader.ReadInt64();
                            }
                            else if (key == StringDecoder.DecodeString4(978986690))
                            {
                                // The unit must be applied at once because sections read later
                                // build geometry with the shared scale that ApplyUnit sets.
                                unit = (TORVITRO.GraphicsUnit)reader.ReadInt32();
                                ApplyUnit();
                            }
                            else if (key == StringDecoder.DecodeString2(417595685))
                            {
                                macroFile = reader.ReadString();
                            }
                            else if (key == StringDecoder.DecodeString3(1596659708))
                            {
                                profileName = reader.ReadString();
                            }
                            else if (key == StringDecoder.DecryptString4(1188681041))
                            {
                                // A file saved in drawing mode raises DrawingModeSelected. A
                                // panel-mode file is accepted only when CodeChecker's check
                                // passes, in which case the panel builders are refreshed and the
                                // drawing is invalidated.
                                drawingMode = reader.ReadBoolean();
                                if (drawingMode)
                                {
                                    if (DrawingModeSelected != null)
                                        DrawingModeSelected(this, EventArgs.Empty);
                                }
                                else if (CodeChecker.Instance.ValidateRuleFive())
                                {
                                    if (PanelModeSelected != null)
                                    {
                                        PanelModeSelected(this, EventArgs.Empty);
                                        panels.InvalidateStyle();
                                        panels.InvalidateMessage(StringExtensions2.GetParent(path));
                                        drawing.InvalidateContent();
                                        drawing.Invalidate();
                                    }
                                }
                                else
                                {
                                    // Rejection path: the document falls back to drawing mode, is
                                    // reset, the user is told and the refusal is logged, and
                                    // throwing EndOfStreamException leaves the key loop with
                                    // result already false.
                                    IsDrawingMode = true;
                                    drawing.Invalidate();
                                    Reset(true);
                                    MessageBox.Show(DocumentManager.Instance.Translate(StringDecoder.DecryptString(428063092)), StringDecoder.DecryptString(428063138), MessageBoxButton.OK, MessageBoxImage.Hand);
                                    FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986593) });
                                    result = false;
                                    throw new EndOfStreamException();
                                }
                                // Progress wiring: layers added to the active model get a Loaded
                                // handler and sheets added to the workbook get an item-added
                                // handler, both feeding UpdateProgress. The handlers are attached
                                // only when this mode section is present.
                                ActiveModel.Parts.AddChangedHandler(new ItemsChangedHandler(OnLayerAdded));
                                ActiveWorkbook.AddItemChangedHandler(new StateChangeEventHandler(OnSheetAdded));
                            }
                            else if (key == StringDecoder.ResolveCachedString(1265196658))
                            {
                                // Count sections add up, so a file with more than one count
                                // section is measured against their sum.
                                totalRecords += reader.ReadInt32();
                            }
                            else if (key == StringDecoder.DecodeString4(978986620))
                            {
                                drawing.DefaultFormat = this;
                                // The drawing reads its own payload from the shared reader,
                                // leaving the stream at the next key; UpdateProgress counts the
                                // section as one record.
                                drawing.Load(reader, this);
                                UpdateProgress();
                                ControlHelpers.Initialize();
                            }
                            else if (key == StringDecoder.DecodeString2(417595764))
                            {
                                // Sheets are cleared and re-attached before reading so the loaded
                                // sheets replace the defaults Reset created instead of adding to
                                // them.
                                toolpaths.ClearSheets();
                                toolpaths.Sheets2().SetDocument(this);
                                toolpaths.Load(reader, this);
                                // Setting loadedRecords to the total marks loading progress
                                // complete once the workbook section has been read.
                                loadedRecords = totalRecords;
                                UpdateProgress();
                                drawing.InvalidateMessage(StringExtensions2.GetParent(path));
                            }
                            else if (key == StringDecoder.DecodeString3(1596659709))
                            {
                                panels.DefaultFormat = this;
                                if (panels != null)
                                {
                                    // Panel section; it is read only when the mode section has
                                    // already switched the document to panels.
                                    panels.Read(reader, this);
                                    ControlHelpers.Initialize();
                                }
                            }
                            else if (key == StringDecoder.DecryptString4(1188681040))
                            {
                                elements.ClearSheets();
                                elements.Sheets2().SetDocument(this);
                                // Element sheets are cleared, re-attached and read as the toolpath
                                // sheets are, and progress is again marked complete.
                                elements.ReadFrom(reader, this);
                                loadedRecords = totalRecords;
                                UpdateProgress();
                                panels.InvalidateMessage(StringExtensions2.GetParent(path));
                            }
                            else if (key == StringDecoder.DecodeString(1390533541))
                            {
                                // Only settings whose names are not yet in the global collection
                                // are added; existing ones win.
                                ReadSettings(reader);
                            }
                            else if (key == StringDecoder.DecodeString2(417595767))
                            {
                                ReadCacheEntries(reader);
                            }
                            else if (key == StringDecoder.DecryptString(428063094))
                            {
                                // The library read here is kept in a local so that AssignTools can
                                // match sheets against it after the whole loop has finished.
                                library = ReadToolLibrary(reader);
                                RegisterTools(library);
                            }
                            else if (key == StringDecoder.ResolveCachedString(1265196659))
                            {
                                // These sections copy values from the file straight into the
                                // global property bag, overwriting the application's current
                                // settings, not just this document's.
                                PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823104), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecryptString2(920046788))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533543), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecodeString3(1596659659))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046791), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecodeText(1401823107))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139956), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecodeString4(978986595))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063093), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecryptString3(871139958))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823128), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecryptString4(1188681043))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533542), reader.ReadBoolean());
                            }
                            else if (key == StringDecoder.DecodeString(1390533540))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046790), reader.ReadBoolean());
                            }
                            else if (key == StringDecoder.DecodeString2(417595766))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139952), reader.ReadBoolean());
                            }
                            else if (key == StringDecoder.DecryptString(428063095))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063082), reader.ReadBoolean());
                            }
                            else if (key == StringDecoder.ResolveCachedString(1265196656))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823105), reader.ReadDouble());
                            }
                            else if (key == StringDecoder.DecryptString2(920046692))
                            {
                                PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533557), reader.ReadInt32());
                            }
                            else if (key == StringDecoder.DecodeString3(1596659710))
                            {
                                // The camera goes into the live viewer when one is attached;
                                // otherwise it is parked in savedCamera, which SavedCamera exposes
                                // for later use.
                                if (viewer != null && viewer.Camera != null)
                                {
                                    viewer.Camera.Load(reader);
                                }
                                else
                                {
                                    savedCamera = new CameraController2(null);
                                    savedCamera.Load(reader);
                                }
                            }
                            else if (key == StringDecoder.DecodeText(1401823111))
                            {
                                sheetOffset = reader.ReadDouble();
                            }
                            else if (key == StringDecoder.DecodeString4(978986594))
                            {
                                workDirectory = reader.ReadString();
                            }
                            else if (key == StringDecoder.DecryptString3(871139957))
                            {
                                // A different file version is rejected only in certain pairs.
                                // Supported 15 or 17 reject files of version 16 or 18, so
                                // supported 15 with file 17 loads. Supported 18 rejects every
                                // other version.
                                int fileVersion = reader.ReadInt32();
                                if (supportedVersion != fileVersion)
                                {
                                    bool incompatible = false;
                                    if (supportedVersion == 15 && (fileVersion == 16 || fileVersion == 18))
                                        incompatible = true;
                                    if (supportedVersion == 18)
                                        incompatible = true;
                                    if (supportedVersion == 17 && (fileVersion == 16 || fileVersion == 18))
                                        incompatible = true;
                                    if (incompatible)
                                    {
                                        // Rejection resets the document, shows a message and
                                        // leaves the loop by throwing EndOfStreamException with
                                        // result already false.
                                        drawing.Invalidate();
                                        Reset(true);
                                        MessageBox.Show(DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046785)), StringDecoder.DecryptString2(920046784), MessageBoxButton.OK, MessageBoxImage.Hand);
                                        result = false;
                                        throw new EndOfStreamException();
                                    }
                                }
                            }
                            // The next key is read after every branch; a stream that ends here
                            // throws EndOfStreamException, which ends loading without marking it
                            // failed.
                            key = reader.ReadString();
                        }
                    }
                    // Runs only when the try body finishes without an exception: after the
                    // terminator key, or at once after a header mismatch.
                    AssignTools(library);
                }
                catch (EndOfStreamException)
                {
                }
                catch (Exception ex)
                {
                    // Any other failure is logged by message only and marks the load as failed;
                    // content read before the failure stays in the builders.
                    FileLogger.Write(new object[] { ex.Message });
                    result = false;
                }
            }
            finally
            {
                reader.Close();
                stream.Close();
                // The static version is restored to the application's own before any later code
                // can observe the file's value.
                VersionName = appVersionName;
                Version = uint.Parse(VersionName.Replace(StringDecoder.DecryptString(428062870), StringDecoder.DecodeString4(978986909)));
                drawing.InvalidateContent();
                drawing.Invalidate();
                if (panels != null)
                {
                    panels.InvalidateContent();
                    panels.Invalidate();
                }
                drawing.IsEnabled = true;
                // isNew is briefly set true here and cleared at the end of Load, once the
                // post-load steps have run.
                isNew = true;
                isLoading = false;
            }

            // Post-load steps run after the file is closed: unit, selection and cell state are
            // reset, the progress handlers are detached, and the active item and sheet are
            // re-activated so the views rebuild.
            ActiveModel.Unit = unit;
            ActiveWorkbook.Unit(unit);
            ActiveModel.ClearSelection();
            ActiveWorkbook.ResetCells();
            DetachProgressHandlers();
            ActiveModel.ActivateItem(ActiveModel.ActiveChild);
            ActiveWorkbook.SetActiveSheet(ActiveWorkbook.ActiveSheet());
            // Updates are resumed around OnLoaded and suspended again right after it, so only the
            // loaded notification runs with updates on.
            ActiveModel.ResumeUpdates();
            ActiveModel.OnLoaded();
            ActiveModel.SuspendUpdates();
            // A positive offset is applied once to every sheet of the active workbook and then
            // zeroed, so a later save writes 0 unless it is set again.
            if (sheetOffset > 0.0)
            {
                foreach (OperationList sheet in ActiveWorkbook.Sheets2())
                    sheet.Offset(sheetOffset);
                sheetOffset = 0.0;
            }

            // The log shows the TimeSpan components separately, so 75.3 seconds appears as 1
            // minute, 15 seconds and 300 milliseconds.
            TimeSpan elapsed = DateTime.Now - start;
            FileLogger.Write(new object[]
            {
                string.Concat(new object[]
                {
                    StringDecoder.DecodeString2(417595721), elapsed.Minutes,
                    StringDecoder.DecodeText(1401822905), elapsed.Seconds,
                    StringDecoder.DecodeString2(417595644), elapsed.Milliseconds
                })
            });
            isNew = false;
            // Going through the property clears the dirty flags of every builder, so a freshly
            // loaded document reports no changes.
            IsModified = false;
            return result;
        }

        /// <summary>
        /// Returns false when the write failed (the error is logged).
        /// </summary>
        private bool WriteFile(string path)
        {
            // modifiedAt is stamped before writing, so the file and the document's own property
            // both carry the moment the save started.
            DateTime start = DateTime.Now;
            bool written = true;
            modifiedAt = start;
            if (drawingMode)
                drawing.InvalidateMessage(StringExtensions2.GetParent(path));
            else
                panels.InvalidateMessage(StringExtensions2.GetParent(path));

            try
            {
                // FileMode.Create truncates an existing file, so a failed write can leave a
                // partial file behind.
                FileStream stream = new FileStream(path, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(stream);
                FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString4(1188681042), path) });

                try
                {
                    // The header mirrors what Load reads: header marker, version name, creation
                    // date, modification date, author, description; keyed values follow.
                    writer.Write(StringDecoder.DecryptString4(1188681045));
                    writer.Write(appVersionName);
                    writer.Write(createdAt.ToBinary());
                    writer.Write(modifiedAt.ToBinary());
                    writer.Write(author);
                    writer.Write(description);
                    // Each named helper receives a key and a value of the matching type; Load's
                    // key loop dispatches on such keys.
                    BinaryExtensions.WriteNamedLong(writer, StringDecoder.DecodeText(1401823129), revision);
                    BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428063196), (int)unit);
                    BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString2(417595685), macroFile);
                    BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString(1390533537), profileName);
                    BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681041), drawingMode);
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871139723), sheetOffset);
                    BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString4(978986594), workDirectory);

                    // The drawing counts as empty when drawing mode is active and the workbook has
                    // no sheets, or exactly one sheet with no operations; a drawing with two empty
                    // sheets is not empty.
                    bool emptyDrawing = ActiveModel == drawing
                        && (ActiveWorkbook.Sheets2().Count == 0
                            || (ActiveWorkbook.Sheets2().Count == 1 && ActiveWorkbook.Sheets2()[0].Count == 0));
                    if (emptyDrawing)
                        BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595720), 14);
                    else
                        BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeText(1401823130), formatVersion);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecodeText(1401823131), ex.Message) });
                }

                // Each section has its own try, so a failing section is logged and the sections
                // after it are still written; written stays true, and the stream may hold a
                // partial section.
                try
                {
                    writer.Write(StringDecoder.DecodeString3(1596659696));
                    WriteSettings(writer);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString4(1188681044), ex.Message) });
                }

                try
                {
                    writer.Write(StringDecoder.DecodeString3(1596659697));
                    WriteToolLibrary(writer);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString4(1188681047), ex.Message) });
                }

                try
                {
                    writer.Write(StringDecoder.DecodeString3(1596659698));
                    WriteCacheEntries(writer);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString4(1188681046), ex.Message) });
                }

                // The record count stored here is the active model's child count plus the active
                // workbook's cell count.
                BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659699), ActiveModel.TotalChildCount() + ActiveWorkbook.TotalCellCount());

                try
                {
                    writer.Write(StringDecoder.ResolveCachedString(1265196736));
                    // The drawing and toolpath sections are always written, even in panel mode.
                    drawing.Save(writer);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString(428063083), ex.Message) });
                }

                try
                {
                    writer.Write(StringDecoder.DecryptString3(871139722));
                    toolpaths.Save(writer);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecodeString4(978986592), ex.Message) });
                }

                // The panel and element sections are written only in panel mode, matching Load,
                // which reads panels only after switching to that mode.
                if (panels != null && !drawingMode)
                {
                    try
                    {
                        writer.Write(StringDecoder.DecodeString3(1596659709));
                        panels.Write(writer);
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Write(new object[] { string.Concat(StringDecoder.DecryptString2(920046787), ex.Message) });
                    }
                }

                if (elements != null && !drawingMode)
                {
                    try
                    {
                        writer.Write(StringDecoder.DecryptString(428063080));
                        elements.WriteTo(writer);
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Write(new object[] { string.Concat(StringDecoder.DecodeString2(417595723), ex.Message) });
                    }
                }

                try
                {
                    // Global property-bag values are written with the same fallbacks used here, so
                    // a missing setting still writes a value such as 297.0 or 210.0.
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986599), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986599), 0.0));
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428063090), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063090), 0.0));
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986623), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986623), 0.0));
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428063081), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063081), 297.0));
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986595), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986595), 210.0));
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428063086), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063086), 10.0));
                    BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986598), PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986598), true));
                    BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401823119), PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeText(1401823119), true));
                    BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659700), PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659700), true));
                    BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString2(920046786), PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString2(920046846), false));
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196656), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196656), 9.0));
                    BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString3(871139721), PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString3(871139721), 0));
                    // The camera section appears only when a viewer with a camera is attached.
                    if (viewer != null && viewer.Camera != null)
                    {
                        writer.Write(StringDecoder.DecryptString2(920046750));
                        viewer.Camera.Save(writer);
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { StringDecoder.DecryptString3(871139720) + ex.Message });
                }

                // The terminator key ends Load's key loop; without it Load would stop only at the
                // end of the stream.
                writer.Write(StringDecoder.DecryptString2(920046971));
                writer.Close();
                stream.Close();
                if (drawingMode)
                    drawing.Invalidate();
                else
                    panels.Invalidate();
            }
            catch (Exception ex)
            {
                FileLogger.Write(new object[] { ex.Message });
                // Only failures outside the per-section try blocks, such as opening or closing the
                // file, mark the write as failed.
                written = false;
            }

            TimeSpan elapsed = DateTime.Now - start;
            FileLogger.Write(new object[]
            {
                string.Concat(new object[]
                {
                    StringDecoder.DecodeString2(417595722), elapsed.Minutes,
                    StringDecoder.DecodeText(1401822905), elapsed.Seconds,
                    StringDecoder.DecodeString2(417595644), elapsed.Milliseconds
                })
            });
            return written;
        }

        /// <summary>
        /// Save adopts the path and, once the file is written, clears the new and modified flags.
        /// SaveCopy writes the same content but leaves the file name and flags unchanged.
        /// </summary>
        public void Save(string path)
        {
            // The path is adopted before writing, so it stays the document's file name even when
            // the write fails.
            fileName = path;
            if (!WriteFile(path))
                return;
            isNew = false;
            IsModified = false;
        }

        public void SaveCopy(string path)
        {
            WriteFile(path);
        }

        /// <summary>
        /// Settings read from the file are merged into the global collection by name: new names are
        /// added and logged, and same-named existing entries are kept unchanged.
        /// </summary>
        private void ReadSettings(BinaryReader reader)
        {
            SettingsCollection settings = new SettingsCollection();
            settings.ReadItems(reader);
            foreach (ScriptSession item in settings)
            {
                ScriptSession existing = SettingsCollection.Instance.FindByName(item.Name());
                if (existing == null)
                {
                    SettingsCollection.Instance.Add(item);
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.ResolveCachedString(1265196657), item.Name(), StringDecoder.DecodeString(1390533200)) });
                }
            }
        }

        private void WriteSettings(BinaryWriter writer)
        {
            // Collects only the settings referenced by operations in the active workbook, each at
            // most once, so the file carries what its operations need and nothing more.
            SettingsCollection used = new SettingsCollection();
            if (ActiveWorkbook != null)
            {
                foreach (OperationList sheet in ActiveWorkbook.Sheets2())
                {
                    foreach (ShapeElement operation in sheet)
                    {
                        // Each operation can name two settings entries, and both names are
                        // resolved against the global collection; a name with no match is skipped.
                        if (operation.ClearIslands() != null)
                        {
                            ScriptSession first = SettingsCollection.Instance.FindByName(operation.ClearIslands());
                            if (first != null && !used.Contains(first))
                                used.Add(first);
                        }
                        if (operation.ClearBosses() != null)
                        {
                            ScriptSession second = SettingsCollection.Instance.FindByName(operation.ClearBosses());
                            if (second != null && !used.Contains(second))
                                used.Add(second);
                        }
                    }
                }
            }
            used.WriteItems(writer);
        }

        /// <summary>
        /// New cache entries are added to the global store hidden. An entry whose name exists with
        /// a different value is queued once per name, and the user decides on each queued conflict
        /// in a comparison dialog.
        /// </summary>
        private void ReadCacheEntries(BinaryReader reader)
        {
            CacheStore loaded = new CacheStore();
            CacheStore conflicts = new CacheStore();
            loaded.ReadEntries(reader);
            foreach (CoolingProfile entry in loaded)
            {
                CoolingProfile existing = CacheStore.Instance.FindByKey(entry.Name);
                if (existing == null)
                {
                    CacheStore.Instance.Add(entry);
                    entry.Visible = false;
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.DecodeString3(1596659701), entry.Name, StringDecoder.DecryptString(428062961)) });
                }
                else if (!existing.ValueEquals(entry) && conflicts.FindByKey(entry.Name) == null)
                {
                    conflicts.Add(entry);
                }
            }

            if (conflicts.Count > 0)
            {
                foreach (CoolingProfile entry in conflicts)
                {
                    CompareWindow window = new CompareWindow(entry, CacheStore.Instance.FindByKey(entry.Name), entry.Name);
                    window.Title = DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659702)).Replace(StringDecoder.DecodeString3(1596659404), entry.Name);
                    // Only an accepted dialog replaces the global entry, which then becomes
                    // visible; a declined or closed dialog keeps the existing entry.
                    if (window.ShowDialog() == true)
                    {
                        entry.Visible = true;
                        CacheStore.Instance.SetByKey(entry.Name, entry);
                    }
                }
            }
        }

        private void WriteCacheEntries(BinaryWriter writer)
        {
            // Collects the tool holder of each sheet in the active workbook, at most once per
            // name, and writes only those.
            CacheStore used = new CacheStore();
            if (ActiveWorkbook != null)
            {
                foreach (OperationList sheet in ActiveWorkbook.Sheets2())
                {
                    if (sheet.ToolHolder() != null && used.FindByKey(sheet.ToolHolder().Name) == null)
                        used.Add(sheet.ToolHolder());
                }
            }
            used.WriteEntries(writer);
        }

        private ToolLibrary ReadToolLibrary(BinaryReader reader)
        {
            ToolLibrary library = new ToolLibrary();
            library.ReadFrom(reader);
            return library;
        }

        /// <summary>
        /// Tools are grouped by their notes in the global entity list: a missing group is created
        /// holding the tool, and a tool whose program name is not yet in its group is added. Each
        /// added tool is marked inactive, and duplicates are skipped.
        /// </summary>
        private void RegisterTools(ToolLibrary library)
        {
            foreach (ToolOperation tool in library)
            {
                if (EntityList.Instance.FindByName(tool.GetNotes()) == null)
                {
                    ToolLibrary group = new ToolLibrary();
                    group.SetDescription(tool.GetNotes());
                    EntityList.Instance.Add(group);
                    group.Add(tool);
                    tool.SetIsActive(false);
                }
                else if (EntityList.Instance.FindByName(tool.GetNotes()).FindByName(tool.GetProgramName()) == null)
                {
                    tool.SetIsActive(false);
                    EntityList.Instance.FindByName(tool.GetNotes()).Add(tool);
                }
            }
        }

        /// <summary>
        /// Each sheet without a tool gets one in three tries: first a tool from the file's library
        /// whose notes equal the sheet's page name and whose program name equals its tool key, then
        /// the same match in a fixed global group, then a fixed default tool.
        /// </summary>
        private void AssignTools(ToolLibrary library)
        {
            foreach (OperationList sheet in ActiveWorkbook.Sheets2())
            {
                // The library is null when the file had no tool section, and then only the global
                // fallbacks are used.
                if (sheet.Tool() == null && library != null)
                {
                    foreach (ToolOperation tool in library)
                    {
                        if (tool.GetNotes() == sheet.PageName() && tool.GetProgramName() == sheet.ToolKey())
                        {
                            sheet.Tool(tool);
                            break;
                        }
                    }
                }
                if (sheet.Tool() == null)
                {
                    foreach (ToolOperation tool in EntityList.Instance.FindByName(StringDecoder.DecryptString3(871140242)))
                    {
                        if (tool.GetNotes() == sheet.PageName() && tool.GetProgramName() == sheet.ToolKey())
                        {
                            sheet.Tool(tool);
                            break;
                        }
                    }
                }
                if (sheet.Tool() == null)
                    sheet.Tool(EntityList.Instance.FindByName(StringDecoder.DecryptString4(1188681552)).FindByName(StringDecoder.DecryptString4(1188681475)));
            }
        }

        /// <summary>
        /// Writes one tool per sheet, in sheet order. Each tool's notes are set to its sheet's page
        /// name, and that is the value AssignTools matches on when the file is loaded again.
        /// </summary>
        private void WriteToolLibrary(BinaryWriter writer)
        {
            ToolLibrary tools = new ToolLibrary();
            if (ActiveWorkbook != null)
            {
                foreach (OperationList sheet in ActiveWorkbook.Sheets2())
                {
                    tools.Add(sheet.Tool());
                    sheet.Tool().SetNotes(sheet.PageName());
                }
            }
            tools.WriteTo(writer);
        }

        /// <summary>
        /// Undoes the progress wiring attached in Load, so that editing after the load no longer
        /// advances the load counters.
        /// </summary>
        private void DetachProgressHandlers()
        {
            foreach (Layer3 layer in ActiveModel.Parts)
                layer.Loaded -= new EventHandler(OnLayerLoaded);
            foreach (OperationList sheet in ActiveWorkbook.Sheets2())
                sheet.RemoveItemAddedHandler(new PageLoadedEventHandler(OnOperationAdded));
            ActiveModel.Parts.RemoveChangedHandler(new ItemsChangedHandler(OnLayerAdded));
            ActiveWorkbook.AddItemRemovedHandler(new StateChangeEventHandler(OnSheetAdded));
        }

        private void OnOperationAdded(object sender, PageLoadedEventArgs e)
        {
            UpdateProgress();
        }

        private void OnLayerLoaded(object sender, EventArgs e)
        {
            UpdateProgress();
        }

        /// <summary>
        /// Each new sheet gets a handler so that every operation added to it while loading advances
        /// progress.
        /// </summary>
        private void OnSheetAdded(object sender, StateChangeEventArgs e)
        {
            ((OperationList)e.Payload).AddItemAddedHandler(new PageLoadedEventHandler(OnOperationAdded));
        }

        /// <summary>
        /// Each new layer gets a Loaded handler, so one finished layer counts as one progress
        /// record.
        /// </summary>
        private void OnLayerAdded(object sender, Layer3 layer)
        {
            layer.Loaded += new EventHandler(OnLayerLoaded);
        }

        /// <summary>
        /// Advances the loaded count and shows a percentage only every so often: once every 0.1 %
        /// of the total, or at completion. Example: with totalRecords 5000 the threshold is 5, so
        /// five ticks are skipped and the sixth shows a message; record 1000 shows 20.
        /// </summary>
        private void UpdateProgress()
        {
            loadedRecords++;
            double done = loadedRecords;
            double total = totalRecords;
            // Exact completion always shows a message, computed as 100.
            if (loadedRecords == totalRecords)
            {
                int percent = (int)(done / total * 100.0);
                ActiveModel.InvalidateMessage(string.Concat(percent.ToString(), StringDecoder.DecryptString2(920046681)));
                return;
            }
            // Ticks are also skipped near the end (fewer than 0.1 % left) and whenever
            // totalRecords is 0, because the left side is then negative.
            if (totalRecords - loadedRecords < totalRecords * 0.001 || progressStep < totalRecords * 0.001)
            {
                progressStep++;
                return;
            }
            int current = (int)(done / total * 100.0);
            ActiveModel.InvalidateMessage(string.Concat(current.ToString(), StringDecoder.DecodeString(1390533528)));
            progressStep = 0;
        }

        public virtual int[] GetDisplayOrder()
        {
            // The editor shows only property index 1 in the default view.
            return new int[] { 1 };
        }

        public virtual int[] GetExtendedOrder()
        {
            return new int[0];
        }

        public bool IsDirectory(int index)
        {
            // Index 2 is the work directory and is marked as a directory for the editor; no index
            // is treated as a file.
            return index == 2;
        }

        public bool IsFile(int index)
        {
            return false;
        }

        /// <summary>
        /// Applies an edited value by index and always reports success. Indices 5 and 6 (the dates)
        /// and unknown indices are ignored.
        /// </summary>
        public virtual bool SetProperty(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        // The unit arrives as an array whose first element is the chosen
                        // translated unit name; the name is matched against the translated
                        // millimetre and inch names, and Unit is set only when it actually
                        // changes.
                        string selected = (string)((Array)value).GetValue(0);
                        TORVITRO.GraphicsUnit newUnit = Unit;
                        if (selected == DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Millimeter.ToString()))
                            newUnit = TORVITRO.GraphicsUnit.Millimeter;
                        if (selected == DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Inch.ToString()))
                            newUnit = TORVITRO.GraphicsUnit.Inch;
                        if (newUnit != Unit)
                            Unit = newUnit;
                        break;
                    }
                case 1:
                    // Offsets from 0 up to but not including 90 are accepted: 45 is stored, while
                    // 90 or -1 leave the old value.
                    if (ValueConverter.ToDouble(value, 0.0) >= 0.0 && ValueConverter.ToDouble(value, 0.0) < 90.0)
                        sheetOffset = ValueConverter.ToDouble(value, 0.0);
                    break;
                case 2:
                    workDirectory = (string)value;
                    break;
                case 3:
                    author = (string)value;
                    break;
                case 4:
                    description = (string)value;
                    break;
            }
            return true;
        }

        public virtual object GetPropertyValue(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        // The unit value is a three-element array: the current unit's translated
                        // name first, then the two selectable options.
                        string[] units = new string[3];
                        units[0] = DocumentManager.Instance.Translate(Unit.ToString());
                        units[1] = DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Millimeter.ToString());
                        units[2] = DocumentManager.Instance.Translate(TORVITRO.GraphicsUnit.Inch.ToString());
                        return units;
                    }
                case 1:
                    return sheetOffset;
                case 2:
                    return workDirectory;
                case 3:
                    return author;
                case 4:
                    return description;
                case 5:
                    return createdAt;
                case 6:
                    return modifiedAt;
                default:
                    return null;
            }
        }

        public virtual string GetPropertyName(int index)
        {
            // Names are looked up by the same indices as values; any other index returns a fixed
            // fallback name.
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString3(1596659703);
                case 1:
                    return StringDecoder.DecodeString4(978986758);
                case 2:
                    return StringDecoder.DecryptString4(1188681033);
                case 3:
                    return StringDecoder.DecodeString2(417595725);
                case 4:
                    return StringDecoder.ResolveCachedString(1265196662);
                case 5:
                    return StringDecoder.DecodeString3(1596659688);
                case 6:
                    return StringDecoder.DecodeString4(978986597);
                default:
                    return StringDecoder.DecryptString4(1188681552);
            }
        }

        public virtual int GetPropertyCount()
        {
            // Matches indices 0 through 6 used by GetPropertyValue and GetPropertyName.
            return 7;
        }

        public virtual bool CanEdit()
        {
            return false;
        }

        public virtual System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }
    }
}
