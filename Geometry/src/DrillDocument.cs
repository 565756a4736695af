using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The document of the main window: the 2-D drawing (the header, a LayoutState) with its
    /// machining pages (the body, a CamPathBuilder), and for the 3-D editions the model
    /// (an AssimpModel) with its pages (a LayoutPanel). It holds the file name, the unit, the
    /// draft (drawing) or model mode, the G-code output file and folder, and the modified, new and
    /// busy flags, and it reads and writes the whole job as one file. This is Document2 of the
    /// workbook version (Document2.cs, left out) with version A's parts in place of that
    /// version's drawing, toolpath, panel and element builders.
    /// VersionNumber is the format of the file being read; otherwise the program's own.
    /// </summary>
    public class DrillDocument : ItemNode
    {
        /// <summary>
        /// The newest file format the readers know: RouteConnector2 reads files of format 2007
        /// on in the new way, and every other reader's switch lies below it.
        /// </summary>
        private const uint CurrentVersion = 2007u;

        public static uint VersionNumber = CurrentVersion;

        private bool modified;
        private LayoutState header;
        private CamPathBuilder body;
        private AssimpModel panelBuilder;
        private LayoutPanel elementBuilder;
        private ViewportController viewSettings;
        private ViewportBase savedView;
        private int formatVersion;
        private bool isActive;
        private Point3D origin;
        private char xAxisLetter;
        private char yAxisLetter;
        private char zAxisLetter;
        private ProcessingMode plane;
        private bool absoluteMode;
        private bool isNew;
        private string fileName;
        private string outputFile;
        private string outputFolder;
        private string postCommand;
        private string defaultFont;
        private double defaultSize;
        private DateTime createdAt;
        private DateTime modifiedAt;
        private TORVITRO.GraphicsUnit unit;
        private bool drawingMode;
        private bool isLoading;

        private EventHandler alternateActivated;
        private EventHandler panelModeSelected;

        /// <summary>
        /// formatVersion is the edition the window runs as; Load checks a file's edition against
        /// it.
        /// </summary>
        public DrillDocument(int formatVersion)
        {
            this.formatVersion = formatVersion;
            modified = false;
            isActive = true;
            origin = new Point3D(0.0, 0.0, 0.0);
            xAxisLetter = 'X';
            yAxisLetter = 'Y';
            zAxisLetter = 'Z';
            plane = ProcessingMode.PlaneXY;
            absoluteMode = true;
            isNew = true;
            fileName = string.Empty;
            outputFile = string.Empty;
            outputFolder = AppPaths.GetDocumentsFolder();
            defaultFont = string.Empty;
            createdAt = DateTime.Now;
            modifiedAt = createdAt;
            unit = TORVITRO.GraphicsUnit.Millimeter;
            drawingMode = true;
        }

        // Parts

        /// <summary>
        /// The drawing. Its groups belong to this document from here on, as groups read later do.
        /// </summary>
        public void SetHeader(LayoutState value)
        {
            header = value;
            if (header == null)
                return;
            foreach (ElementGroup group in header.GetGroups())
                group.SetDocument(this);
            header.AddChangedHandler(new EventHandler(OnPartChanged));
        }

        public LayoutState GetHeader()
        {
            return header;
        }

        public void SetBody(CamPathBuilder value)
        {
            body = value;
            // CamPathBuilder has members of its own under the page manager's names, so the pages
            // are reached through PageManager, as the window does.
            if (body != null)
                ((PageManager)body).GetPages().SetContext(this);
        }

        public void SetPanelBuilder(AssimpModel value)
        {
            panelBuilder = value;
            if (panelBuilder != null)
                panelBuilder.AddChangedHandler(new EventHandler(OnPartChanged));
        }

        public void SetElementBuilder(LayoutPanel value)
        {
            elementBuilder = value;
            if (elementBuilder != null)
                elementBuilder.GetPages().SetContext(this);
        }

        /// <summary>
        /// The view the saved view of a file is read into when it is there.
        /// </summary>
        public void SetViewSettings(ViewportController value)
        {
            viewSettings = value;
        }

        /// <summary>
        /// The document shown: the drawing in draft mode, the model otherwise.
        /// </summary>
        public LayoutBase GetCurrentPage()
        {
            if (drawingMode)
                return header;
            return panelBuilder;
        }

        /// <summary>
        /// The machining pages of the document shown.
        /// </summary>
        public PageManager GetCurrentBody()
        {
            if (drawingMode)
                return body;
            return elementBuilder;
        }

        /// <summary>
        /// The drawing that is printed and exported.
        /// </summary>
        public LayoutBase GetDrawing()
        {
            return header;
        }

        /// <summary>
        /// A view read from the last file while no view was there to take it; the window applies
        /// it once its view exists.
        /// </summary>
        public ViewportBase GetSavedView()
        {
            return savedView;
        }

        public ViewportBase GetActiveItem()
        {
            return savedView;
        }

        // Mode

        /// <summary>
        /// True while the document is the 2-D drawing (draft) rather than the 3-D model.
        /// </summary>
        public bool IsDraft()
        {
            return drawingMode;
        }

        public bool GetDraft()
        {
            return drawingMode;
        }

        public bool HasDrawing()
        {
            return drawingMode;
        }

        public bool IsEmpty()
        {
            return drawingMode;
        }

        public bool IsDraftMode()
        {
            return drawingMode;
        }

        /// <summary>
        /// True for the 3-D model: its heights are the model's own, not offsets from the stock
        /// top.
        /// </summary>
        public bool GetIsAlternate()
        {
            return !drawingMode;
        }

        /// <summary>
        /// Switching to draft mode raises AlternateActivated, whose handler binds the drawing;
        /// otherwise the panel-mode event is raised, whose handler shows the model, as
        /// Document2.IsDrawingMode does.
        /// </summary>
        public void SetDraftMode(bool value)
        {
            drawingMode = value;
            if (drawingMode && alternateActivated != null)
            {
                alternateActivated(this, EventArgs.Empty);
                return;
            }
            if (panelModeSelected != null)
                panelModeSelected(this, EventArgs.Empty);
        }

        public void SetKeepLayout(bool value)
        {
            SetDraftMode(value);
        }

        public void SetEditable(bool value)
        {
            SetDraftMode(value);
        }

        public void Refresh(bool value)
        {
            SetDraftMode(value);
        }

        public void AddAlternateActivatedHandler(EventHandler handler)
        {
            alternateActivated += handler;
        }

        /// <summary>
        /// The window hands its model-mode handler in here, next to the draft-mode one, as it
        /// subscribes Document2's PanelModeSelected.
        /// </summary>
        public void RemoveAlternateActivatedHandler(EventHandler handler)
        {
            panelModeSelected += handler;
        }

        // Flags

        /// <summary>
        /// The document counts as modified if its own flag or a part's flag is set; the drawing
        /// and the model set the own flag through their changed events. The pages of the model
        /// are consulted only when present.
        /// </summary>
        public bool IsModified()
        {
            bool result = modified;
            if (body != null)
                result |= ((PageManager)body).GetDirty();
            if (elementBuilder != null)
                result |= elementBuilder.GetDirty();
            return result;
        }

        /// <summary>
        /// Pushes the same value to every part, so clearing it here clears them all.
        /// </summary>
        public void SetModified(bool value)
        {
            modified = value;
            if (header != null)
                header.SetModified(value);
            if (body != null)
                ((PageManager)body).SetDirty(value);
            if (panelBuilder != null)
                panelBuilder.SetModified(value);
            if (elementBuilder != null)
                elementBuilder.SetDirty(value);
        }

        private void OnPartChanged(object sender, EventArgs e)
        {
            modified = true;
        }

        /// <summary>
        /// A new document has no file yet, so saving it asks for a path.
        /// </summary>
        public void SetIsNew(bool value)
        {
            isNew = value;
        }

        public bool IsUntitled()
        {
            return isNew;
        }

        public bool GetIsClean()
        {
            return isNew;
        }

        /// <summary>
        /// Set while the document is loaded or rebuilt; the window then adds rows without
        /// selecting them.
        /// </summary>
        public bool GetIsBusy()
        {
            return isLoading;
        }

        public void SetSuspended(bool value)
        {
            isLoading = value;
        }

        public void SetNew(bool value)
        {
            isNew = value;
        }

        public void SetInitialized(bool value)
        {
            isNew = value;
        }

        public void SetActiveState(bool value)
        {
            isActive = value;
        }

        /// <summary>
        /// The edition the window runs as.
        /// </summary>
        public void SetMaxItems(int value)
        {
            formatVersion = value;
        }

        // Unit

        public TORVITRO.GraphicsUnit GetUnit()
        {
            return unit;
        }

        public TORVITRO.GraphicsUnit Unit()
        {
            return unit;
        }

        public TORVITRO.GraphicsUnit GetUnits()
        {
            return unit;
        }

        public TORVITRO.GraphicsUnit GetLengthUnit()
        {
            return unit;
        }

        public void SetUnit(TORVITRO.GraphicsUnit value)
        {
            unit = value;
            ApplyUnit();
        }

        public bool GetIsMetric()
        {
            return unit == TORVITRO.GraphicsUnit.Millimeter;
        }

        /// <summary>
        /// Whether the image dialog measures in millimetres.
        /// </summary>
        public bool GetImageSettings()
        {
            return unit == TORVITRO.GraphicsUnit.Millimeter;
        }

        /// <summary>
        /// The shared lengths follow the unit. Only text, dimension and label shapes are
        /// invalidated, as they depend on it.
        /// </summary>
        private void ApplyUnit()
        {
            if (unit == TORVITRO.GraphicsUnit.Millimeter)
                CurveMath.UseMillimeters();
            if (unit == TORVITRO.GraphicsUnit.Inch)
                CurveMath.UseInches();
            if (GetCurrentBody() != null)
                GetCurrentBody().SetUnit(unit);
            if (GetCurrentPage() == null)
                return;
            GetCurrentPage().SetUnit(unit);
            foreach (ElementGroup group in GetCurrentPage().GetGroups())
            {
                foreach (Shape2 shape in group)
                {
                    ShapeKind kind = shape.Layout();
                    if (kind == ShapeKind.Text || kind == ShapeKind.Dimension || kind == ShapeKind.Label)
                        shape.Invalidate();
                }
            }
        }

        // Machine settings the G-code generator reads

        public char GetAxisX()
        {
            return xAxisLetter;
        }

        public char GetAxisY()
        {
            return yAxisLetter;
        }

        public char GetAxisZ()
        {
            return zAxisLetter;
        }

        /// <summary>
        /// The point the machine moves to before and after the job.
        /// </summary>
        public Point3D GetOrigin()
        {
            return origin;
        }

        public ProcessingMode GetMeasureMode()
        {
            return plane;
        }

        /// <summary>
        /// Absolute (true) or incremental coordinates.
        /// </summary>
        public bool GetIsEditable()
        {
            return absoluteMode;
        }

        /// <summary>
        /// The command run on the written G-code file; null when there is none.
        /// </summary>
        public string GetMaterialName()
        {
            return postCommand;
        }

        // Paths

        public string GetFilePath()
        {
            return fileName;
        }

        public string FilePath()
        {
            return fileName;
        }

        public string GetProjectPath()
        {
            return fileName;
        }

        public string GetTitle()
        {
            return fileName;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public void SetFileName(string value)
        {
            fileName = value;
        }

        /// <summary>
        /// The G-code file last written for this document.
        /// </summary>
        public string GetOutputPath()
        {
            return outputFile;
        }

        public string GetScriptPath()
        {
            return outputFile;
        }

        public string GetDescription()
        {
            return outputFile;
        }

        public void SetDescription(string value)
        {
            outputFile = value;
        }

        /// <summary>
        /// The folder the G-code files of this document go to.
        /// </summary>
        public string GetOutputDirectory()
        {
            return outputFolder;
        }

        public string GetAuthor()
        {
            return outputFolder;
        }

        public void SetAuthor(string value)
        {
            outputFolder = value;
        }

        public void SetDefaultPath(string value)
        {
            outputFolder = value;
        }

        public void SetDefaultFont(string value)
        {
            defaultFont = value;
        }

        public void SetDefaultSize(double value)
        {
            defaultSize = value;
        }

        // Reset

        /// <summary>
        /// Groups and pages are removed from the front until none remain; the drawing and the
        /// model are each left with a default layer and the page lists with a default page, as
        /// the window reads index 0 of them after a reset or a switch of the shown document
        /// (ShowLayoutDialog, LoadFile, the 3-D open commands). A switch of the shown document
        /// passes refresh false and a load true; both are read that way afterwards. The emptied
        /// document is unmodified, so the save question of a later new drawing (the start's, when
        /// the edition has bound the drawing before) asks only about real edits.
        /// </summary>
        public void ResetDocument(bool refresh)
        {
            savedView = null;
            if (header != null)
                header.ResetLayers();
            if (panelBuilder != null)
                panelBuilder.ResetLayers();
            // Pages are removed one at a time from index 0 because RemovePageByName changes the
            // collection.
            if (body != null)
            {
                PageManager pages = body;
                while (pages.GetPages().Count > 0)
                    pages.RemovePageByName(pages.GetPages()[0].Name());
                pages.GetPages().SetContext(this);
                pages.EnsureSelectedPage();
            }
            if (elementBuilder != null)
            {
                while (elementBuilder.GetPages().Count > 0)
                    elementBuilder.RemovePageByName(elementBuilder.GetPages()[0].Name());
                elementBuilder.GetPages().SetContext(this);
                elementBuilder.EnsureSelectedPage();
            }
            if (GetCurrentPage() != null)
                GetCurrentPage().SetUnit(unit);
            if (GetCurrentBody() != null)
                GetCurrentBody().SetUnit(unit);
            SetModified(false);
        }

        // Files

        public bool Load(string path, int supportedVersion)
        {
            isLoading = true;
            bool result = true;
            DateTime start = DateTime.Now;
            fileName = path;
            if (body != null)
                ((PageManager)body).GetPages().SetContext(this);
            if (elementBuilder != null)
                elementBuilder.GetPages().SetContext(this);
            // The reset runs after the parts are bound to this document, so the default layer and
            // page it creates belong here.
            ResetDocument(true);

            // The stream is opened before the try, so a missing or locked file throws straight to
            // the caller, and none of the cleanup in the finally block runs.
            FileStream stream = new FileStream(path, FileMode.Open);
            BinaryReader reader = new BinaryReader(stream);
            Logger.Write(new object[] { path });
            try
            {
                try
                {
                    // The header and the tagged records of Document2's files: a key string, then
                    // a payload whose layout depends on the key, up to the terminator key. Every
                    // key WriteFile emits has a branch here. The file's format is the format while
                    // it is read; the finally block puts the program's own back.
                    if (reader.ReadString() == StringDecoder.DecryptString(428063089))
                    {
                        VersionNumber = uint.Parse(reader.ReadString().Replace(StringDecoder.DecodeText(1401822872), StringDecoder.DecodeString2(417595552)));
                        createdAt = DateTime.FromBinary(reader.ReadInt64());
                        modifiedAt = DateTime.FromBinary(reader.ReadInt64());
                        outputFolder = reader.ReadString();
                        outputFile = reader.ReadString();
                        string key = reader.ReadString();
                        while (key != StringDecoder.DecodeString3(1596659711))
                        {
                            if (key == StringDecoder.DecodeString4(978986690))
                            {
                                unit = (TORVITRO.GraphicsUnit)reader.ReadInt32();
                                ApplyUnit();
                            }
                            else if (key == StringDecoder.DecodeString2(417595685))
                            {
                                postCommand = reader.ReadString();
                                if (postCommand.Length == 0)
                                    postCommand = null;
                            }
                            else if (key == StringDecoder.DecryptString4(1188681041))
                            {
                                // Model mode is accepted only when CodeChecker allows it. Otherwise
                                // the document goes back to draft mode, is reset, a message is
                                // shown, and loading stops with a false result.
                                if (reader.ReadBoolean())
                                {
                                    SetDraftMode(true);
                                }
                                else if (CodeChecker.Instance.ValidateRuleFive())
                                {
                                    SetDraftMode(false);
                                }
                                else
                                {
                                    SetDraftMode(true);
                                    ResetDocument(true);
                                    MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(428063092)), StringDecoder.DecryptString(428063138), MessageBoxButton.OK, MessageBoxImage.Hand);
                                    result = false;
                                    throw new EndOfStreamException();
                                }
                            }
                            else if (key == StringDecoder.DecodeText(1401823111))
                            {
                                defaultSize = reader.ReadDouble();
                            }
                            else if (key == StringDecoder.DecodeString4(978986594))
                            {
                                defaultFont = reader.ReadString();
                            }
                            else if (key == StringDecoder.DecryptString3(871139957))
                            {
                                // Only a mismatch between the file's edition and
                                // supportedVersion is examined. A mismatch fails only for the
                                // combinations listed: 15 with 16 or 18, 17 with 16 or 18, and
                                // any file when 18 is supported.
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
                                        ResetDocument(true);
                                        MessageBox.Show(Localizer.ResourceLookup.Translate(StringDecoder.DecryptString2(920046785)), StringDecoder.DecryptString2(920046784), MessageBoxButton.OK, MessageBoxImage.Hand);
                                        result = false;
                                        throw new EndOfStreamException();
                                    }
                                }
                            }
                            else if (key == StringDecoder.DecodeString4(978986620))
                            {
                                header.Load(reader, this);
                            }
                            else if (key == StringDecoder.DecodeString2(417595764))
                            {
                                body.ReadState(reader, this);
                            }
                            else if (key == StringDecoder.DecodeString3(1596659709))
                            {
                                // The model and its pages are there only in files saved in model
                                // mode, after the mode record that builds them.
                                panelBuilder.ReadData(reader, this);
                            }
                            else if (key == StringDecoder.DecryptString4(1188681040))
                            {
                                elementBuilder.ReadFrom(reader, this);
                            }
                            else if (key == StringDecoder.DecodeString3(1596659710))
                            {
                                // With no view there yet, the view state is kept in savedView so
                                // it can be applied later.
                                if (viewSettings != null && viewSettings.Tracker != null)
                                {
                                    viewSettings.Tracker.LoadState(reader);
                                }
                                else
                                {
                                    savedView = new PlotView(null);
                                    savedView.LoadState(reader);
                                }
                            }
                            key = reader.ReadString();
                        }
                    }
                }
                // A file that ends early loads whatever came before the cut with no error shown.
                catch (EndOfStreamException)
                {
                }
                catch (Exception ex)
                {
                    Logger.Write(new object[] { ex.Message });
                }
            }
            finally
            {
                reader.Close();
                stream.Close();
                VersionNumber = CurrentVersion;
                // isNew stays true here and is cleared at the end of the method. A load that
                // throws out of this method therefore leaves the document marked new.
                isNew = true;
                isLoading = false;
            }

            if (GetCurrentPage() != null)
            {
                GetCurrentPage().SetUnit(unit);
                GetCurrentPage().ClearSelection();
            }
            if (GetCurrentBody() != null)
            {
                GetCurrentBody().SetUnit(unit);
                GetCurrentBody().DeselectAllElements();
            }

            TimeSpan elapsed = DateTime.Now - start;
            Logger.Write(new object[] { elapsed.Minutes, ":", elapsed.Seconds, ".", elapsed.Milliseconds });
            isNew = false;
            // Clears the dirty flags that were set while content was rebuilt during loading.
            SetModified(false);
            return result;
        }

        /// <summary>
        /// Loads a file that may be broken or of another kind, as an import does; a file that
        /// cannot be opened loads nothing.
        /// </summary>
        public bool TryLoad(string path, int supportedVersion)
        {
            try
            {
                return Load(path, supportedVersion);
            }
            catch (Exception ex)
            {
                Logger.Write(new object[] { ex.Message });
                return false;
            }
        }

        /// <summary>
        /// Loads a template; the caller then marks the document new and untitled again.
        /// </summary>
        public void LoadTemplate(string path, int supportedVersion)
        {
            Load(path, supportedVersion);
        }

        private void WriteFile(string path)
        {
            DateTime start = DateTime.Now;
            modifiedAt = start;
            try
            {
                FileStream stream = new FileStream(path, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(stream);
                Logger.Write(new object[] { path });
                try
                {
                    writer.Write(StringDecoder.DecryptString(428063089));
                    writer.Write(CurrentVersion.ToString());
                    writer.Write(createdAt.ToBinary());
                    writer.Write(modifiedAt.ToBinary());
                    writer.Write(outputFolder ?? string.Empty);
                    writer.Write(outputFile ?? string.Empty);
                    BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString4(978986690), (int)unit);
                    BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString2(417595685), postCommand ?? string.Empty);
                    BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681041), drawingMode);
                    BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401823111), defaultSize);
                    BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString4(978986594), defaultFont ?? string.Empty);
                    BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString3(871139957), formatVersion);
                    writer.Write(StringDecoder.DecodeString4(978986620));
                    header.Save(writer);
                    writer.Write(StringDecoder.DecodeString2(417595764));
                    body.WriteState(writer);
                    // The model and its pages are written only in model mode. A file saved in
                    // draft mode therefore has no model.
                    if (panelBuilder != null && elementBuilder != null && !drawingMode)
                    {
                        writer.Write(StringDecoder.DecodeString3(1596659709));
                        panelBuilder.WriteData(writer);
                        writer.Write(StringDecoder.DecryptString4(1188681040));
                        elementBuilder.WriteTo(writer);
                    }
                    if (viewSettings != null && viewSettings.Tracker != null)
                    {
                        writer.Write(StringDecoder.DecodeString3(1596659710));
                        viewSettings.Tracker.SaveState(writer);
                    }
                    // The terminator key that ends the record loop in Load; it is written last.
                    writer.Write(StringDecoder.DecodeString3(1596659711));
                }
                catch (Exception ex)
                {
                    Logger.Write(new object[] { ex.Message });
                }
                writer.Close();
                stream.Close();
            }
            catch (Exception ex)
            {
                Logger.Write(new object[] { ex.Message });
            }
            TimeSpan elapsed = DateTime.Now - start;
            Logger.Write(new object[] { elapsed.Minutes, ":", elapsed.Seconds, ".", elapsed.Milliseconds });
        }

        /// <summary>
        /// Saves under the path, which the document adopts, and clears the new and modified
        /// flags.
        /// </summary>
        public void SetPath(string path)
        {
            fileName = path;
            WriteFile(path);
            isNew = false;
            SetModified(false);
        }

        /// <summary>
        /// Writes the same content under another path, leaving the file name and flags as they
        /// are.
        /// </summary>
        public void ExportTo(string path)
        {
            WriteFile(path);
        }

        // The options the document shows in the property list

        /// <summary>
        /// Index 1 accepts only sizes in [0, 90); values outside that range are ignored, and the
        /// method still returns true. Index 0 changes the unit only when the chosen text matches
        /// a translated unit name.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        string selected = (string)((Array)value).GetValue(0);
                        TORVITRO.GraphicsUnit newUnit = unit;
                        if (selected == Localizer.ResourceLookup.Translate(TORVITRO.GraphicsUnit.Millimeter.ToString()))
                            newUnit = TORVITRO.GraphicsUnit.Millimeter;
                        if (selected == Localizer.ResourceLookup.Translate(TORVITRO.GraphicsUnit.Inch.ToString()))
                            newUnit = TORVITRO.GraphicsUnit.Inch;
                        if (newUnit != unit)
                            SetUnit(newUnit);
                        break;
                    }
                case 1:
                    if (ValueConverter.ToDouble(value, 0.0) >= 0.0 && ValueConverter.ToDouble(value, 0.0) < 90.0)
                        defaultSize = ValueConverter.ToDouble(value, 0.0);
                    break;
                case 2:
                    defaultFont = (string)value;
                    break;
                case 3:
                    outputFolder = (string)value;
                    break;
                case 4:
                    outputFile = (string)value;
                    break;
            }
            return true;
        }

        object IFontProvider.GetValue(int index)
        {
            switch (index)
            {
                // The first entry is the current unit and the rest are the choices, so the current
                // unit appears twice.
                case 0:
                    {
                        string[] units = new string[3];
                        units[0] = Localizer.ResourceLookup.Translate(unit.ToString());
                        units[1] = Localizer.ResourceLookup.Translate(TORVITRO.GraphicsUnit.Millimeter.ToString());
                        units[2] = Localizer.ResourceLookup.Translate(TORVITRO.GraphicsUnit.Inch.ToString());
                        return units;
                    }
                case 1:
                    return defaultSize;
                case 2:
                    return defaultFont;
                case 3:
                    return outputFolder;
                case 4:
                    return outputFile;
                case 5:
                    return createdAt;
                case 6:
                    return modifiedAt;
                default:
                    return null;
            }
        }

        string IFontProvider.GetLabel(int index)
        {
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

        /// <summary>
        /// Must match the indexes handled in GetValue and GetLabel: 0 to 6.
        /// </summary>
        int IFontProvider.GetCount()
        {
            return 7;
        }

        bool IFontProvider.IsModified()
        {
            return false;
        }

        FontFamily IFontProvider.GetFontFamily(int index)
        {
            return null;
        }

        int[] IFontProvider.GetIndexList()
        {
            return new int[] { 1 };
        }

        int[] IFontProvider.FormatHelper()
        {
            return new int[0];
        }
    }
}
