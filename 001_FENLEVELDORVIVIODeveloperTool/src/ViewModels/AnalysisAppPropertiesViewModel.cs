/*
 * Copies the release, diagnostic, product and version fields from the shared schema configuration
 * when the view model is built, so the view edits local copies rather than the configuration. The
 * edited values are written back only when the save command runs. That save also stamps the tool
 * version, the current Windows user and the UTC build time, then broadcasts
 * "AnalysisAppPropertiesSaved". The editable properties are auto-properties and raise no change
 * notifications, so the view sees only their values at load time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class AnalysisAppPropertiesViewModel : ObservableObject
    {
        public AnalysisAppPropertiesViewModel()
        {
            // Lists every value of ReleaseType, so the release picker offers all enum members in
            // declaration order.
            ReleaseTypeList = Enum.GetValues(typeof(ReleaseType)).Cast<ReleaseType>();
            DiagnosticTag = MainModel.Instance.Schema.Configuration.DiagnosticTag;
            ReleaseTag = MainModel.Instance.Schema.Configuration.ReleaseTag;
            TargetProduct = MainModel.Instance.Schema.Configuration.TargetProduct;
            Version = MainModel.Instance.Schema.Configuration.ExecutableVersion;
        }

        #region Properties

        public IEnumerable<ReleaseType> ReleaseTypeList { get; private set; }

        public string DiagnosticTag { get; set; }

        public ReleaseType ReleaseTag { get; set; }

        public string TargetProduct { get; set; }

        public string Version { get; set; }

        public string BuildUser { get { return Environment.UserName; } }

        public string ToolVersion { get { return App.Version; } }

        #endregion

        #region Commands

        /// <summary>
        /// This command saves all of the changes.
        /// </summary>
        public ICommand SaveCommand
        {
            // The command is created on first access and then reused, so bindings always get the
            // same instance.
            get { return m_saveCommand ?? (m_saveCommand = new RelayCommand(Save)); }
        }

        #endregion

        #region Methods

        private void Save()
        {
            MainModel.Instance.Schema.Configuration.ToolVersion = App.Version;
            MainModel.Instance.Schema.Configuration.BuildUser = Environment.UserName;
            // The "o" round-trip format gives an ISO 8601 UTC timestamp, taken when the user saves
            // rather than when the view model was built.
            MainModel.Instance.Schema.Configuration.ExecutableBuildDate = DateTime.UtcNow.ToString("o");
            MainModel.Instance.Schema.Configuration.DiagnosticTag = DiagnosticTag;
            MainModel.Instance.Schema.Configuration.ReleaseTag = ReleaseTag;
            MainModel.Instance.Schema.Configuration.TargetProduct = TargetProduct;
            MainModel.Instance.Schema.Configuration.ExecutableVersion = Version;

            // Sent last, so listeners that read the configuration see every field already written.
            App.Messenger.NotifyColleagues("AnalysisAppPropertiesSaved");
        }

        #endregion

        private ICommand m_saveCommand;
    }
}
