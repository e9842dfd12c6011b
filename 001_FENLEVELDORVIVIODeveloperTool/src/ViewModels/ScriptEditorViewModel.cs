using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System.IO;
using System.Windows.Input;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    /// <summary>
    /// Manages a script being edited in the script editor.
    /// </summary>
    public class ScriptEditorViewModel : ObservableObject
    {
        #region Commands

        private ICommand m_saveCommand;
        private ICommand m_saveAsCommand;
        private ICommand m_exportScriptCommand;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEditorViewModel"/> class.
        /// </summary>
        public ScriptEditorViewModel()
        {
            // Script is null until "LoadScriptFile" arrives; these handlers and the commands use
            // it without a null check.
            App.Messenger.Register("ScriptEditorClosing", () => Script.RunIntegrityManager(ScriptFileIntegrityManager.Mode.Close));

            // Writes the current Code to the chosen path, replacing any existing file.
            App.Messenger.Register<string>("ScriptEditorResumeExport", path => File.WriteAllText(path, Script.Code));
            
            App.Messenger.Register<IScript>("LoadScriptFile", s =>
            {
                Script = s;
                RaisePropertyChanged("Script");
            });
        }

        /// <summary>
        /// Gets the loaded script.
        /// </summary>
        public IScript Script { get; private set; }

        /// <summary>
        /// Gets the Save command.
        /// </summary>
        public ICommand SaveCommand
        {
            // Save and Save As go through the integrity manager instead of calling Save directly.
            get { return m_saveCommand ?? (m_saveCommand = new RelayCommand(() => Script.RunIntegrityManager(ScriptFileIntegrityManager.Mode.Save))); }
        }

        /// <summary>
        /// Gets the Save As command.
        /// </summary>
        public ICommand SaveAsCommand
        {
            get { return m_saveAsCommand ?? (m_saveAsCommand = new RelayCommand(() => Script.RunIntegrityManager(ScriptFileIntegrityManager.Mode.SaveAs))); }
        }

        /// <summary>
        /// Gets the ExportScript command.
        /// </summary>
        public ICommand ExportScriptCommand
        {
            get { return m_exportScriptCommand ?? (m_exportScriptCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptToExportScript", Script))); }
        }
    }
}
