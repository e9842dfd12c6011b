/*
 * Copies the executable and schema details from the shared MainModel's schema configuration into
 * read-only text properties for an about display. The copy is made once, in the constructor. The
 * build date is parsed and reformatted rather than shown as stored.
 */
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels

{
    public class AboutSchemaViewModel : ObservableObject
    { 
        public AboutSchemaViewModel()        
        {
            //Get the rules executable and set the version based on that.
            Version = MainModel.Instance.Schema.Configuration.ExecutableVersion;
            // Get the build date of the executable, format it and store it.
            DateTime buildDate;
            // If ExecutableBuildDate cannot be parsed as a date, for example when it is empty or
            // malformed, BuildDate becomes empty instead of showing the raw text.
            if (DateTime.TryParse(MainModel.Instance.Schema.Configuration.ExecutableBuildDate, out buildDate))
            {
                // ToString uses the current culture's general date and time format, so the
                // displayed form depends on the machine rather than on the stored text.
                BuildDate = buildDate.ToString();
            }
            else
            {
                BuildDate = "";
            }
            DiagnosticTag = MainModel.Instance.Schema.Configuration.DiagnosticTag;
            DevelopmentToolVersion = MainModel.Instance.Schema.Configuration.ToolVersion;
            SchemaHash = MainModel.Instance.Schema.Configuration.SchemaHash;
            ReleaseTag = MainModel.Instance.Schema.Configuration.ReleaseTag.ToString();
            TargetProduct = MainModel.Instance.Schema.Configuration.TargetProduct;
            BuildUser = MainModel.Instance.Schema.Configuration.BuildUser;
    }
        /// <summary>
        /// Only the constructor assigns these and no change notification is raised, so the values
        /// are a snapshot taken when the view model is created.
        /// </summary>
        public string Version { get; private set; }
        public string BuildDate { get; private set; }
        public string DiagnosticTag { get; private set; }
        public string DevelopmentToolVersion { get; private set; }
        public string SchemaHash { get; private set; }
        public string ReleaseTag { get; private set; }
        public string TargetProduct { get; private set; }
        public string BuildUser { get; private set; }
    }
}
