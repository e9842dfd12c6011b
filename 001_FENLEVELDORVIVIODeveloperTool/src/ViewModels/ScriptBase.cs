using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    /// <summary>
    /// A script to embed in the logic/data model.
    /// </summary>
    public abstract class ScriptBase : ObservableObject, IScript
    {
        /// <summary>
        /// Null until a result is assigned, which the view can show as neither passed nor failed.
        /// </summary>
        private bool? m_lastRunSuccessful;
        private ScriptFileIntegrityManager m_integrityManager;
        private ICommand m_checkSyntaxCommand;
        private ICommand m_runScriptCommand;

        protected ScriptBase()
        {
        }

        public abstract string DisplayName { get; }

        public abstract string Tag { get; set; }

        public abstract bool IsNew { get; }

        public abstract ICommand RenameCommand { get; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public ScriptType ScriptType { get; protected set; }

        public bool? LastRunSuccessful
        {
            get { return m_lastRunSuccessful; }
            set
            {
                // Raises the change only when the value differs, including changes to or from
                // null.
                if (m_lastRunSuccessful != value)
                {
                    m_lastRunSuccessful = value;
                    RaisePropertyChanged("LastRunSuccessful");
                }
            }
        }

        #region Commands

        /// <summary>
        /// Gets the CheckSyntax command.
        /// </summary>
        public ICommand CheckSyntaxCommand
        {
            // Both commands stay disabled while Code is null or empty.
            get { return m_checkSyntaxCommand ?? (m_checkSyntaxCommand = new RelayCommand(() => CheckSyntax(true), () => !string.IsNullOrEmpty(Code))); }
        }

        /// <summary>
        /// Gets the RunScript command.
        /// </summary>
        public ICommand RunScriptCommand
        {
            get { return m_runScriptCommand ?? (m_runScriptCommand = new RelayCommand(RunScript, () => !string.IsNullOrEmpty(Code))); }
        }

        #endregion

        /// <summary>
        /// Whether the script has unsaved changes.
        /// </summary>
        /// <returns></returns>
        public abstract bool IsDirty();

        /// <summary>
        /// Saves the script. This resets the dirty state.
        /// </summary>
        public abstract void Save();

        /// <summary>
        /// Reverts the script. This may or may not reset the dirty state, depending on the behavior of Save().
        /// </summary>
        public abstract void Revert();

        /// <summary>
        /// Renames the script.
        /// </summary>
        /// <param name="newTag">The new tag.</param>
        public abstract void RenameScript(string newTag);

        /// <summary>
        /// Gets a capability to asynchronously handle comparing/reloading originating scripts or recompiling and saving in new file locations.
        /// </summary>
        /// <param name="mode">The mode to use in checking for, and handling any file discrepancies.</param>
        public void RunIntegrityManager(ScriptFileIntegrityManager.Mode mode)
        {
            // Each call replaces any earlier manager with a new one for this mode.
            m_integrityManager = new ScriptFileIntegrityManager(this, mode);
            m_integrityManager.Next();
        }

        /// <summary>
        /// Compiles the current script to check for syntax errors.
        /// </summary>
        /// <returns>whether the script compiled without errors</returns>
        public bool CheckSyntax(bool notifyOnSuccess)
        {
            // Reference publish line; its length is the limit used by the second Deployment_Mode
            // check.
            var szDeployModeRef = "Schema.Publish(\"Deployment_Mode\",\"Production\");";
            var length = szDeployModeRef.Length;
            var syntaxErrors = DORVIVIOHost.Instance.LogicExecutive.Compile(this.Code);
            // Compiler errors are reported first; the Deployment_Mode checks apply only to code
            // that compiled.
            if (syntaxErrors.Any())
            {
                Log.Instance.WriteError($"Error compiling script \"{this}\".");
                syntaxErrors.ToList().ForEach(Log.Instance.WriteError);
               App.Messenger.NotifyColleagues("ScriptEditorSyntaxError", string.Join("\r\n", syntaxErrors));
            }
            else
            {
                //gatekeeper for Deployment_Mode script
                if (this.Tag != null && this.Tag.Contains("Deployment_Mode"))//predefined script with known string Tag = Deploymemt_Mode
                {
                    // Any script whose tag contains Deployment_Mode fails, whatever its code.
                    Log.Instance.WriteError($"Error compiling script \"{this}\".");
                    Log.Instance.WriteError("Not permitted to edit the Deployment_Mode script! ");
                    App.Messenger.NotifyColleagues("ScriptEditorSyntaxError", "Not permitted to edit the Deployment_Mode script! ");
                    // These checks return false even though compilation succeeded.
                    return false;
                }
                //gatekeeper 2 for other scripts containing Deployment_Mode reference string
                else if (this.Tag != null && 
                    this.Code.Contains("Schema.Publish(\"Deployment_Mode\"") && this.Code.Length > length)
                {
                    // A tagged script fails when its code contains a Deployment_Mode publish call
                    // and is longer than the reference line.
                    Log.Instance.WriteError($"Error compiling script \"{this}\".");
                    Log.Instance.WriteError("Not permitted to add/delete/modify Schema.Publish() lines with the Deployment_Mode tag parameter in this script! ");
                    App.Messenger.NotifyColleagues("ScriptEditorSyntaxError", "\r\nNot permitted to add/delete/modify Schema.Publish() lines \r\n with the Deployment_Mode tag parameter in this script! ");
                    return false;
                }
                //gatekeeper 3 when new script no tag assigbned yet
                else if (this.Tag == null &&
                   this.Code.Contains("Schema.Publish(\"Deployment_Mode\""))
                {
                    // An untagged script fails whenever its code contains a Deployment_Mode
                    // publish call, whatever its length.
                    Log.Instance.WriteError($"Error compiling script \"{this}\".");
                    Log.Instance.WriteError("Not permitted to add/delete/modify Schema.Publish() lines with the Deployment_Mode tag parameter in this script! ");
                    App.Messenger.NotifyColleagues("ScriptEditorSyntaxError", "\r\nNot permitted to add/delete/modify Schema.Publish() lines \r\n with the Deployment_Mode tag parameter in this script! ");
                    return false;
                }
                Log.Instance.WriteInfo($"Script \"{this}\" compiled without errors.");
                if (notifyOnSuccess)
                    App.Messenger.NotifyColleagues("ScriptEditorSyntaxOK");
            }
            // False only when compilation failed, since the failed checks above return early.
            return !syntaxErrors.Any();
        } 

        /// <summary>
        /// Executes the script.
        /// </summary>
        public void RunScript()
        {
            // Runs the code as it is; CheckSyntax and its Deployment_Mode checks are not called
            // here.
            var errors = DORVIVIOHost.Instance.LogicExecutive.Execute(Code, Tag, ScriptType);
            if (errors.Any())
            {
                App.Messenger.NotifyColleagues("ScriptEditorRunError", string.Join("\r\n", errors));
            }
            else
            {
                // LogicViewModel answers this with an output refresh that skips the full analysis.
                App.Messenger.NotifyColleagues("ScriptEditorRunOK");
            }
        }

        /// <summary>
        /// Gets the input elements.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<SourceDataObject> GetInputElements();

        public override string ToString()
        {
            // DisplayName also names the script in log messages through "{this}".
            return DisplayName;
        }
    }
}
