/*
 * Keeps the logic view's scripts, output values and constants in step with the shared schema in
 * MainModel, reacting to messenger notifications from other views. Most triggers end in
 * RefreshOutputValues, which runs RunRefresh under the busy manager. A full refresh reruns the
 * schema analysis over the current input files before merging report tokens with schema outputs.
 * The input file groups stay null until a "SourceObjectsModified" message supplies them, so
 * analysis and report generation see no inputs before that.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    /// <summary>
    /// A view model to manage input values for the logic/data model view.
    /// </summary>
    public class LogicViewModel : SchemaViewModelBase
    {
        /// <summary>
        /// Set only by the "SourceObjectsModified" message; null until then, which
        /// GetScriptSources, GetSampleFiles and GenerateReports each check.
        /// </summary>
        private ObservableCollection<IInputFileGroup> m_inputFiles;
        private ICommand m_addScriptCommand;
        private ICommand m_importScriptCommand;
        private ICommand m_addConstantCommand;
        private ICommand m_deleteConstantCommand;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicViewModel"/> class.
        /// </summary>
        public LogicViewModel()
        {
            Scripts = new ObservableCollection<AnalysisScript>();
            OutputValues = new ObservableCollection<OutputValue>();
            // The observable collection copies the schema list, so later additions and removals
            // must be applied to both, as AddConstantCommand and DeleteConstant do.
            ConstantValues = new ObservableCollection<EmbeddedDataObject>(MainModel.Instance.Schema.EmbeddedDataObjects);
            // Builds the script list and, through RefreshScripts, triggers a first full output
            // refresh.
            RefreshScripts();

            App.Messenger.Register<string>("ResumeImportScript", ImportScript);
            App.Messenger.Register<ObservableCollection<IInputFileGroup>>("SourceObjectsModified", x =>
            {
                m_inputFiles = x;
                RefreshOutputValues();
            });
            App.Messenger.Register<string>("UpdateSampleInputFile", s => RefreshOutputValues());
            App.Messenger.Register("ReportObjectsModified", RefreshOutputValues);
            App.Messenger.Register("ScriptChanged", RefreshScripts);
            App.Messenger.Register<string>("ConfirmDeleteConstant", DeleteConstant);
            App.Messenger.Register("ConstantsChanged", RefreshOutputValues);
            App.Messenger.Register("GenerateReports", GenerateReports);
            // A partial refresh skips the analysis and rebuilds the list from the output data
            // objects already in the schema.
            App.Messenger.Register("ScriptEditorRunOK", () => RefreshOutputValues(false));
            App.Messenger.Register("RevertScript", RefreshOutputValues);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the scripts.
        /// </summary>
        public ObservableCollection<AnalysisScript> Scripts { get; private set; }

        /// <summary>
        /// Gets the output values.
        /// </summary>
        public ObservableCollection<OutputValue> OutputValues { get; private set; }

        /// <summary>
        /// Gets the constant values.
        /// </summary>
        public ObservableCollection<EmbeddedDataObject> ConstantValues { get; private set; }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the AddScript command.
        /// </summary>
        public ICommand AddScriptCommand
        {
            // Each command is created on first access and cached in its field.
            get { return m_addScriptCommand ?? (m_addScriptCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("AddNewScript"))); }
        }

        /// <summary>
        /// Gets the ImportScript command.
        /// </summary>
        public ICommand ImportScriptCommand
        {
            get { return m_importScriptCommand ?? (m_importScriptCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptToImportScript"))); }
        }

        /// <summary>
        /// Gets the AddConstant command.
        /// </summary>
        public ICommand AddConstantCommand
        {
            get
            {
                return m_addConstantCommand ?? (m_addConstantCommand = new RelayCommand(() =>
                {
                    var newConstant = new EmbeddedDataObject
                    {
                        Tag = MainModel.Instance.GetUniqueTag("New Constant"),
                        Description = ""
                    };
                    // Added to the schema and to the bound collection separately because the two
                    // are distinct lists.
                    MainModel.Instance.Schema.EmbeddedDataObjects.Add(newConstant);
                    ConstantValues.Add(newConstant);
                }));
            }
        }

        /// <summary>
        /// Gets the DeleteConstant command.
        /// </summary>
        public ICommand DeleteConstantCommand
        {
            get { return m_deleteConstantCommand ?? (m_deleteConstantCommand = new RelayCommand<string>(s => App.Messenger.NotifyColleagues("PromptToDeleteConstant", s))); }
        }

        #endregion

        /// <summary>
        /// Updates the model after an external change.
        /// </summary>
        protected override void LoadSchema()
        {
            // Runs on "UpdateModelData" through the base class, reloading constants from the
            // current schema and rebuilding the scripts.
            ConstantValues.ReplaceAll(MainModel.Instance.Schema.EmbeddedDataObjects);
            RefreshScripts();
        }

        /// <summary>
        /// Removes the constant with the specified tag.
        /// </summary>
        /// <param name="tag">The tag.</param>
        private void DeleteConstant(string tag)
        {
            // Single throws if no constant, or more than one, has this tag, so tags must be unique
            // here.
            MainModel.Instance.Schema.EmbeddedDataObjects.Remove(MainModel.Instance.Schema.EmbeddedDataObjects.Single(x => x.Tag == tag));
            ConstantValues.Remove(ConstantValues.Single(x => x.Tag == tag));
            // This class also listens for "ConstantsChanged", so deleting triggers a full output
            // refresh.
            App.Messenger.NotifyColleagues("ConstantsChanged");
        }

        /// <summary>
        /// Refreshes the output values.
        /// </summary>
        private void RefreshOutputValues()
        {
            RefreshOutputValues(true);
        }

        /// <summary>
        /// Refreshes the output values
        /// </summary>
        /// <param name="fullUpdate">if set to <c>true</c> [full update].</param>
        private void RefreshOutputValues(bool fullUpdate)
        {
            App.BusyManager.Run(() => RunRefresh(fullUpdate));
        }

        private void RunRefresh(bool fullUpdate)
        {
            // Keyed by output tag; merges tokens read from report objects with outputs produced by
            // the analysis.
            var outputValues = new Dictionary<string, OutputValue>();
            foreach (var r in MainModel.Instance.Schema.ReportObjects)
            {
                var tokens = IOManager.ReportObjectFactory.ReadTokens(r);
                foreach (var t in tokens)
                {
                    // A token used by several reports collects all of them; for example report A
                    // with tokens X and Y and report B with Y give X:[A] and Y:[A,B].
                    if (outputValues.ContainsKey(t))
                        outputValues[t].AddReport(r);
                    else
                        outputValues[t] = OutputValue.Create(t, r);
                }
            }

            if (fullUpdate)
            {
                // Groups without a full path are dropped, so unselected input files are not
                // analysed.
                var scriptSources = GetScriptSources().Where(f => !string.IsNullOrEmpty(f.File));
                Log.Instance.WriteInfo($"Analyzing {scriptSources.Count()} files");
                // Cleared before the analysis so the merge below reads only outputs present after
                // this run.
                MainModel.Instance.Schema.OutputDataObjects.Clear();
                var analysisResult = IOManager.SchemaEngine.RunAnalysis(scriptSources);
                // Each script's status is looked up in the analysis result by its tag.
                Scripts.ToList().ForEach(s => s.LastRunSuccessful = analysisResult.GetScriptResult(s.Tag));
                App.Messenger.NotifyColleagues("AnalysisComplete");
            }

            foreach (var o in MainModel.Instance.Schema.OutputDataObjects)
            {
                // An output referenced by reports gets its data attached and its ReportTag set to
                // the comma-joined report tags, e.g. "A,B".
                if (outputValues.ContainsKey(o.Tag))
                {
                    var value = outputValues[o.Tag];
                    value.Update(o);
                    o.ReportTag = string.Join(",", value.Reports.Select(r => r.Tag));
                }
                else
                {
                    // An output no report references gets an entry with no reports, so its Usage
                    // is Unused; tokens with no matching output keep null Data and show as
                    // Missing.
                    outputValues[o.Tag] = OutputValue.Create(o);
                }
            }

            // Replaces the bound collection's contents in dictionary order.
            OutputValues.ReplaceAll(outputValues.Values);
        }

        private void RefreshScripts()
        {
            Scripts.Clear();
            var order = 0;
            // Renumbers the schema's process objects to consecutive orders from zero while keeping
            // their relative order; orders 5, 2, 9 become 1, 0, 2.
            MainModel.Instance.Schema.ProcessObjects.OrderBy(p => p.Order).ToList().ForEach(o =>
            {
                o.Order = order++;
                Scripts.Add(new AnalysisScript(o));
            });
            // Every script rebuild ends with a full output refresh.
            RefreshOutputValues();
        }

        private void ImportScript(string path)
        {
            // The imported file's text goes to the editor as a new untagged script.
            App.Messenger.NotifyColleagues("EditScript", new AnalysisScript
            {
                Code = File.ReadAllText(path)
            });
        }

        private void GenerateReports()
        {
            try
            {
                // setup deployment mode
                ModelIdentityInfo.DeploymentMode = "Development";

                // Reports are generated only when the schema is complete and valid and input
                // groups have been supplied; otherwise the consistency description is reported.
                var consistencyResult = IOManager.SchemaEngine.CheckConsistency();
                if (consistencyResult.SchemaState == SchemaState.Complete_Valid && m_inputFiles != null)
                {
                    // Input groups with no selected file are listed by tag; the wording differs
                    // for one missing tag and for several.
                    var missingFiles = m_inputFiles.Where(f => string.IsNullOrEmpty(f.FullPath)).Select(f => f.Tag);
                    if (missingFiles.Any())
                    {
                        if (missingFiles.Count() > 1)
                        {
                            App.Messenger.NotifyColleagues("GenerateReportsComplete", $"Unable to generate report(s). Please go to the Input View and select input files for file tags:\r\n\r\n{string.Join("\r\n", missingFiles)}");
                        }
                        else
                        {
                            App.Messenger.NotifyColleagues("GenerateReportsComplete", $"Unable to generate report(s). Please select an input file for file tag \"{missingFiles.First()}\".");
                        }
                    }
                    else
                    {
                        // Every input group's path is passed as a sample file.
                        App.BusyManager.Run(() => IOManager.SchemaEngine.GenerateReports(GetSampleFiles(), false));
                        App.Messenger.NotifyColleagues("GenerateReportsComplete", "Reports generated successfully.");
                    }
                }
                else
                {
                    App.Messenger.NotifyColleagues("GenerateReportsComplete", $"Unable to generate reports. {consistencyResult.StateDescription}");
                }
            }
            catch (BuiltInTestException)
            {
                App.ReportError("Unable to generate reports. Built-in tests detected one or more errors.");
            }
            catch (ReportGenerationException ex)
            {
                App.ReportError("Unable to generate reports due to one or more errors", ex.Errors);
            }
        }

        private IEnumerable<ScriptSource> GetScriptSources()
        {
            if (m_inputFiles != null && m_inputFiles.Any())
            {
                // Yields one source per non-placeholder file, pairing the group's path with the
                // file's source object tag.
                return m_inputFiles.SelectMany(g => g.Files.Where(f => !f.MySourceObject.FileInfo.IsPlaceholder).Select(f => new ScriptSource {File = g.FullPath, Tag = f.MySourceObject.Tag}));
            }
            return new ScriptSource[0];
        }

        private IEnumerable<string> GetSampleFiles()
        {
            if (m_inputFiles != null && m_inputFiles.Any())
            {
                // One path per input group, including empty ones.
                return m_inputFiles.Select(i => i.FullPath);
            }
            return new string[0];
        }
    }
}
