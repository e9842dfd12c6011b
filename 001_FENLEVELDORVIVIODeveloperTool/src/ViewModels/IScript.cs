/*
 * Contract for a script view model: display name, code, tag, type and new flag, plus commands to
 * rename, check syntax and run. It also has methods to save, revert, test for changes, rename,
 * check syntax with an optional success notice, run, and list input elements.
 */
using System.Collections.Generic;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.Framework;


namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
	public interface IScript
	{
        string DisplayName { get; }

        string Code { get; set; }
        string Tag { get; set; }
        ScriptType ScriptType { get; }
        bool IsNew { get; } 

        ICommand RenameCommand { get; } 
        ICommand CheckSyntaxCommand { get; }
        ICommand RunScriptCommand { get; }

        void RunIntegrityManager(ScriptFileIntegrityManager.Mode mode);  
        bool IsDirty();
        void Save();
        void Revert();

        void RenameScript(string newTag);
        bool CheckSyntax(bool notifyOnSuccess);
        void RunScript();
        IEnumerable<SourceDataObject> GetInputElements();
	}
}
