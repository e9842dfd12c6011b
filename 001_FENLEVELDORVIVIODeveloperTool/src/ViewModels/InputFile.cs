/*
 * Tracks input files and how ready each one is. InputStatus checks one readiness condition by
 * counting the matching items for a file and reports an error message when the count is zero.
 * InputFile wraps a SourceObject and keeps two bindable lists: the column labels, with a leading
 * empty entry, and the ColumnName items built from the non-empty labels. The ColumnName items are
 * rebuilt whenever the labels change. Static factories configure a new SourceObject for a text,
 * Excel or document file, add it to MainModel's schema and wrap it together with its path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
  public class InputStatus : Mvvm.Wpf.ObservableObject
  {
    public enum StatusSourceType { ColumnLabels, InputDataElementsId, InputIdScript, InputDataElementsLogic }

    /// <summary>
    /// Holds one message per StatusSourceType, looked up whenever a check counts zero items.
    /// </summary>
    private static IDictionary<StatusSourceType, string> s_errorMessages = new Dictionary<StatusSourceType, string>
    {
      {StatusSourceType.ColumnLabels, "Define Column Labels for the Input file."},
      {StatusSourceType.InputDataElementsId, "Define Input Data Elements for Input Identification."},
      {StatusSourceType.InputIdScript, "Define an Input Identification Script for the input file. Make sure the script compiles successfully and includes a call to Schema.Identify() interface."},
      {StatusSourceType.InputDataElementsLogic, "Define Input Data Elements for diagnostic analysis."},
    };

    public StatusSourceType SourceType { get; set; }
    public string Label { get; set; }
    public string Description { get; set; }
    public bool HasError { get; set; }
    public string Error { get; set; }
    public int Count { get; set; }

    /// <summary>
    /// Count is reset to 0 first, so a null file or an unmatched type ends as an error. Only the
    /// Count and HasError notifications are raised; Error changes silently.
    /// </summary>
    public void TestForError(InputFile file)
    {
      Count = 0;

      if(file != null)
      {
        switch(SourceType)
        {
          case StatusSourceType.ColumnLabels:
            Count = file.MySourceObject.ColumnLabels.Count();
            break;

          case StatusSourceType.InputDataElementsId:
            Count = file.MySourceObject.Elements.Count();            
            break;

          // The script counts as 1 only when it is non-empty, mentions "Schema.Identify"
          // (case-insensitive) and Compile returns no items. An empty compile result is treated as
          // success.
          case StatusSourceType.InputIdScript:
            Count = 0;
            if(!string.IsNullOrEmpty(file.MySourceObject.Script))
            {
              if(file.MySourceObject.Script.IndexOf("Schema.Identify", StringComparison.CurrentCultureIgnoreCase) >= 0)
              {
                if(!DORVIVIOHost.Instance.LogicExecutive.Compile(file.MySourceObject.Script).Any())
                {
                  Count = 1;
                }
              }
            }
            break;

          case StatusSourceType.InputDataElementsLogic:
            // Counts data objects across the whole schema whose SourceTag equals this file's tag.
            Count = (from o in MainModel.Instance.Schema.SourceDataObjects where o.SourceTag == file.MySourceObject.Tag select o).Count();
            break;
        }
      }

      bool hasError = Count == 0;
      if(hasError)
      {
        Error = s_errorMessages[SourceType];
      }
      else
      {
        Error = "No problems found.";
      }
      HasError = hasError;

      RaisePropertyChanged("Count");
      RaisePropertyChanged("HasError");
    }
  }

  public class InputFile : Mvvm.Wpf.ObservableObject
  {
    private string m_fullPath;
    private bool? m_isValid;

    #region Construction

    public InputFile(SourceObject sourceObject)
    {
      if(sourceObject == null) throw new ArgumentNullException("sourceObject");

      MySourceObject = sourceObject;

      // Union places an empty entry first and also drops duplicate labels, so an empty label in
      // the source merges into that leading entry.
      ColumnLabels = new ObservableCollection<string>(new List<string>() { "" }.Union(sourceObject.ColumnLabels));
      // Empty labels get no ColumnName item, so the leading blank entry never appears in
      // ColumnNameItems.
      ColumnNameItems = new ObservableCollection<ColumnName>(ColumnLabels.Where(l => !string.IsNullOrEmpty(l)).Select(l => new ColumnName(l, sourceObject)));

      // Any edit to ColumnLabels replaces the full ColumnName list and re-announces
      // ColumnNamesDefined, which reads that list.
      ColumnLabels.CollectionChanged += (s, e) =>
      {
        ColumnNameItems.ReplaceAll(ColumnLabels.Where(l => !string.IsNullOrEmpty(l)).Select(l => new ColumnName(l, sourceObject)));
        RaisePropertyChanged("ColumnNamesDefined");
      };
    }

    #endregion

    #region Public properties

    public SourceObject MySourceObject { get; private set; }

    public ObservableCollection<string> ColumnLabels { get; private set; }

    public ObservableCollection<ColumnName> ColumnNameItems { get; private set; }

    /// <summary>
    /// Three states: null, true or false. A notification is raised only when the value actually
    /// changes.
    /// </summary>
    public bool? IsValid
    {
      get { return m_isValid; }
      set
      {
        if(m_isValid != value)
        {
          m_isValid = value;
          RaisePropertyChanged("IsValid");
        }
      }
    }

    public string FullPath
    {
      get { return m_fullPath; }
      set
      {
        if(value != m_fullPath)
        {
          m_fullPath = value;
          RaisePropertyChanged("FullPath");
        }
      }
    }

    /// <summary>
    /// Derived from FullPath, but no notification is raised for it when FullPath changes.
    /// </summary>
    public string SampleFileName
    {
      get
      {
        return Path.GetFileName(FullPath);
      }
    }

    public bool UsesDelimiter
    {
      get
      {
        return (MySourceObject.FileInfo.FileType == SourceFileType.Text);
      }
    }

    public string TabName
    {
      get
      {
        return MySourceObject.FileInfo.ExcelTabName;
      }
    }

    /// <summary>
    /// Inverts FileInfo.IsPlaceholder and broadcasts "InputFileChanged" on every set, even when the
    /// value is unchanged.
    /// </summary>
    public bool IsUsed { get { return !MySourceObject.FileInfo.IsPlaceholder; } set { MySourceObject.FileInfo.IsPlaceholder = !value; App.Messenger.NotifyColleagues("InputFileChanged"); } }

    public bool ColumnNamesDefined
    {
      get
      {
        return ColumnNameItems.Any();
      }
    }

    #endregion

    #region Public methods

    public static InputFile CreateText(string fileName)
    {
      var o = new SourceObject();
      o.FileInfo.FileType = SourceFileType.Text;
      o.FileInfo.TextDelimiter = ",";
      o.Tag = Path.GetFileNameWithoutExtension(fileName);

      return Create(fileName, o);
    }

    /// <summary>
    /// The tag joins file name, delimiter and tab name so that each tab of one workbook gets a
    /// distinct tag. The file starts as a placeholder, so IsUsed is false until it is set.
    /// </summary>
    public static InputFile CreateExcel(string fileName, string tabName)
    {
      var o = new SourceObject();
      o.FileInfo.FileType = SourceFileType.Excel;
      o.FileInfo.ExcelTabName = tabName;
      o.Tag = string.Format("{0}{1}{2}", Path.GetFileNameWithoutExtension(fileName), 
                                         SourceFileInfo.ExcelTabTagDelimiter, tabName);
      o.FileInfo.IsPlaceholder = true;

      return Create(fileName, o);
    }

    public static InputFile CreateDocument(string fileName)
    {
      var o = new SourceObject();
      o.FileInfo.FileType = SourceFileType.Document;
      o.FileInfo.TextDelimiter = string.Empty;
      o.Tag = Path.GetFileNameWithoutExtension(fileName);

      return Create(fileName, o);
    }

    public string GetTagRoot()
    {
      // If this is an Excel file, then pull off the tag part that insures its uniqueness.
      // For other file types, there is nothing to do here.
      //
      if(MySourceObject.FileInfo.FileType == SourceFileType.Excel)
      {
        // Removes every occurrence of the delimiter plus the tab name; for a tag built by
        // CreateExcel as name, delimiter, tab, this leaves just the file name.
        return MySourceObject.Tag.Replace(SourceFileInfo.ExcelTabTagDelimiter + TabName, "");
      }
      else
      {
        return MySourceObject.Tag;
      }
    }

    public override string ToString()
    {
      return MySourceObject.Tag;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Every factory call adds a new SourceObject to the schema before wrapping it, so repeated
    /// calls with the same file add separate entries.
    /// </summary>
    private static InputFile Create(string fileName, SourceObject sourceObject)
    {
      MainModel.Instance.Schema.SourceObjects.Add(sourceObject);
      return new InputFile(sourceObject) { FullPath = fileName };
    }

    #endregion
  }
}
