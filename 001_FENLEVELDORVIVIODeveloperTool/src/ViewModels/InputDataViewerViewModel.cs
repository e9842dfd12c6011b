/*
 * Backs a WPF view for inspecting and editing the input files of the current schema. Each
 * non-placeholder source object is wrapped as an InputFile. The active file's sample is read into
 * the shared TableData, and the user sets delimiters, column labels and data elements against it.
 * Changing the active file triggers the rest in turn: the sample is loaded, the delimiter choice
 * is synced, the element editor is rebuilt and the status rows are recomputed. Other view models
 * talk to this one only through App.Messenger broadcasts. Saved elements go into the source
 * object's Elements (identification) or into the schema's SourceDataObjects (analysis).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
  public class InputDataViewerViewModel : SchemaViewModelBase
  {
    /// <summary>
    /// Backing field for ActiveInputFile; stays null when the schema has no non-placeholder source
    /// objects.
    /// </summary>
    private InputFile m_activeInputFile;
    /// <summary>
    /// Backing field for ActiveInputDataElement; the constructor and setter replace null with a
    /// placeholder, so the getter never returns null once constructed.
    /// </summary>
    private InputDataElement m_activeInputDataElement = null;
    /// <summary>
    /// Holds the display name ("Comma", "Tab", "Space", "Advanced" or ""), not the delimiter text
    /// itself.
    /// </summary>
    private string            m_selectedDelimiter;
    /// <summary>
    /// Command fields are created on the first get of their property and cached afterwards.
    /// </summary>
    private ICommand          m_addColumnLabelCommand;
    private ICommand          m_deleteColumnLabelCommand;
    private ICommand          m_editDelimitersCommand;
    private ICommand          m_browseDataCommand;
    private ICommand          m_saveInputDataCommand;
    private ICommand          m_deleteInputDataCommand;
    private ICommand          m_addDataElementCommand;
    private ICommand          m_editScriptCommand;
    private ICommand          m_addElementByLocationCommand;

    /// <summary>
    /// Collections and the placeholder element are created before ActiveInputFile is assigned,
    /// because that setter loads the sample and rebuilds InputDataElements and the status rows.
    /// </summary>
    public InputDataViewerViewModel()
    {
      TableData = new DataTable();
      // Names shown in the delimiter picker; the SelectedDelimiter setter maps the first three to
      // TextDelimiter values, and "Advanced" opens the delimiter editor instead.
      Delimiters = new List<string> { "Comma", "Tab", "Space", "Advanced" };
      ActiveInputDataElement = InputDataElement.CreatePlaceholder();
      InputStatusCollection = new ObservableCollection<InputStatus>();
      InputDataElements = new ObservableCollection<InputDataElement>();
      ColumnLetters = new ObservableCollection<string>();

      // Assigning the first wrapper on the next line runs the full setter chain: sample load,
      // delimiter sync and editor rebuild.
      InputFiles = new ObservableCollection<InputFile>(MainModel.Instance.Schema.SourceObjects.Where(o => !o.FileInfo.IsPlaceholder).Select(o => new InputFile(o)));
      ActiveInputFile = InputFiles.FirstOrDefault();

      App.Messenger.Register<ObservableCollection<IInputFileGroup>>("SourceObjectsModified", InitializeSourceObjects);
      App.Messenger.Register<string>("UpdateSampleInputFile", LoadSampleFile);
      App.Messenger.Register<InputDataElement>("AddInputDataElement", LoadNewDataElement);
      // After a script edit, the status rows are re-evaluated and the sample file is identified
      // again with the new script.
      App.Messenger.Register("IdentificationScriptChanged", () =>
        {
          UpdateInputStatus();
          RunInputFileIdentification();
        });
      // The delimiter editor answers with the raw delimiter string. It is stored first, then
      // mapped back to a display name ("Advanced" for anything unrecognised), and the sample is
      // reread with it.
      App.Messenger.Register<string>("DelimitersUpdated", (s =>
        {
          ActiveInputFile.MySourceObject.FileInfo.TextDelimiter = s;
          SetSelectedDelimiter();
          LoadActiveFileSample();
        }));

      InitializeInputStatus();
    }




    #region BINDING PROPERTIES
    public IList<string> Delimiters { get; private set; }

    /// <summary>
    /// Setting a known name writes the matching TextDelimiter and rereads the sample. "Advanced"
    /// only asks for the editor, whose answer arrives later through "DelimitersUpdated". "" or any
    /// other value only stores the name and raises the notification.
    /// </summary>
    public string SelectedDelimiter
    {
      get
      {
        return m_selectedDelimiter;
      }
      set
      {
        if (m_selectedDelimiter != value)
        {
          m_selectedDelimiter = value;
          RaisePropertyChanged("SelectedDelimiter");

          switch (value)
          {
            case "Comma":
              m_activeInputFile.MySourceObject.FileInfo.TextDelimiter = ",";
              LoadActiveFileSample();
              break;
            case "Tab":
              // Tab is stored as the two-character escape text, matching the "\\t" case in
              // SetSelectedDelimiter.
              m_activeInputFile.MySourceObject.FileInfo.TextDelimiter = "\\t";
              LoadActiveFileSample();
              break;
            case "Space":
              m_activeInputFile.MySourceObject.FileInfo.TextDelimiter = " ";
              LoadActiveFileSample();
              break;
            case "Advanced":
              // The current delimiter is sent so the editor can start from it.
              App.Messenger.NotifyColleagues("DelimiterEditorRequested", ActiveInputFile.MySourceObject.FileInfo.TextDelimiter);
              break;

          }
        }
      }
    }

    public bool DelimitersEnabled
    {
      get { return (ActiveInputFile != null) && ActiveInputFile.UsesDelimiter; }
    }

    public bool HasValidSampleFile
    {
      // Checks the disk on every read; it is re-raised after each sample load or clear.
      get { return (ActiveInputFile != null) && !string.IsNullOrEmpty(ActiveInputFile.FullPath) && File.Exists(ActiveInputFile.FullPath); }
    }

    public DataTable TableData { get; private set; }

    public ObservableCollection<InputStatus> InputStatusCollection { get; private set; }

    public bool InputFileSelected
    {
      get { return ActiveInputFile != null;}
    }


    /// <summary>
    /// Non-null value: the sample is loaded, notifications are raised, then the delimiter name is
    /// synced from the file. Null: the table is cleared and the delimiter name blanked, but only if
    /// a file was active. Both branches then rebuild the element editor.
    /// </summary>
    public InputFile ActiveInputFile
    {
      get
      {
        return m_activeInputFile;
      }
      set
      {
        if (value != null)
        {
          // Reassigning the same file returns here, so the editor rebuild at the end is also
          // skipped.
          if (m_activeInputFile == value) return;
        
          m_activeInputFile = value;
          // LoadActiveFileSample also rebuilds the element editor inside its busy-manager run.
          LoadActiveFileSample();
          RaisePropertyChanged("ActiveInputFile");
          RaisePropertyChanged("InputFileSelected");
          RaisePropertyChanged("DelimitersEnabled");

          SetSelectedDelimiter();
        }
        else
        {
          if (m_activeInputFile != null)
          {
            m_activeInputFile = null;
            ClearSampleFile();
            RaisePropertyChanged("ActiveInputFile");
            RaisePropertyChanged("InputFileSelected");
            RaisePropertyChanged("DelimitersEnabled");
            // "" matches no case in the SelectedDelimiter setter, so no delimiter is written to
            // any file.
            SelectedDelimiter = "";
          }
        }

        // Also reached when value is null and no file was active, giving an editor with only the
        // placeholder.
        InitializeInputDataEditor();
      }
    }

    public ObservableCollection<InputFile> InputFiles { get; private set; }

    public ObservableCollection<string> ColumnLetters { get; private set; }

    public bool InputDataElementSelected
    {
      get { return !ActiveInputDataElement.IsPlaceholder; }
    }

    public InputDataElement ActiveInputDataElement
    {
      get
      {
        return m_activeInputDataElement;
      }
      set
      {
        // A null assignment becomes a fresh placeholder.
        if (value == null) value = InputDataElement.CreatePlaceholder();
        
        if (m_activeInputDataElement != value)
        {
          m_activeInputDataElement = value;
          // Status and highlighting are refreshed only for real elements; selecting the
          // placeholder sends no "UpdateHighlighting" message.
          if (!value.IsPlaceholder)
          {
            UpdateInputStatus();
            HighlightSelected();
          }
          RaisePropertyChanged("ActiveInputDataElement");
          RaisePropertyChanged("InputDataElementSelected");
        }
      }
    }

    public ObservableCollection<InputDataElement> InputDataElements { get; private set; }

    public ICommand AddDataElementCommand
    {
      get { return m_addDataElementCommand ?? (m_addDataElementCommand = new RelayCommand(AddDataElement)); }
    }

    public ICommand BrowseDataCommand
    {
      // Only asks another component to prompt for a file of this type; the chosen path comes back
      // through "UpdateSampleInputFile" into LoadSampleFile.
      get { return m_browseDataCommand ?? (m_browseDataCommand = new RelayCommand(delegate { App.Messenger.NotifyColleagues("PromptForSampleFile", (ActiveInputFile.MySourceObject.FileInfo.FileType)); }, (() => ActiveInputFile != null))); }
    }

    public ICommand EditScriptCommand
    {
      // The editor receives a new IdentificationScript built from the active source object; edits
      // return as "IdentificationScriptChanged".
      get { return m_editScriptCommand ?? (m_editScriptCommand = new RelayCommand(delegate { App.Messenger.NotifyColleagues("EditIdentificationScript", new IdentificationScript(m_activeInputFile.MySourceObject)); }, (() => ActiveInputFile != null))); }
    }

    public ICommand SaveInputDataCommand
    {
      get { return m_saveInputDataCommand ?? (m_saveInputDataCommand = new RelayCommand(SaveInputData)); }
    }

    public ICommand DeleteInputDataCommand
    {
      get { return m_deleteInputDataCommand ?? (m_deleteInputDataCommand = new RelayCommand(DeleteInputData)); }
    }

    public ICommand AddColumnLabelCommand
    {
      get
      {
        // The parameter is the grid's selected cells, and only the first cell counts. It is
        // enabled when that cell's text may be added, as judged by SupportsNewColumnLabel against
        // the existing labels.
        return m_addColumnLabelCommand ?? (m_addColumnLabelCommand = new RelayCommand<IList<DataGridCellInfo>>(
                                                                       (o => AddColumnLabel(o.First().GetCellText())),
                                                                       (o => (ActiveInputFile != null) && (o != null) && o.Any() && o.First().SupportsNewColumnLabel(ActiveInputFile.MySourceObject.ColumnLabels))
                                                                       ));
      }
    }

    public ICommand DeleteColumnLabelCommand
    {
      // Enabled only when the first selected cell's text equals a label already defined.
      get { return m_deleteColumnLabelCommand ?? (m_deleteColumnLabelCommand = new RelayCommand<IList<DataGridCellInfo>>(
                                                                       (o => DeleteColumnLabel(o.First().GetCellText())),
                                                                       (o => (ActiveInputFile != null) && (o != null) && o.Any() && ActiveInputFile.MySourceObject.ColumnLabels.Any(l => l == o.First().GetCellText())                        )
                                                                       ));
      }

    }

    public ICommand AddElementByLocationCommand
    {
      // The first selected cell's grid location is passed on; AddDataElementAtLocation shifts both
      // coordinates by one.
      get { return m_addElementByLocationCommand ?? (m_addElementByLocationCommand = new RelayCommand<IList<DataGridCellInfo>>(
                                                                                      (o => AddDataElementAtLocation(o.First().GetCellLocation())),
                                                                                      o => (ActiveInputFile != null) && (o != null) && o.Any()
                                                                                      )); }
    }



    public ICommand EditDelimitersCommand
    {
      // Tracks DelimitersEnabled, so it is disabled for files that do not use a delimiter or when
      // no file is active.
      get { return m_editDelimitersCommand ?? (m_editDelimitersCommand = new RelayCommand(delegate { App.Messenger.NotifyColleagues("DelimiterEditorRequested", ActiveInputFile.MySourceObject.FileInfo.TextDelimiter);}, () => DelimitersEnabled)); }
    }

    #endregion




    /// <summary>
    /// The element placeholder is reset first. The file list is then rebuilt from the current
    /// schema, and the first file is made active, which reloads the sample and the editor.
    /// </summary>
    protected override void LoadSchema()
    {
      ActiveInputDataElement = InputDataElement.CreatePlaceholder();
      InputFiles.ReplaceAll(MainModel.Instance.Schema.SourceObjects.Where(o => !o.FileInfo.IsPlaceholder).Select(o => new InputFile(o)));
      ActiveInputFile = InputFiles.FirstOrDefault();
      InitializeInputStatus();
    }



    /// <summary>
    /// Inverse of the SelectedDelimiter setter and requires a non-null active file. Known
    /// delimiters go through that setter, which writes the same TextDelimiter back and rereads the
    /// sample when the name changes.
    /// </summary>
    private void SetSelectedDelimiter()
    {
      if (m_activeInputFile.UsesDelimiter)
      {
        switch (m_activeInputFile.MySourceObject.FileInfo.TextDelimiter)
        {
          case ",":
            SelectedDelimiter = "Comma";
            break;
          case "\\t":
            SelectedDelimiter = "Tab";
            break;
          case " ":
            SelectedDelimiter = "Space";
            break;
          // The field is set directly so the setter's "Advanced" case does not open the delimiter
          // editor again.
          default:
            m_selectedDelimiter = "Advanced";  // uses different Delimiter that is not in the list
            RaisePropertyChanged("SelectedDelimiter");
            break;
        }
      }
      else
      {
        // Files that use no delimiter show an empty selection.
        SelectedDelimiter = "";
      }

    }

    /// <summary>
    /// Handles "SourceObjectsModified" by flattening all groups into one list and making the first
    /// file active.
    /// </summary>
    private void InitializeSourceObjects(ObservableCollection<IInputFileGroup> files)
    {
      InputFiles.ReplaceAll(files.SelectMany(g => g.Files.Where(f => !f.MySourceObject.FileInfo.IsPlaceholder)));  // skip the placeholders here
      ActiveInputFile = InputFiles.FirstOrDefault();
      // Raised here too because the ActiveInputFile setter returns early, without syncing the
      // delimiter, when the first file is unchanged.
      RaisePropertyChanged("SelectedDelimiter");
    }

    /// <summary>
    /// The four rows are recreated on each call, then evaluated against the active file.
    /// </summary>
    private void InitializeInputStatus()
    {
      InputStatusCollection.Clear();
      InputStatusCollection.Add(new InputStatus { SourceType = InputStatus.StatusSourceType.ColumnLabels, Label = "Column Labels Defined", Description = "Column Labels identify the location of the Column Label Row in the Input file. The data mining process is able to scan the Input file and read in the Input Data Elements by Column Name, irrespective of absolute column or row positions.\r\n\r\n Note: The Column Labels must be present on the same row in the Input file. The order in which Column Labels are defined is not important."});
      InputStatusCollection.Add(new InputStatus { SourceType = InputStatus.StatusSourceType.InputDataElementsId, Label = "Identification Data Elements",  Description = "Identification Data Elements identify Input files. Each Input file must also have one or more Input Identification Data Elements and a Logical Script that enable automatic detection of the Input file."});
      InputStatusCollection.Add(new InputStatus { SourceType = InputStatus.StatusSourceType.InputIdScript, Label = "Identification Script", Description = "The Identification Script identifies an input file by performing conditional logic on the Input Identification Data Elements. Each input file must define an Identification Script with logic containing \"Schema.Identify(true);\"." });
      InputStatusCollection.Add(new InputStatus { SourceType = InputStatus.StatusSourceType.InputDataElementsLogic, Label = "Analysis Data Elements", Description = "Analysis Data Elements are data fields scanned from the Input file and referenced by the Logical Scripts to perform the data analysis process." });
      UpdateInputStatus();
    }

    private void UpdateInputStatus()
    {
      // Each row tests the active file, which may be null, and records its own error state.
      InputStatusCollection.ToList().ForEach(s => s.TestForError(ActiveInputFile));
      RaisePropertyChanged("InputStatusCollection");
    }

    /// <summary>
    /// Builds the editor list. It holds the placeholder, the file's identification elements
    /// (IsInputId true) and the schema's analysis elements whose SourceTag equals the file's Tag.
    /// Each entry gets separate copies: OldValue keeps the stored tag for locating the original on
    /// save, and NewValue is what gets edited.
    /// </summary>
    private void InitializeInputDataEditor(string selected = "")
    {
      InputDataElements.Clear();
      InputDataElements.Add(InputDataElement.CreatePlaceholder());
      if (ActiveInputFile != null)
      {
        InputDataElements.AddRange(ActiveInputFile.MySourceObject.Elements.Select(e => new InputDataElement {OldValue = e.Copy(), NewValue = e.Copy(), WasInputId = true, IsInputId = true}));
        InputDataElements.AddRange(MainModel.Instance.Schema.SourceDataObjects.Where(o => o.SourceTag == ActiveInputFile.MySourceObject.Tag).Select(o => new InputDataElement { OldValue = o.Copy(), NewValue = o.Copy(), WasInputId = false, IsInputId = false}));

        // The property gets a new sorted collection (the placeholder is sorted with the rest),
        // which is why "InputDataElements" is raised afterwards.
        InputDataElements = new ObservableCollection<InputDataElement>(InputDataElements.OrderBy(i => i.Name));
        // With no name given, the first item after sorting is selected. A name that is no longer
        // present gives null, which the setter turns into a placeholder.
        ActiveInputDataElement = string.IsNullOrEmpty(selected) ? InputDataElements.FirstOrDefault() : InputDataElements.FirstOrDefault(o => o.Name == selected);
        RaisePropertyChanged("InputDataElements");
        // Only a real element is validated here; the returned result is discarded.
        if (!ActiveInputDataElement.IsPlaceholder) ActiveInputDataElement.IsInputDataValid();
      }

      // The status rows are rebuilt after every editor rebuild, including when no file is active.
      InitializeInputStatus();
    }



    private void LoadSampleFile(string fileName)
    {
      // Load for all "within the same input group", but not for all in the workbench 
      var tagRoot = ActiveInputFile.GetTagRoot();
      // Files share a group when their tag roots match; the chosen sample is applied to all of
      // them.
      var sameGroupInputFiles = InputFiles.Where(f => f.GetTagRoot() == tagRoot);
      // For workbooks, every group member's TabName must name a sheet. For example, tabs "A","B"
      // against sheets "A","C" intersect to 1, not 2, so the file is rejected.
      if (IOManager.SourceFileReader.IsExcelFile(fileName) && (sameGroupInputFiles.Select(f => f.TabName).Intersect(IOManager.SourceFileReader.GetExcelSheets(fileName)).Count() != sameGroupInputFiles.Count()))
      {
        App.Messenger.NotifyColleagues("SampleFileSheetNotFound", sameGroupInputFiles.Select(f => f.TabName));
        // Only the active file's path is blanked; the other group members keep their previous
        // paths.
        ActiveInputFile.FullPath = "";
        ClearSampleFile();
        return;
      }
      
      FENLEVEL.DORVIVIO.Framework.Logging.Log.Instance.WriteInfo("Sample file loaded... Select source object from model.");
      // ToList is needed because ForEach exists on List, not on the lazy query.
      sameGroupInputFiles.ToList().ForEach(f => f.FullPath = fileName);
      App.Messenger.NotifyColleagues("InputFileSampleUpdated", ActiveInputFile);
      LoadActiveFileSample();
      RunInputFileIdentification(fileName);
    }

    private void RunInputFileIdentification()
    {
      if (ActiveInputFile != null && !string.IsNullOrEmpty(ActiveInputFile.FullPath)) 
      {
        RunInputFileIdentification(ActiveInputFile.FullPath);
      }
    }

    /// <summary>
    /// IsValid is three-state: null when no script is defined, true when any identified match has
    /// the active file's Tag, and false when nothing matches or only other files do.
    /// </summary>
    private void RunInputFileIdentification(string fileName)
    {
      if (!string.IsNullOrEmpty(ActiveInputFile.MySourceObject.Script))
      {
        var result = IOManager.SchemaEngine.IdentifySourceFile(fileName);

        if (result.Any())
        {
          if (result.Any(m => m.Tag == ActiveInputFile.MySourceObject.Tag))
          {
            Log.Instance.WriteInfo($"{fileName} successfully identified as input file \"{ActiveInputFile.MySourceObject}\".");
            ActiveInputFile.IsValid = true;
          }
          else
          {
            Log.Instance.WriteError($"Input file identification error. {fileName} does not match input file \"{ActiveInputFile.MySourceObject}\".");
            ActiveInputFile.IsValid = false;
          }
        }
        else
        {
          Log.Instance.WriteError($"Input file identification error. {fileName} does not match input file \"{ActiveInputFile.MySourceObject}\".");
          ActiveInputFile.IsValid = false;
        }
      }
      else
      {
        ActiveInputFile.IsValid = null;
      }
    }

    private void LoadActiveFileSample()
    {
      // Reads into the existing TableData. Column letters and the editor are refreshed even
      // without a sample path; the letters then come only from fixed-location elements.
      App.BusyManager.Run(() =>
        {
          if (ActiveInputFile != null && !string.IsNullOrEmpty(ActiveInputFile.FullPath))
          {
            IOManager.SourceFileReader.Read(ActiveInputFile.FullPath, ActiveInputFile.MySourceObject.FileInfo, TableData);
            App.Messenger.NotifyColleagues("RefreshDataViewer");
            RaisePropertyChanged("HasValidSampleFile");
          }

          UpdateColumnLetters();
          InitializeInputDataEditor();
        });
    }

    private void ClearSampleFile()
    {
      // The same DataTable instance is emptied rather than replaced, so every holder of TableData
      // sees the cleared table.
      TableData.Clear();
      TableData.Columns.Clear();
      TableData.Rows.Clear();
      UpdateColumnLetters();

      App.Messenger.NotifyColleagues("RefreshDataViewer");
      RaisePropertyChanged("HasValidSampleFile");
    }



    private void SaveInputData()
    {

      // IsInputDataValid gates the whole save; nothing is written when it fails.
      if (!ActiveInputDataElement.IsInputDataValid()) return;  // do not save if the input is not valid

      //  (1) Test for Invalid scan direction
      var direction = ScanDirection.None;
      // Left takes precedence when both scan flags are set.
      if (ActiveInputDataElement.IsScanLeft)
      {
        direction = ScanDirection.Left;
      }
      else if (ActiveInputDataElement.IsScanUp)
      {
        direction = ScanDirection.Up;
      }

      if (direction != ScanDirection.None)
      {
        var location = new DataMiner.CellLocation((int)ActiveInputDataElement.RowIndex, (int)ActiveInputDataElement.ColumnIndex);
        // When AdjustIndices reports false for this row, column and offset, the element is
        // rejected with a log entry and message box, and the schema is not changed.
        if (!DataMiner.AdjustIndices(direction, (int)ActiveInputDataElement.DataOffset, location))
        {
          Log.Instance.WriteError($"Check metadata positional information for \"{ActiveInputDataElement.Name}\" ({DataMiner.GetExcelColumnName((int)ActiveInputDataElement.ColumnIndex)}:{ActiveInputDataElement.RowIndex}) - data element will not be stored");
          MessageBox.Show($"Check metadata positional information for \"{ActiveInputDataElement.Name}\" ({DataMiner.GetExcelColumnName((int)ActiveInputDataElement.ColumnIndex)}:{ActiveInputDataElement.RowIndex}) \r\n Data Element will not be stored",
            "Data Element Error", MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }
      }


      //  (2) Save 
      foreach (var obj in MainModel.Instance.Schema.SourceObjects)
      {
        // Only the source object with the active file's Tag is touched. Any identification element
        // with the old tag is removed, and the break right after Remove stops enumerating the
        // modified collection.
        if (obj.Tag == ActiveInputFile.MySourceObject.Tag)
        {
          foreach (var element in obj.Elements)
          {
            if (element.Tag == ActiveInputDataElement.OldValue.Tag)
            {
              obj.Elements.Remove(element);
              break;
            }
          }

          // Re-added only if it is still an identification element; otherwise it is added to
          // SourceDataObjects below.
          if (ActiveInputDataElement.IsInputId)
          {
            obj.Elements.Add(ActiveInputDataElement.NewValue);
          }
          break;
        }
      }

      // Both stores are searched whatever the element was before, so toggling IsInputId moves it.
      // For example, WasInputId true and IsInputId false removes it from Elements and adds it
      // here.
      foreach (var element in MainModel.Instance.Schema.SourceDataObjects)
      {
        if (element.Tag == ActiveInputDataElement.OldValue.Tag)
        {
          MainModel.Instance.Schema.SourceDataObjects.Remove(element);
          break;
        }
      }

      if (!ActiveInputDataElement.IsInputId)
      {
        MainModel.Instance.Schema.SourceDataObjects.Add(ActiveInputDataElement.NewValue);
      }

      // The rebuild reselects the saved element by its Name.
      InitializeInputDataEditor(ActiveInputDataElement.Name);
      HighlightSelected();
      UpdateInputStatus();
      RunInputFileIdentification();
    }

    private void DeleteInputData()
    {
      // The store is chosen by the current IsInputId flag. Single requires exactly one stored
      // element whose Tag equals OldName.
      if (ActiveInputDataElement.IsInputId)
      {
        var obj = MainModel.Instance.Schema.SourceObjects.Single(o => o.Tag == ActiveInputFile.MySourceObject.Tag);
        obj.Elements.Remove(obj.Elements.Single(e => e.Tag == ActiveInputDataElement.OldName));
      }
      else
      {
        MainModel.Instance.Schema.SourceDataObjects.Remove(MainModel.Instance.Schema.SourceDataObjects.Single(e => e.Tag == ActiveInputDataElement.OldName));
      }

      InitializeInputDataEditor();
      HighlightSelected();
      UpdateInputStatus();
    }



    private void HighlightSelected()
    {
      // A placeholder selection sends null, which clears the highlight.
      App.Messenger.NotifyColleagues("UpdateHighlighting", ActiveInputDataElement.IsPlaceholder ? null : ActiveInputDataElement.Name);

      if (!ActiveInputDataElement.IsPlaceholder)
      {
        // The parsed value is looked up by file Tag and element Name; an element with no data
        // object keeps its previous message.
        var dataObj = MainModel.Instance.Schema.GetSourceDataObject(ActiveInputFile.MySourceObject.Tag, ActiveInputDataElement.Name);
        if (dataObj == null) return;

        ActiveInputDataElement.MessageWindow = "Parse result: ";
        // Lists are capped at ten values. For example, 12 values show the first 10 comma-joined
        // plus "...", while exactly 10 show all of them with no ellipsis.
        if (dataObj.DataMiningInfo.IsList)
        {
          if (dataObj.ListValue.Count > 10)
          {
            ActiveInputDataElement.MessageWindow += string.Join(",", dataObj.ListValue.Take(10)) + "...";
          }
          else
          {
            ActiveInputDataElement.MessageWindow += string.Join(",", dataObj.ListValue);
          }
        }
        else
        {
          ActiveInputDataElement.MessageWindow += dataObj.SingleValue;
        }
      }
    }

    private void UpdateColumnLetters()
    {
      // Only the file's identification elements using ByFixedLocation are considered; analysis
      // elements are not.
      var maxColumn = (ActiveInputFile != null && ActiveInputFile.MySourceObject.Elements.Any(e => e.DataMiningInfo.SearchMethod == ScanMethod.ByFixedLocation))
                        ? ActiveInputFile.MySourceObject.Elements.Where(e => e.DataMiningInfo.SearchMethod == ScanMethod.ByFixedLocation).Select(e => e.DataMiningInfo.ColumnIndex).Max()
                        : 0;

      var maxIndex = (int)maxColumn;
      // For example, a 3-column table with a fixed element at column 5 gives 5 letters; zero
      // columns and no fixed elements give an empty list.
      var count = Math.Max(maxIndex, TableData.Columns.Count);
      ColumnLetters.ReplaceAll(Enumerable.Range(1, count).Select(i => DataMiner.GetColumnName(i)));
    }

    #region InputDataEditor Add/Update/Delete

    private void AddDataElement()
    {
      LoadNewDataElement(InputDataElement.CreateDefaultNew(ActiveInputFile.MySourceObject.Tag));
    }


    private void AddDataElementAtLocation(System.Drawing.Point location)
    {
      // Both coordinates are shifted from zero-based to one-based. For example, a cell at X=2, Y=0
      // passes 1 then 3.
      LoadNewDataElement(InputDataElement.CreateNewFixedLocation(ActiveInputFile.MySourceObject.Tag, location.Y + 1, location.X + 1));
    }

    /// <summary>
    /// The new element is made active but not added to InputDataElements; it appears in the list
    /// only after saving triggers a rebuild.
    /// </summary>
    private void LoadNewDataElement(InputDataElement element)
    {
      // Selecting the first item first makes the next assignment a change even if element is
      // already active, so the status update and highlighting still run.
      ActiveInputDataElement = InputDataElements.First();
      ActiveInputDataElement = element;
    }


    private void AddColumnLabel(string label)
    {
      // Blank cells are logged and ignored.
      if (String.IsNullOrEmpty(label))
      {
        Log.Instance.WriteInfo($"Column Label \"{label}\" cannot be blank.");
        return;
      }

      if (!ActiveInputFile.MySourceObject.ColumnLabels.Contains(label))
      {
        // The label is added to both the source object and the InputFile wrapper. Identification,
        // status and highlighting are then recomputed, and the column views are told to refresh.
        ActiveInputFile.MySourceObject.ColumnLabels.Add(label);
        ActiveInputFile.ColumnLabels.Add(label);
        Log.Instance.WriteInfo($"Column Label \"{label}\" was added to input file \"{ActiveInputFile.MySourceObject}\".");
        RunInputFileIdentification();
        UpdateInputStatus();
        HighlightSelected();
        App.Messenger.NotifyColleagues("UpdateInputFileColumns");
      }
      else
      {
        Log.Instance.WriteInfo($"Column Label \"{label}\" is already defined for input file \"{ActiveInputFile.MySourceObject}\".");
      }
    }

    private void DeleteColumnLabel(string label)
    {
      if (ActiveInputFile.MySourceObject.ColumnLabels.Contains(label))
      {
        // Confirmation is requested only when an element in the editor uses the label; declining
        // leaves everything unchanged.
        if (InputDataElements.Any(e => e.ColumnName == label) && !Prompter.Request<string, bool>("ConfirmDeleteColumnName", label))
        {
          return;
        }

        ActiveInputFile.MySourceObject.ColumnLabels.Remove(label);
        ActiveInputFile.ColumnLabels.Remove(label);
        // Clears the reference only on elements listed in the editor; those changes are stored
        // only when an element is saved.
        InputDataElements.Where(e => e.ColumnName == label).ToList().ForEach(e => e.ColumnName = "");
        Log.Instance.WriteInfo($"Column Label \"{label}\" was deleted from input file \"{ActiveInputFile.MySourceObject}\".");
        RunInputFileIdentification();
        UpdateInputStatus();
        HighlightSelected();
        App.Messenger.NotifyColleagues("UpdateInputFileColumns");
      }
      else
      {
        Log.Instance.WriteInfo($"Column Label \"{label}\" is not defined for input file \"{ActiveInputFile.MySourceObject}\".");
      }
    }

    #endregion

  }

}
