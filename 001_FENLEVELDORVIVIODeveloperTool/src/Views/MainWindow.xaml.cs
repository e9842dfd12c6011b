/*
 * Main application window that turns messenger requests into message boxes and file dialogs,
 * answering each prompt request through its Respond call. Closing works as a handshake:
 * Window_Closing publishes PromptToCloseApplication and cancels the close unless a
 * FinishApplicationClose message has cleared m_cancelClose by the time that call returns. The same
 * closing handler records the application-end accounting event.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.Accounting;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Closing flag. It is reset to true on each closing attempt and cleared only by
        /// FinishApplicationClose.
        /// </summary>
        private bool m_cancelClose = true;

        public MainWindow()
        {
            InitializeComponent();

            toolbar.Loaded += (s, e) => ((ToolBar)s).RemoveOverflow();
            // Keeps the newest log message in view whenever the log collection changes.
            Log.Instance.Messages.CollectionChanged += (s, e) => messageLogScrollViewer.ScrollToEnd();
            // Errors and warnings appear as modal boxes owned by this window, with the hand and
            // exclamation icons respectively.
            App.Messenger.Register<string>("ErrorMessage", s => MessageBox.Show(this, s, App.Name, MessageBoxButton.OK, MessageBoxImage.Hand));
            App.Messenger.Register<string>("WarningMessage", s => MessageBox.Show(this, s, App.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation));
            App.Messenger.Register<PrompterArg<object>>("PromptForImportFile", Import);
            App.Messenger.Register<PrompterArg<object>>("PromptForExportFile", Export);
            App.Messenger.Register<PrompterArg<FilePromptRequest>>("PromptToSaveChanges", PromptToSave);
            App.Messenger.Register<PrompterArg<object>>("PromptForGeneratedExeFile", PromptForExe);
            // Unlike the other boxes here, these two pass no owner window.
            App.Messenger.Register("NotImplemented", () => MessageBox.Show("Not Implemented", "Not Implemented"));
            App.Messenger.Register("InvalidLicense", () => MessageBox.Show("Invalid License", "Invalid License", MessageBoxButton.OK, MessageBoxImage.Exclamation));
            App.Messenger.Register("FinishApplicationClose", () => m_cancelClose = false);
            App.Messenger.Register<string>("GenerateReportsComplete", s => MessageBox.Show(this, s.Trim(), "Generate Reports", MessageBoxButton.OK, MessageBoxImage.Information));
            App.Messenger.Register<string>("ImportFileError", s => MessageBox.Show(this, s, "Import Schema", MessageBoxButton.OK, MessageBoxImage.Hand));
            App.Messenger.Register<string>("ConsistencyCheck_VALID_Result", ReportConsistencyCheckValidResult);
            App.Messenger.Register<string>("ConsistencyCheck_INVALID_Result", ReportConsistencyCheckInvalidResult);
            App.Messenger.Register<string>("GenerateExeResult", ReportExeGenerationResult);
        }

        private void HelpAbout_Click(object sender, RoutedEventArgs e)
        {
            new AboutDevTool().ShowDialog(this);
        }

        private void PromptToSave(FENLEVEL.DORVIVIO.DeveloperTool.Utilities.PrompterArg<FENLEVEL.DORVIVIO.DeveloperTool.Utilities.FilePromptRequest> request)
        {
            // Yes asks for a save path, No declines saving, and Cancel or closing the box cancels.
            // If the save dialog is dismissed, Save receives a null path.
            var result = MessageBox.Show(this, string.Format("Do you want to save changes to {0}?", request.RequestValue.DisplayName), "Save Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (request.RequestValue.PathIsKnown)
                    {
                        request.Respond(FENLEVEL.DORVIVIO.DeveloperTool.Utilities.FilePromptResponse.Save(ShowSavePrompt()));
                    }
                    else
                    {
                        request.Respond(FilePromptResponse.Save(ShowSavePrompt()));
                    }
                    break;

                case MessageBoxResult.No:
                    request.Respond(FilePromptResponse.DoNotSave);
                    break;

                default:
                    request.Respond(FilePromptResponse.Cancel);
                    break;
            }
        }

        private void Import(PrompterArg<object> request)
        {
            // Responds with the chosen XML path, or with null when the dialog is cancelled, so the
            // requester always gets an answer.
            var dialog = new OpenFileDialog
            {
                Filter = "XML Files|*.xml"
            };
            var val = dialog.ShowDialog();
            request.Respond(val.HasValue && val.Value ? dialog.FileName : null);
        }

        private void Export(PrompterArg<object> request)
        {
            request.Respond(ShowSavePrompt());
        }

        /// <summary>
        /// Shared by Export and PromptToSave. Returns null when the dialog is cancelled or closed.
        /// </summary>
        private string ShowSavePrompt()
        {
            var dialog = new SaveFileDialog
            {
                Filter = "XML Files|*.xml"
            };
            var val = dialog.ShowDialog();
            return val.HasValue && val.Value ? dialog.FileName : null;
        }

        private void PromptForExe(PrompterArg<object> request) {
            // The application properties must be accepted first; the executable path is asked for
            // only after that.
            var dlg = new AnalysisAppPropertiesView();
            bool? res = dlg.ShowDialog(this);
            if (!res.HasValue || !res.Value) return;
            var saveExeDlg = new SaveFileDialog
            {
                Filter = "Executable Files|*.exe",
                FileName = "DataAnalyzer.exe",
                Title = "DORVIVIO Application"
            };
            var val = saveExeDlg.ShowDialog();
            // No response is sent when either dialog is cancelled, so the request is left
            // unanswered.
            if (val.HasValue && val.Value) {
                request.Respond(saveExeDlg.FileName);
            } 
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reset before each attempt, since an earlier FinishApplicationClose may already have
            // cleared the flag.
            m_cancelClose = true;
            App.Messenger.NotifyColleagues("PromptToCloseApplication");
            // The close is cancelled unless the flag was cleared by the time NotifyColleagues
            // returned.
            e.Cancel = m_cancelClose;

            // Recorded on every closing attempt, including attempts cancelled just above.
            DORVIVIOHost.Instance.Accounting.AddEvent(Event.App_End, string.Empty);
        }

        private void ReportConsistencyCheckValidResult(string result)
        {
            MessageBox.Show(this, result, "Check Schema Consistency", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ReportConsistencyCheckInvalidResult(string result)
        {
            MessageBox.Show(this, result, "Check Schema Consistency", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void ReportExeGenerationResult(string result) {
            MessageBox.Show(this, result, "Generate DORVIVIO Analysis App", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the message log scrolled to its newest entries.
            messageLogScrollViewer.ScrollToEnd();
        }

        private void DevToolView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void DevToolView_Loaded_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
