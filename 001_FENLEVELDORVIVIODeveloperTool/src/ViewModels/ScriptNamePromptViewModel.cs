/*
 * Backs the script-name dialog. The "ScriptNamePromptTarget" message provides the script and
 * pre-fills NewName with its current tag. OK checks the entered name and replies with either
 * "ScriptNamePromptResponse" carrying the name or "ScriptNamePromptResponseError" carrying a
 * reason.
 */
using System.Linq;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
  public class ScriptNamePromptViewModel : ObservableObject
  {
    private ICommand m_okCommand;

    public ScriptNamePromptViewModel()
    {
      App.Messenger.Register<IScript>(
        "ScriptNamePromptTarget",
        s =>
        {
          Target = s;
          NewName = s.Tag;
          RaisePropertyChanged("Target");
          RaisePropertyChanged("NewName");
        });
    }

    public IScript Target { get; private set; }
    public string NewName { get; set; }

    public ICommand OKCommand
    {
      get
      {
        return m_okCommand ??
          (m_okCommand = new RelayCommand<string>(AssignName));
      }
    }

    private void AssignName(
      string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        App.Messenger.NotifyColleagues(
          "ScriptNamePromptResponseError",
          "The script name cannot be blank.");
        return;
      }

      // Keeping the current name is not a duplicate. For a target tagged "A", entering "A" passes,
      // while entering "B" fails if any schema tag is already "B". An untagged target is always
      // checked against all tags.
      bool nameExists = (string.IsNullOrEmpty(Target.Tag) || name != Target.Tag) &&
        MainModel.Instance.Schema.FindAllTags().Any(t => t == name);

      if (nameExists)
      {
        App.Messenger.NotifyColleagues(
          "ScriptNamePromptResponseError",
          "A script with this name already exists. Please enter a unique name.");
      }
      else
      {
        App.Messenger.NotifyColleagues(
          "ScriptNamePromptResponse",
          name);
      }
    }
  }
}
