/*
 * Adapts a source object's identification script to the shared script editor. Code is an editable
 * working copy loaded from the source. IsDirty compares it with the stored script, Save writes it
 * back and sends "IdentificationScriptChanged", and Revert reloads it. The tag always follows the
 * source object. Renaming is blocked both by the command and by RenameScript.
 */
using System;
using FENLEVEL.DORVIVIO.Framework;
using System.Windows.Input;
using System.Collections.Generic;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class IdentificationScript : ScriptBase
    {
        public IdentificationScript(SourceObject source)
        {
            m_source = source;

            Code = source.Script;
            ScriptType = ScriptType.SourceValidation;
        }

        #region Properties

        public override string DisplayName
        {
            get { return m_source.Tag + " Identification Script"; }
        }

        public override string Tag
        {
            get { return m_source.Tag; }
            // Assignments are ignored so the tag cannot drift from the source object's tag.
            set { }
        }

        public override bool IsNew
        {
            get { return false; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// This command renames the current script.
        /// </summary>
        public override ICommand RenameCommand
        {
            // The can-execute check always returns false, so any bound rename control stays
            // disabled.
            get { return m_renameCommand ?? (m_renameCommand = new RelayCommand(() => { }, () => false)); }
        }

        #endregion

        #region Methods

        public override IEnumerable<SourceDataObject> GetInputElements()
        {
            return m_source.Elements;
        }

        public override bool IsDirty()
        {
            // Uses ordinary string inequality, so any change in whitespace or case counts as
            // unsaved.
            return m_source.Script != Code;
        }

        public override void Save()
        {
            m_source.Script = Code;
            App.Messenger.NotifyColleagues("IdentificationScriptChanged");
        }

        public override void Revert()
        {
            Code = m_source.Script;
        }

        public override void RenameScript(string newTag)
        {
            throw new InvalidOperationException("Cannot rename an indentification script");
        }

        #endregion

        #region Fields

        private SourceObject m_source;
        private ICommand m_renameCommand;

        #endregion
    }
}
