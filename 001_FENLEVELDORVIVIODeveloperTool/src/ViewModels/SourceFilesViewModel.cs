/*
 * Manages the lists of sample input files and report files shown to the user. Both lists are
 * filled from the current schema and rebuilt when LoadSchema runs. Add and delete commands only
 * broadcast prompt messages; the dialogs' replies arrive as messages registered in the constructor
 * and do the actual work. Report changes are applied to both OutputFiles and the schema's
 * ReportObjects. Input file deletions remove the group here and the matching source objects from
 * the schema. Both kinds of change then broadcast a "...Modified" message.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Input;
using System.Windows.Xps.Packaging;

using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
  public class SourceFilesViewModel : SchemaViewModelBase
  {
    private ICommand m_addFileCommand;
    private ICommand m_deleteFileCommand;
    private ICommand m_addReportCommand;
    private ICommand m_deleteReportCommand;
    private ICommand m_viewReportCommnad;
    private ICommand m_createFeatureKeyCommand;

    public SourceFilesViewModel()
    {
      // Each group may stand for several schema source objects, for example one per spreadsheet
      // tab.
      SourceFiles = new ObservableCollection<IInputFileGroup>(
        IOManager.InputFileGroupFactory.Create(MainModel.Instance.Schema.SourceObjects));

      OutputFiles = new ObservableCollection<ReportObject>(MainModel.Instance.Schema.ReportObjects);
      OutputFileTypes = ReportFileTypeItem.All;

      App.Messenger.Register<string>(
        "AddSampleInputFile",
        AddInputFile);
      App.Messenger.Register<IInputFileGroup>(
        "ConfirmDeleteInputFile",
        DeleteFile);
      App.Messenger.Register(
        "InputFileChanged",
        () => App.Messenger.NotifyColleagues("SourceObjectsModified", this.SourceFiles));

      App.Messenger.Register<string>(
        "AddOutputFile",
        AddOutputFile);
      App.Messenger.Register<ReportObject>(
        "ConfirmDeleteOutputFile",
        DeleteOutputFile);
      App.Messenger.Register<InputFile>(
        "InputFileSampleUpdated",
        UpdateSampleFilePath);
    }

    public ObservableCollection<IInputFileGroup> SourceFiles { get; private set; }
    public ObservableCollection<ReportObject> OutputFiles { get; private set; }
    public IList<ReportFileTypeItem> OutputFileTypes { get; private set; }

    public ICommand AddFileCommand
    {
      get
      {
        return m_addFileCommand ??
          (m_addFileCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptForInputFile")));
      }
    }

    public ICommand DeleteFileCommand
    {
      get
      {
        return m_deleteFileCommand ??
          (m_deleteFileCommand = new RelayCommand<IInputFileGroup>(
            f => App.Messenger.NotifyColleagues("PromptToDeleteInputFile", f)));
      }
    }

    public ICommand AddReportFile
    {
      get
      {
        return m_addReportCommand ??
          (m_addReportCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptForReportFile")));
      }
    }

    public ICommand DeleteReportCommand
    {
      get
      {
        return m_deleteReportCommand ??
          (m_deleteReportCommand = new RelayCommand<ReportObject>(
            o => App.Messenger.NotifyColleagues("PromptToDeleteReportFile", o)));
      }
    }

    public ICommand ViewReportCommand
    {
      get
      {
        return m_viewReportCommnad ??
          (m_viewReportCommnad = new RelayCommand<ReportObject>(ViewReport));
      }
    }

    public ICommand CreateFeatureKeyCommand
    {
      get
      {
        return m_createFeatureKeyCommand ??
          (m_createFeatureKeyCommand = new RelayCommand<ReportObject>(CreateFeatureKey));
      }
    }

    protected override void LoadSchema()
    {
      // ReplaceAll keeps the same collection instances, so bindings made in the constructor stay
      // attached.
      SourceFiles.ReplaceAll(IOManager.InputFileGroupFactory.Create(MainModel.Instance.Schema.SourceObjects));
      OutputFiles.ReplaceAll(MainModel.Instance.Schema.ReportObjects);
    }

    private void ViewReport(
      ReportObject report)
    {
      try
      {
        XpsDocument document = DORVIVIOHost.Instance.DocumentWriter.ToXpsDocument(report);
        App.Messenger.NotifyColleagues("ShowReport", document);
      }
      catch (InvalidOperationException exception)
      {
        // Only InvalidOperationException is handled. When it wraps an inner error, that error's
        // message is added to the report; any other exception propagates.
        if (exception.InnerException != null)
        {
          App.ReportError(string.Format(
            "Unable to read the report template. {0}.",
            exception.InnerException.Message));
        }
        else
        {
          App.ReportError("Unable to read the report template.");
        }
      }
    }

    private void CreateFeatureKey(
      ReportObject report)
    {
      report.FeatureKey = Guid.NewGuid().ToString();
      // Removing and reinserting at the same index makes the observable collection raise change
      // events, so the view redraws the item with its new key.
      var index = OutputFiles.IndexOf(report);
      OutputFiles.Remove(report);
      OutputFiles.Insert(index, report);
    }

    private void AddInputFile(
      string fileName)
    {
      try
      {
        IInputFileGroup group = IOManager.InputFileGroupFactory.Create(fileName);

        // A file that yields no input files is silently ignored. A group is added only when at
        // least one file was produced.
        if (group.Files.Count > 0)
        {
          // Only the displayed collection is changed here; the schema's source objects are not
          // touched.
          App.BusyManager.Run(() => SourceFiles.Add(group));
          App.Messenger.NotifyColleagues(
            "SourceObjectsModified",
            SourceFiles);
        }
      }
      catch (FileNotFoundException)
      {
        App.ReportError("File not found.");
      }
      catch (IOException ex)
      {
        App.ReportError(string.Format(
          "Unable to open file.\r\n\r\n{0}.",
          ex.Message));
      }
      catch (UnauthorizedAccessException)
      {
        App.ReportError("Unable to open file. The file may be write protected, or your account does not have permission to access the file.");
      }
      catch (ExcelFormatException)
      {
        App.ReportError("The selected file is not a valid Excel file.");
      }
    }

    private void AddOutputFile(
      string fileName)
    {
      App.BusyManager.Run(() =>
      {
        ReportObject report = IOManager.ReportObjectFactory.Read(fileName);
        // A null result from Read means nothing is added. The modified message is still sent
        // either way.
        if (report != null)
        {
          OutputFiles.Add(report);
          MainModel.Instance.Schema.ReportObjects.Add(report);
        }
      });
      
      App.Messenger.NotifyColleagues("ReportObjectsModified");
    }

    private void DeleteFile(
      IInputFileGroup fileGroup)
    {
      SourceFiles.Remove(fileGroup);
      List<SourceObject> sourceObjects = new List<SourceObject>();

      // Tabbed files have one source object per tab, tagged with the group tag, the tab delimiter
      // and the tab name. Removing the delimiter and tab name gives back the group tag, so every
      // tab's object matches.
      if (fileGroup.HasTabs)
      {
        sourceObjects.AddRange(
          MainModel.Instance.Schema.SourceObjects.Where(o =>
            o.Tag.Replace(SourceFileInfo.ExcelTabTagDelimiter + o.FileInfo.ExcelTabName, "") == fileGroup.Tag));
      }
      else
      {
        sourceObjects.AddRange(
          MainModel.Instance.Schema.SourceObjects.Where(o => o.Tag == fileGroup.Tag));
      }

      // Matches are collected into a list first, so the schema collection is not changed while it
      // is being enumerated.
      sourceObjects.ForEach(o => MainModel.Instance.Schema.SourceObjects.Remove(o));

      App.Messenger.NotifyColleagues(
        "SourceObjectsModified",
        SourceFiles);
    }

    private void DeleteOutputFile(
      ReportObject report)
    {
      OutputFiles.Remove(report);
      MainModel.Instance.Schema.ReportObjects.Remove(report);
      App.Messenger.NotifyColleagues("ReportObjectsModified");
    }

    private void UpdateSampleFilePath(
      InputFile file)
    {
      // Finds the group whose tag starts the file's source-object tag. Single requires exactly one
      // such group and throws otherwise.
      IInputFileGroup fileGroup = SourceFiles.Single(g => file.MySourceObject.Tag.StartsWith(g.Tag));
      InputFile target = fileGroup.Files.Single(x => x.MySourceObject == file.MySourceObject);

      // Both the group and the matching file entry take the new path.
      fileGroup.FullPath = file.FullPath;
      target.FullPath = file.FullPath;
    }
  }
}
