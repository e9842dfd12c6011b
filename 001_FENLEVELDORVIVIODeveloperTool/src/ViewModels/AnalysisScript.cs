/*
 * View-model wrapper around one ProcessObject in the schema's ProcessObjects list, used for
 * editing a script. It keeps its own copies of tag, code, description and type, and copies them to
 * the backing object only in Save. Revert copies them back the other way. A script built without a
 * ProcessObject counts as new; its first Save creates the object and appends it to the list. Edit,
 * delete and rename requests go out as messenger broadcasts. Delete and the Save/Rename/Move
 * results come back or go out through messages, so the UI refreshes from "ScriptChanged" rather
 * than from direct calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class AnalysisScript : ScriptBase
    {
        private string m_tag;
        /// <summary>
        /// Null until the script is first saved; IsNew, IsLibrary, CanMoveUp/Down, RenameScript and
        /// Move all depend on it being set.
        /// </summary>
        private ProcessObject m_scriptObject;
        private ICommand m_renameCommand;
        private ICommand m_editCommand;
        private ICommand m_deleteCommand;
        private ICommand m_moveUpCommand;
        private ICommand m_moveDownCommand;

        public AnalysisScript()
        {
            Description = "";
            ScriptType = ScriptType.DataProcessing;
            Code = "";
        }

        public AnalysisScript(
            ProcessObject scriptObject)
        {
            m_scriptObject = scriptObject;
            Tag = scriptObject.Tag;
            Code = scriptObject.Script;
            Description = scriptObject.Description;
            ScriptType = scriptObject.ScriptType;
            IsLibrary = scriptObject.IsLibrary;
            // Every instance built from an existing object receives every "DeleteScriptConfirmed"
            // broadcast, so the handler acts only when the payload is this instance. The other two
            // constructors do not register, so new scripts never react to it.
            App.Messenger.Register<AnalysisScript>(
                "DeleteScriptConfirmed",
                s => { if (s == this) Delete(); });
        }

        public AnalysisScript(
            string tag,
            string code) : this()
        {
            Tag = tag;
            Code = code;
        }

        /// <summary>
        /// Stored only on the backing object. With no backing object the getter returns false and
        /// the setter drops the value.
        /// </summary>
        public bool IsLibrary
        {
            get
            {
                return m_scriptObject != null && m_scriptObject.IsLibrary;
            }
            set
            {
                if (m_scriptObject != null)
                {
                    m_scriptObject.IsLibrary = value;
                }
            }
        }

        public override string Tag
        {
            get
            {
                return m_tag;
            }
            // Raises DisplayName as well because DisplayName is computed from Tag.
            set
            {
                if (m_tag != value)
                {
                    m_tag = value;
                    RaisePropertyChanged("Tag");
                    RaisePropertyChanged("DisplayName");
                }
            }
        }

        public override string DisplayName
        {
            get
            {
                return String.IsNullOrEmpty(Tag) ? "New Script" : Tag;
            }
        }

        public string Description { get; set; }

        public override bool IsNew
        {
            get
            {
                return m_scriptObject == null;
            }
        }

        public bool CanMoveUp
        {
            get
            {
                // Orders are positions in ProcessObjects, starting at 0, so the first script
                // (Order 0) cannot move up.
                return !IsNew && m_scriptObject.Order > 0;
            }
        }

        public bool CanMoveDown
        {
            get
            {
                // The last position is Count - 1. With 4 scripts, the one at Order 3 cannot move
                // down.
                return !IsNew && m_scriptObject.Order < MainModel.Instance.Schema.ProcessObjects.Count - 1;
            }
        }

        public override ICommand RenameCommand
        {
            get
            {
                // Can execute only for saved scripts, because RenameScript writes to the backing
                // object without a null check.
                return m_renameCommand ??
                  (m_renameCommand = new RelayCommand(() => RunIntegrityManager(ScriptFileIntegrityManager.Mode.Rename),
                  () => m_scriptObject != null));
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return m_editCommand ??
                  (m_editCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("EditScript", this)));
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return m_deleteCommand ??
                  (m_deleteCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptToDeleteScript", this)));
            }

        }

        public ICommand MoveUpCommand
        {
            get
            {
                return m_moveUpCommand ??
                  (m_moveUpCommand = new RelayCommand(() => Move(-1)));
            }
        }

        public ICommand MoveDownCommand
        {
            get
            {
                return m_moveDownCommand ??
                  (m_moveDownCommand = new RelayCommand(() => Move(1)));
            }
        }

        public override IEnumerable<SourceDataObject> GetInputElements()
        {
            return MainModel.Instance.Schema.SourceDataObjects;
        }

        public void Delete()
        {
            if (m_scriptObject != null)
            {
                MainModel.Instance.Schema.ProcessObjects.Remove(m_scriptObject);
                App.Messenger.NotifyColleagues("ScriptChanged");
            }
        }

        /// <summary>
        /// A new script counts as dirty once it has any code. A saved script is compared on code
        /// alone, so changes only to Tag or Description do not make it dirty.
        /// </summary>
        public override bool IsDirty()
        {
            if (m_scriptObject == null)
            {
                return !string.IsNullOrEmpty(Code);
            }

            return m_scriptObject.Script != Code;
        }

        public override void Save()
        {
            // Names containing "Deployment_Mode" are refused. Nothing is written, the error is
            // logged, and the editor is sent the message instead.
            if (Tag.Contains("Deployment_Mode") == false)
            {
                if (m_scriptObject == null)
                {
                    // Order is taken from the count before Add, so a script saved into a list of 3
                    // gets Order 3, the next free last position.
                    m_scriptObject = new ProcessObject()
                    {
                        Order = MainModel.Instance.Schema.ProcessObjects.Count
                    };

                    MainModel.Instance.Schema.ProcessObjects.Add(m_scriptObject);
                }

                m_scriptObject.Tag = Tag;
                m_scriptObject.Description = Description;
                m_scriptObject.ScriptType = ScriptType;
                m_scriptObject.Script = Code;
                // IsLibrary reads from the backing object itself, so this line writes that
                // object's own value back to it.
                m_scriptObject.IsLibrary = IsLibrary;
                App.Messenger.NotifyColleagues("ScriptChanged");
            }
            else
            {
                Log.Instance.WriteError(String.Format("Error saving script \"{0}\".", this));
                Log.Instance.WriteError("Not permitted to create a script containing \"Deployment_Mode\" in its name! ");

                App.Messenger.NotifyColleagues("ScriptEditorSyntaxError",
                    "\r\nNot permitted to create a script containing \"Deployment_Mode\" in its name! ");
            }
        }

        public override void Revert()
        {
            if (m_scriptObject != null)
            {
                Tag = m_scriptObject.Tag;
                Description = m_scriptObject.Description;
                ScriptType = m_scriptObject.ScriptType;
                Code = m_scriptObject.Script;
                IsLibrary = m_scriptObject.IsLibrary;
            }
            else
            {
                // Setting Tag to null makes DisplayName fall back to "New Script".
                Tag = null;
                Description = "";
                ScriptType = ScriptType.DataProcessing;
                IsLibrary = false;
                Code = "";
            }

            App.Messenger.NotifyColleagues("RevertScript");
        }

        public override void RenameScript(string newTag)
        {
            // Applies the same "Deployment_Mode" rule as Save. When the name is accepted, the
            // local copy and the backing object are updated together.
            if (newTag.Contains("Deployment_Mode") == false)
            {
                Tag = newTag;
                m_scriptObject.Tag = newTag;
                App.Messenger.NotifyColleagues("ScriptChanged");
            }
            else
            {
                Log.Instance.WriteError(String.Format("Error renaming a script \"{0}\".", this));
                Log.Instance.WriteError("Not permitted to rename a script so its new name contained \"Deployment_Mode\"! ");

                App.Messenger.NotifyColleagues("ScriptEditorSyntaxError",
                    "\r\nNot permitted to rename a script so its new name contained \"Deployment_Mode\" ! ");
            }
        }

        /// <summary>
        /// Swaps this script's Order with its neighbour at Order + offset. For example, Move(-1) at
        /// Order 2 gives the script at Order 1 Order 2, and this one Order 1.
        /// </summary>
        private void Move(int offset)
        {
            ProcessObject processObject = null;

            try
            {
                int newOrder = m_scriptObject.Order + offset;
                // Single throws if no object or more than one object has the target order; the
                // catch below logs that and the orders stay unchanged.
                processObject = MainModel.Instance.Schema.ProcessObjects.Single(o => o.Order == newOrder);
                // The neighbour is changed before this object so that the old order value is still
                // available to hand over.
                processObject.Order = m_scriptObject.Order;
                m_scriptObject.Order = newOrder;
                App.Messenger.NotifyColleagues("ScriptChanged");
            }
            catch (Exception error)
            {
                Log.Instance.WriteError(
                    String.Format("Pre-requisiste built-in tests failed, report generation terminated   {0}", error));
            }
        }
    }
}
