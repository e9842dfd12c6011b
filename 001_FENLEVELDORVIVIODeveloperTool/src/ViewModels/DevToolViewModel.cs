/*
 * Main-window view model for the developer tool. It treats the current schema as unsaved by
 * comparing a fresh serialization of the model with the XML last read or written. It runs new,
 * import, export and exit flows that first offer to save unsaved work, and it reruns the
 * consistency check silently whenever a messenger event reports an edit. Commands are created
 * lazily on first access and route to private methods, most of which stop with an InvalidLicense
 * notification when App.Licensed is false. Panel and toolbar heights are derived from their
 * visibility flags, and progress updates arrive through the messenger.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
	public class DevToolViewModel : ObservableObject
	{
		/// <summary>
		/// Set only from a consistency check result; GenerateReportsCommand and GenerateExeCommand
		/// can execute only while it is Complete_Valid.
		/// </summary>
		private SchemaState m_SchemaState;
		private string m_SchemaStateDescription;

		private ICommand m_expandCommand;
		private ICommand m_collapseCommand;
		private ICommand m_importModelCommand;
		private ICommand m_exportModelCommand;
		private ICommand m_exportModelAsCommand;
		private ICommand m_exitCommand;
		private ICommand m_hideMessagePanelCommand;
		private ICommand m_hideToolbarCommand;
		private ICommand m_newModelCommand;
		private ICommand m_generateReportsCommand;
		private ICommand m_generateExeCommand;
		private ICommand m_checkConsistencyCommand;
		private ICommand m_openUserGuideCommand;

		private bool m_isExpanded = true;
		private bool m_messagePanelVisible = true;
		private bool m_toolbarVisible = true;
		/// <summary>
		/// Remembered heights used while each area is visible; hiding an area does not overwrite
		/// them, so showing it again restores the same size.
		/// </summary>
		private GridLength m_messagePanelHeight = new GridLength(100);
		private GridLength m_toolbarHeight = new GridLength(65);

		public DevToolViewModel()
		{
			ExportPath = "";
			LastKnownXml = "";
			// Seeded from the persisted history; HasRecentFilesList is computed from this
			// collection, so its change notification is raised on every collection change.
			FileHistory = new ObservableCollection<FileHistoryItem>(IOManager.FileHistory.LoadFileHistory());
			FileHistory.CollectionChanged += (s, e) => RaisePropertyChanged("HasRecentFilesList");

			// Closing requested elsewhere goes through Exit, which sends FinishApplicationClose
			// only after the save prompt allows it.
			App.Messenger.Register("PromptToCloseApplication", Exit);
			// UpdateModelData is sent at construction only in dev-tool mode.
			if (DORVIVIOHost.Instance.Diagnostic.IsDevToolMode())
			{
				App.Messenger.NotifyColleagues("UpdateModelData");
			}
			App.Messenger.Register<string>("ImportFile", Import);
			// Each edit-related message reruns the check in silent mode, so SchemaState and its
			// description stay current without writing to the log.
			App.Messenger.Register<string>("UpdateSampleInputFile", x => CheckConsistency(true));
			App.Messenger.Register<InputDataElement>("AddInputDataElement", x => CheckConsistency(true));
			App.Messenger.Register("UpdateInputFileColumns", () => CheckConsistency(true));
			App.Messenger.Register<string>("DelimitersUpdated", x => CheckConsistency(true));
			App.Messenger.Register("ReportObjectsModified", () => CheckConsistency(true));
			App.Messenger.Register("ScriptChanged", () => CheckConsistency(true));
			App.Messenger.Register("ConstantsChanged", () => CheckConsistency(true));
			App.Messenger.Register("AnalysisComplete", () => CheckConsistency(true));
			// A negative value steps the bar: below 100 it gains 10, otherwise it resets to 50.
			// For example, from 95 it goes to 105 and on the next step to 50. A non-negative value
			// is shown as given.
			App.Messenger.Register<int>("ProgressBar",
									 s =>
										 {
												if (s < 0)
												{
													if (ProgressBar < 100)
														ProgressBar += 10;
													else
														ProgressBar = 50;
												}
												else
												{
													ProgressBar = s;
												}
												// ProgressBar is an auto-property with no
												// notification, so the change must be raised here
												// for bindings to update.
												RaisePropertyChanged("ProgressBar");
										 });
		}

		/// <summary>
		/// Exposes the shared log's collection itself, so views bound here see messages written by
		/// any code through Log.Instance.
		/// </summary>
		public ObservableCollection<Message> MessageLog
		{
			get { return Log.Instance.Messages; }
		}

		public ObservableCollection<FileHistoryItem> FileHistory { get; private set; }

		public string ExportPath { get; set; }

		public string LastKnownXml { get; set; }

		public bool HasRecentFilesList
		{
			get { return FileHistory.Any(); }
		}

		public SchemaState SchemaState
		{
			get { return m_SchemaState; }
			set
			{
				if (m_SchemaState != value)
				{
					m_SchemaState = value;
					RaisePropertyChanged("SchemaState");
				}
			}
		}

		public string SchemaStateDescription
		{
			get { return m_SchemaStateDescription; }
			set
			{
				if (m_SchemaStateDescription != value)
				{
					m_SchemaStateDescription = value;
					RaisePropertyChanged("SchemaStateDescription");
				}
			}
		}

		/// <summary>
		/// Setting this from anywhere but the messenger handler does not notify bindings.
		/// </summary>
		public int ProgressBar { get; set; }

		public GridLength MessagePanelHeight
		{
			// A hidden message panel falls back to Auto height rather than zero.
			get { return MessagePanelVisible ? m_messagePanelHeight : GridLength.Auto; }
			set
			{
				m_messagePanelHeight = value;
				RaisePropertyChanged("MessagePanelHeight");
			}
		}

		public GridLength ToolbarHeight
		{
			// A hidden toolbar collapses to a zero-height row.
			get { return ToolbarVisible ? m_toolbarHeight : new GridLength(0); }
			set
			{
				m_toolbarHeight = value;
				RaisePropertyChanged("ToolbarHeight");
			}
		}

		public bool IsExpanded
		{
			get { return m_isExpanded; }
			set
			{
				// Returning early on an unchanged value avoids raising both notifications for no
				// change.
				if (value == m_isExpanded) return;
				m_isExpanded = value;
				RaisePropertyChanged("IsExpanded");
				RaisePropertyChanged("IsCollapsed");
			}
		}

		public bool IsCollapsed
		{
			get { return !IsExpanded; }
			// Stored only through IsExpanded, so both properties always stay opposite and notify
			// together.
			set { IsExpanded = !value; }
		}

		public bool MessagePanelVisible
		{
			get { return m_messagePanelVisible; }
			set
			{
				if (m_messagePanelVisible != value)
				{
					m_messagePanelVisible = value;
					RaisePropertyChanged("MessagePanelVisible");
					// MessagePanelHeight is derived from this flag, so its binding must be
					// refreshed as well.
					RaisePropertyChanged("MessagePanelHeight");
				}
			}
		}

		public bool ToolbarVisible
		{
			get { return m_toolbarVisible; }
			set
			{
				if (m_toolbarVisible != value)
				{
					m_toolbarVisible = value;
					RaisePropertyChanged("ToolbarVisible");
					// ToolbarHeight is derived from this flag, so its binding must be refreshed as
					// well.
					RaisePropertyChanged("ToolbarHeight");
				}
			}
		}

		public string DisplayName
		{
			get
			{
				// Built from the license state and the export path. For example, unlicensed with
				// ExportPath "Plant.xml" gives "** TRIAL LICENSE **  Plant", and an empty path
				// gives "New Schema".
				var displayName = "";
				if (!App.Licensed)
					displayName += "** TRIAL LICENSE **  ";
				if (string.IsNullOrEmpty(ExportPath))
					displayName += "New Schema";
				else
					displayName += Path.GetFileNameWithoutExtension(ExportPath);

				return displayName;
			}
		}

		public ICommand HideMessagePanelCommand
		{
			get { return m_hideMessagePanelCommand ?? (m_hideMessagePanelCommand = new RelayCommand(() => MessagePanelVisible = false)); }
		}

		public ICommand HideToolbarCommand
		{
			get { return m_hideToolbarCommand ?? (m_hideToolbarCommand = new RelayCommand(() => ToolbarVisible = false)); }
		}

		public ICommand ExpandCommand
		{
			// Executable only while collapsed; CollapseCommand below is the mirror case.
			get { return m_expandCommand ?? (m_expandCommand = new RelayCommand(() => IsExpanded = true, () => IsCollapsed)); }
		}

		public ICommand CollapseCommand
		{
			get { return m_collapseCommand ?? (m_collapseCommand = new RelayCommand(() => IsCollapsed = true, () => IsExpanded)); }
		}

		public ICommand NewModelCommand
		{
			get { return m_newModelCommand ?? (m_newModelCommand = new RelayCommand(ResetModel)); }
		}

		public ICommand ImportModelCommand
		{
			get { return m_importModelCommand ?? (m_importModelCommand = new RelayCommand(Import)); }
		}

		public ICommand ExportModelCommand
		{
			// Passing ExportPath means a schema that has never been saved makes Export prompt for
			// a file, as Save As does; ExportModelAsCommand passes null to always prompt.
			get { return m_exportModelCommand ?? (m_exportModelCommand = new RelayCommand(() => Export(ExportPath))); }
		}

		public ICommand ExportModelAsCommand
		{
			get { return m_exportModelAsCommand ?? (m_exportModelAsCommand = new RelayCommand(() => Export(null))); }
		}

		public ICommand ExitCommand
		{
			get { return m_exitCommand ?? (m_exitCommand = new RelayCommand(PromptExit)); }
		}

		public ICommand GenerateReportsCommand
		{
			get { return m_generateReportsCommand ?? (m_generateReportsCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("GenerateReports"), () => SchemaState == SchemaState.Complete_Valid)); }
		}

		public ICommand GenerateExeCommand
		{
			get { return m_generateExeCommand ?? (m_generateExeCommand = new RelayCommand(GenerateExe, () => SchemaState == SchemaState.Complete_Valid)); }
		}

		public ICommand CheckConsistencyCommand
		{
			get { return m_checkConsistencyCommand ?? (m_checkConsistencyCommand = new RelayCommand(() => CheckConsistency(false))); }
		}

		public ICommand OpenUserGuideCommand
		{
			get { return m_openUserGuideCommand ?? (m_openUserGuideCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("NotImplemented"))); }
		}

		/// <summary>
		/// With no baseline XML, an empty schema counts as clean and a non-empty one as dirty.
		/// Otherwise the model is serialized again and compared with LastKnownXml, ignoring case.
		/// </summary>
		public bool IsDirty()
		{
			if (string.IsNullOrEmpty(LastKnownXml) && MainModel.Instance.Schema.IsEmpty())
				return false;
			if (string.IsNullOrEmpty(LastKnownXml) && !MainModel.Instance.Schema.IsEmpty())
				return true;

			var xml = IOManager.ModelDataImporterExporter.WriteToString();
			return !xml.Equals(LastKnownXml, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Returns true when nothing is unsaved or the user picks Save or DoNotSave. Any other
		/// prompt result keeps the schema open. Save exports to the path from the prompt, and
		/// Export asks for a file if that path is empty.
		/// </summary>
		private bool SafeToCloseSchema()
		{
			var safeToClose = false;

			if (IsDirty())
			{
				var response = Prompter.RequestFilePrompt("PromptToSaveChanges", DisplayName, ExportPath);
				switch (response.Result)
				{
					case FilePromptResponse.FilePromptResult.Save:
						Export(response.Path);
						safeToClose = true;
						break;

					case FilePromptResponse.FilePromptResult.DoNotSave:
						safeToClose = true;
						break;
				}
			}
			else
			{
				safeToClose = true;
			}

			return safeToClose;
		}

		/// <summary>
		/// Prompt the user to save changes then close the application.
		/// </summary>
		private void PromptExit()
		{
			if (SafeToCloseSchema())
			{
				// Ends the process directly instead of going through the FinishApplicationClose
				// message used by Exit.
				Process.GetCurrentProcess().Kill();
			}
		}

		private void Exit()
		{
			if (SafeToCloseSchema())
			{
				App.Messenger.NotifyColleagues("FinishApplicationClose");
			}
		}

		private void Export(string path)
		{
			if (!App.Licensed)
			{
				App.Messenger.NotifyColleagues("InvalidLicense");
				return;
			}

            // If path is empty then request it...
            if (string.IsNullOrEmpty(path))
			{
				path = Prompter.Request<string>("PromptForExportFile");
			}

			// If not empty (cancelled) then do the export
			if (!string.IsNullOrEmpty(path))
			{
				// Export model and remember the exported content
				ExportPath = path;
				// The baseline becomes the string returned by WriteToFile, so IsDirty compares
				// against the content that was written. DisplayName is refreshed because it
				// reflects the new ExportPath.
				LastKnownXml = App.BusyManager.Run(() =>
											 {
												 return IOManager.ModelDataImporterExporter.WriteToFile(path);
											 });
				RaisePropertyChanged("DisplayName");
			}
		}

		private void Import()
		{
			if (!App.Licensed)
			{
				App.Messenger.NotifyColleagues("InvalidLicense");
				return;
			}

			// If yes or no then do the import...
			if (SafeToCloseSchema())
			{
				var path = Prompter.Request<string>("PromptForImportFile");
				if (!string.IsNullOrEmpty(path))
				{
					Import(path);
				}
			}
		}

		private void Import(string path)
		{
			if (!App.Licensed)
			{
				App.Messenger.NotifyColleagues("InvalidLicense");
				return;
			}

			// The history entry and ExportPath are updated before the file is read.
			IOManager.FileHistory.UpdateFileHistory(FileHistory, path);
			ExportPath = path;

			var data =
				App.BusyManager.Run(() =>
				{
					return IOManager.ModelDataImporterExporter.ReadFromFile(path);
				});

			// Only non-empty data becomes the new baseline; UpdateModelData then tells other
			// listeners to reload from the model.
			if (!string.IsNullOrEmpty(data))
			{
				LastKnownXml = data;
				App.Messenger.NotifyColleagues("UpdateModelData");
				RaisePropertyChanged("DisplayName");
			}
		}

		private void ResetModel()
		{
			if (!App.Licensed)
			{
				App.Messenger.NotifyColleagues("InvalidLicense");
				return;
			}

			if (SafeToCloseSchema())
			{
				// Clearing the baseline makes IsDirty treat the empty schema as clean until it is
				// edited.
				LastKnownXml = "";
				ExportPath = "";
				MainModel.Instance.Schema.Reset();
				Log.Instance.WriteInfo("New Schema started");
				App.Messenger.NotifyColleagues("UpdateModelData");
				RaisePropertyChanged("DisplayName");
			}
		}

		/// <summary>
		/// Check the schema for consistency and display the results.
		/// </summary>
		/// <param name="silent">When true, does not display results</param>
		private void CheckConsistency(bool silent)
		{
			if (!App.Licensed)
			{
				App.Messenger.NotifyColleagues("InvalidLicense");
				return;
			}

			// The check runs under BusyManager, and its state and description are stored in every
			// mode; silent mode stops after this.
			var result = App.BusyManager.Run(() => IOManager.SchemaEngine.CheckConsistency());
			SchemaState = result.SchemaState;
			SchemaStateDescription = result.StateDescription;
			if (!silent)
			{
				// A non-empty message is logged as info when valid and as an error otherwise, and
				// its description is sent with the matching valid or invalid message.
				if (!string.IsNullOrEmpty(result.Message))
				{
					if (SchemaState == SchemaState.Complete_Valid)
					{
						Log.Instance.WriteInfo(result.Message);
						App.Messenger.NotifyColleagues("ConsistencyCheck_VALID_Result", result.StateDescription);
					}
					else
					{
						Log.Instance.WriteError(result.Message);
						App.Messenger.NotifyColleagues("ConsistencyCheck_INVALID_Result", result.StateDescription);
					}
				}
			}
		}

		private void GenerateExe()
		{
			if (!App.Licensed)
			{
				App.Messenger.NotifyColleagues("InvalidLicense");
				return;
			}
			
			var path = Prompter.Request<string>("PromptForGeneratedExeFile");
			// A cancelled file prompt generates nothing; otherwise generation runs under
			// BusyManager with the chosen path.
			if (!string.IsNullOrEmpty(path))
			{
				App.BusyManager.Run(() => IOManager.SchemaEngine.GenerateExecutable(path));
			}
		}
	}
}
