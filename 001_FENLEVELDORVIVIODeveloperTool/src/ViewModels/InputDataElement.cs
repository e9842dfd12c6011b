/*
 * A view-model over one input data element that edits a working SourceDataObject (NewValue) and
 * compares it against a baseline copy (OldValue). Each bindable setter writes into NewValue or its
 * DataMiningInfo, then calls UpdateUI to refresh the derived enable flags and offsets. The
 * constructor subscribes to the messenger's "ValidationError" and "ValidationErrorCleared"
 * notifications. Those handlers store or clear an external validation message and rerun
 * IsInputDataValid, which rebuilds MessageWindow. Saving is allowed only when a compared field
 * differs from the baseline and no external message is pending. Static factories build
 * placeholders and new elements by running the same setters in object initializers.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.Framework;
using System.Xml.Serialization;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
  public class InputDataElement : Mvvm.Wpf.ObservableObject
  {
    public static readonly string TemporaryName = "Enter name...";

    /// <summary>
    /// Working input-id flag. It is compared against m_wasInputId, the baseline, so toggling it
    /// alone is enough to enable saving.
    /// </summary>
    private bool m_isInputId = false;
    private bool m_wasInputId = false;
    private string m_messageWindow = "";
    /// <summary>
    /// Text received through the "ValidationError" message. While it is non-empty, saving stays
    /// disabled, and the text is appended to MessageWindow on every validation pass.
    /// </summary>
    private string m_validationMessage = "";

    public InputDataElement()
    {
      this.OldValue = new SourceDataObject();
      this.NewValue = new SourceDataObject();
      // A placeholder always stores an empty message, so external validation errors never block or
      // show on it; the handler then rebuilds MessageWindow and raises the UI notifications.
      App.Messenger.Register<string>("ValidationError", (s) =>
      {
        m_validationMessage = IsPlaceholder ? "" : s;
        IsInputDataValid();
      });

      App.Messenger.Register("ValidationErrorCleared", () =>
      {
        m_validationMessage = "";
        IsInputDataValid();
      });
    }

    /// <summary>
    /// Set only through CreatePlaceholder's object initializer. When true, Name, Description and
    /// ToString all report an empty string even though NewValue still holds data.
    /// </summary>
    public bool IsPlaceholder
    {
      get; private set;
    }

    /// <summary>
    /// The baseline used by IsSaveInputDataEnabled and IsDeleteInputDataEnabled; the constructor
    /// starts it as a separate fresh object from NewValue.
    /// </summary>
    public SourceDataObject OldValue
    {
      get; set;
    }

    public SourceDataObject NewValue
    {
      get; set;
    }

    public string Name
    {
      get
      {
        return IsPlaceholder ? "" : NewValue.Tag;
      }
      set
      {
        NewValue.Tag = value;
        UpdateUI();
      }
    }

    public string OldName
    {
      get
      {
        return OldValue.Tag;
      }
    }

    public uint RowIndex
    {
      get
      {
        return NewValue.DataMiningInfo.RowIndex;
      }
      set
      {
        NewValue.DataMiningInfo.RowIndex = value;
        UpdateUI();
      }
    }

    public uint ColumnIndex
    {
      get
      {
        return NewValue.DataMiningInfo.ColumnIndex;
      }
      set
      {
        NewValue.DataMiningInfo.ColumnIndex = value;
        UpdateUI();
      }
    }

    /// <summary>
    /// Maps the 1-based ColumnIndex to a zero-based list position: ColumnIndex 3 reads as 2, and
    /// selecting position 2 stores 3. A ColumnIndex of 0 reads as -1, the value WPF selectors use
    /// for no selection.
    /// </summary>
    public int ColumnListSelectedIndex
    {
      get
      {
        return (int)ColumnIndex - 1;
      }
      set
      {
        ColumnIndex = (uint)(value + 1);
      }
    }

    public string Regex
    {
      get
      {
        return NewValue.DataMiningInfo.RegExPattern;
      }
      set
      {
        NewValue.DataMiningInfo.RegExPattern = value;
        UpdateUI();
      }
    }

    public string Description
    {
      get
      {
        return IsPlaceholder ? "" : NewValue.Description;
      }
      set
      {
        NewValue.Description = value;
        UpdateUI();
      }
    }

    public string ColumnName
    {
      get
      {
        return NewValue.DataMiningInfo.ColumnName;
      }
      set
      {
        NewValue.DataMiningInfo.ColumnName = value;
        UpdateUI();
      }
    }

    public uint DataOffset
    {
      get
      {
        return NewValue.DataMiningInfo.DataOffset;
      }
      set
      {
        NewValue.DataMiningInfo.DataOffset = value;
        UpdateUI();
      }
    }

    public uint ListOffset
    {
      get
      {
        return NewValue.DataMiningInfo.ListOffset;
      }
      set
      {
        NewValue.DataMiningInfo.ListOffset = value;
        UpdateUI();
      }
    }

    /// <summary>
    /// Only a true value acts, as in a radio group. It resets DataOffset to 0 and turns list mode
    /// off through IsList, which also sets ListOffset to 0 and raises UpdateUI.
    /// </summary>
    public bool IsScanNone
    {
      get
      {
        return NewValue.DataMiningInfo.Direction == ScanDirection.None;
      }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.Direction = ScanDirection.None;
          NewValue.DataMiningInfo.DataOffset = 0;
          IsList = false;
        }
      }
    }

    /// <summary>
    /// A directional scan needs an offset of at least 1, so an offset of 0 (as left by IsScanNone)
    /// becomes 1, while an existing offset such as 4 is kept. The other three directions follow the
    /// same rule.
    /// </summary>
    public bool IsScanLeft
    {
      get
      {
        return NewValue.DataMiningInfo.Direction == ScanDirection.Left;
      }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.Direction = ScanDirection.Left;
          if (NewValue.DataMiningInfo.DataOffset == 0)
            NewValue.DataMiningInfo.DataOffset = 1;
          UpdateUI();
        }
      }
    }

    public bool IsScanRight
    {
      get
      {
        return NewValue.DataMiningInfo.Direction == ScanDirection.Right;
      }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.Direction = ScanDirection.Right;
          if (NewValue.DataMiningInfo.DataOffset == 0)
            NewValue.DataMiningInfo.DataOffset = 1;
          UpdateUI();
        }
      }
    }

    public bool IsScanUp
    {
      get
      {
        return NewValue.DataMiningInfo.Direction == ScanDirection.Up;
      }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.Direction = ScanDirection.Up;
          if (NewValue.DataMiningInfo.DataOffset == 0)
            NewValue.DataMiningInfo.DataOffset = 1;
          UpdateUI();
        }
      }
    }

    public bool IsScanDown
    {
      get
      {
        return NewValue.DataMiningInfo.Direction == ScanDirection.Down;
      }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.Direction = ScanDirection.Down;
          if (NewValue.DataMiningInfo.DataOffset == 0)
            NewValue.DataMiningInfo.DataOffset = 1;
          UpdateUI();
        }
      }
    }

    /// <summary>
    /// Overwrites ListOffset on every set: turning list mode on gives 1 and turning it off gives 0,
    /// discarding any earlier list offset.
    /// </summary>
    public bool IsList
    {
      get 
      { 
        return NewValue.DataMiningInfo.IsList; 
      }
      set 
      { 
        NewValue.DataMiningInfo.IsList = value; 
        if(value)
        {
          NewValue.DataMiningInfo.ListOffset = 1;
        }
        else
        {
          NewValue.DataMiningInfo.ListOffset = 0;
        }
        UpdateUI();
      }
    }

    /// <summary>
    /// Baseline for IsInputId; it raises no notification because only the save comparison reads it.
    /// </summary>
    public bool WasInputId
    {
      get
      {
        return m_wasInputId;
      }
      set
      {
        m_wasInputId = value;
      }
    }

    public bool IsInputId
    {
      get
      {
        return m_isInputId;
      }
      set
      {
        m_isInputId = value;
        UpdateUI();
      }
    }

    /// <summary>
    /// The three search-method flags are views of the single SearchMethod value, so setting one to
    /// true must raise all three for the other two to clear. A false value is ignored.
    /// </summary>
    public bool IsColumnMine
    {
      get { return NewValue.DataMiningInfo.SearchMethod == ScanMethod.ByColumnName; }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.SearchMethod = ScanMethod.ByColumnName;
          UpdateUI();
          RaisePropertyChanged("IsFixedLocationMine");
          RaisePropertyChanged("IsColumnMine");
          RaisePropertyChanged("IsRegexMine");
        }
      }
    }

    public bool IsFixedLocationMine
    {
      get { return NewValue.DataMiningInfo.SearchMethod == ScanMethod.ByFixedLocation; }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.SearchMethod = ScanMethod.ByFixedLocation;
          UpdateUI();
          RaisePropertyChanged("IsFixedLocationMine");
          RaisePropertyChanged("IsColumnMine");
          RaisePropertyChanged("IsRegexMine");
        }
      }
    }

    public bool IsRegexMine
    {
      get { return NewValue.DataMiningInfo.SearchMethod == ScanMethod.ByRegExPattern; }
      set
      {
        if (value)
        {
          NewValue.DataMiningInfo.SearchMethod = ScanMethod.ByRegExPattern;
          UpdateUI();
          RaisePropertyChanged("IsFixedLocationMine");
          RaisePropertyChanged("IsColumnMine");
          RaisePropertyChanged("IsRegexMine");
        }
      }
    }

    /// <summary>
    /// Not part of the save comparison and raises no notification, so changing it never enables
    /// saving.
    /// </summary>
    public string SourceTag
    {
      get { return NewValue.SourceTag; }
      set { NewValue.SourceTag = value; }
    }

    [XmlIgnore]
    public bool IsSaveInputDataEnabled
    {
      get
      {
        // Eleven NewValue fields are compared with OldValue, along with the input-id flag against
        // its baseline; SourceTag and MessageWindow are not compared.
        bool val = ((OldValue.Tag != NewValue.Tag) ||
            (OldValue.Description != NewValue.Description) ||
            (OldValue.DataMiningInfo.SearchMethod != NewValue.DataMiningInfo.SearchMethod) ||
            (OldValue.DataMiningInfo.ColumnIndex != NewValue.DataMiningInfo.ColumnIndex) ||
            (OldValue.DataMiningInfo.RowIndex != NewValue.DataMiningInfo.RowIndex) ||
            (OldValue.DataMiningInfo.RegExPattern != NewValue.DataMiningInfo.RegExPattern) ||
            (OldValue.DataMiningInfo.ColumnName != NewValue.DataMiningInfo.ColumnName) ||
            (OldValue.DataMiningInfo.IsList != NewValue.DataMiningInfo.IsList) ||
            (OldValue.DataMiningInfo.DataOffset != NewValue.DataMiningInfo.DataOffset) ||
            (OldValue.DataMiningInfo.ListOffset != NewValue.DataMiningInfo.ListOffset) ||
            (OldValue.DataMiningInfo.Direction != NewValue.DataMiningInfo.Direction) ||
                  (this.IsInputId != this.WasInputId));
        // A pending external validation message blocks saving even when fields have changed.
        return (val && string.IsNullOrEmpty(m_validationMessage));
      }
    }

    [XmlIgnore]
    public bool IsDeleteInputDataEnabled
    {
      get
      {
        // Deletion is allowed once the baseline tag is something other than ModelBase.Unnamed.
        return (OldValue.Tag != ModelBase.Unnamed);
      }
    }

    [XmlIgnore]
    public bool IsScanEnabled
    {
      get
      {
        return (NewValue.DataMiningInfo.Direction != ScanDirection.None);
      }
    }

    public string MessageWindow
    {
      get { return m_messageWindow; }
      set
      {
        m_messageWindow = value;
        RaisePropertyChanged("MessageWindow");
      }
    }

    public override string ToString()
    {
      return IsPlaceholder ? "" : Name;
    }

    /// <summary>
    /// Sets SearchMethod directly on DataMiningInfo, so no change notifications are raised while
    /// building the placeholder.
    /// </summary>
    public static InputDataElement CreatePlaceholder()
    {
      var output = new InputDataElement { IsPlaceholder = true };
      output.NewValue.DataMiningInfo.SearchMethod = ScanMethod.ByFixedLocation;
      return output;
    }

    public static InputDataElement CreateDefaultNew(string sourceTag)
    {
      // Initializer setters run in order: IsScanNone zeroes DataOffset and turns off list mode,
      // giving ListOffset 0, and the element starts with fixed-location mining at row 1, column 1.
      var output = new InputDataElement
      {
        Name = TemporaryName,
        Description = "Enter description...",
        ColumnIndex = 1,
        RowIndex = 1,
        IsScanNone = true,
        IsInputId = false,
        WasInputId = false,
        IsFixedLocationMine = true,
        SourceTag = sourceTag
      };
      return output;
    }

    public static InputDataElement CreateNewFixedLocation(string sourceTag, int row, int column)
    {
      var output = new InputDataElement
      {
        Name = TemporaryName,
        Description = "Enter description...",
        ColumnIndex = (uint)column,
        RowIndex = (uint)row,
        IsScanNone = true,
        IsInputId = false,
        WasInputId = false,
        IsFixedLocationMine = true,
        SourceTag = sourceTag
      };
      return output;
    }

    /// <summary>
    /// IsScanNone runs before DataOffset in this initializer, so the supplied offset is not reset
    /// to 0.
    /// </summary>
    public static InputDataElement CreateNewByColumnName(string sourceTag, string columnName, ScanDirection direction, int dataOffset)
    {
      var output = new InputDataElement
      {
        Name = TemporaryName,
        Description = "Enter description...",
        IsScanNone = true,
        IsInputId = false,
        WasInputId = false,
        IsColumnMine = true,
        ColumnName = columnName,
        DataOffset = (uint)dataOffset,
        SourceTag = sourceTag
      };

      // Direction is assigned directly instead of through the IsScan setters, so DataOffset keeps
      // the passed value even when it is 0, and no notification is raised for the new direction.
      output.NewValue.DataMiningInfo.Direction = direction;

      return output;
    }

    /// <summary>
    /// Rebuilds MessageWindow from empty on each call, so every append raises a MessageWindow
    /// notification. The return value covers only the column-name and regex checks; the external
    /// message affects the text and the save flag but not the result.
    /// </summary>
    public bool IsInputDataValid()
    {
      bool isValid = true;
      MessageWindow = "";

      if (IsColumnMine && string.IsNullOrEmpty(ColumnName))
      {
        MessageWindow += string.Format("Column name cannot be empty\r\n");
        isValid = false;
      }
      if (IsRegexMine && string.IsNullOrEmpty(Regex))
      {
        MessageWindow += "Regex Pattern cannot be blank\r\n";
        isValid = false;
      }
      MessageWindow += m_validationMessage;

      UpdateUI();

      return isValid;
    }

    /// <summary>
    /// Setters such as IsScanNone and IsList change offsets and list state indirectly, so these
    /// dependent properties are re-announced after every edit.
    /// </summary>
    private void UpdateUI()
    {
      RaisePropertyChanged("IsDeleteInputDataEnabled");
      RaisePropertyChanged("IsSaveInputDataEnabled");
      RaisePropertyChanged("IsScanEnabled");
      RaisePropertyChanged("IsList");
      RaisePropertyChanged("DataOffset");
      RaisePropertyChanged("ListOffset");
    }

  }
}
