/*
 * Supplies the file pickers, confirmation boxes and report window behind the source files screen,
 * driven by the app-wide messenger. The constructor registers a handler for each prompt message.
 * Each handler shows a dialog and, only when the user accepts, sends a reply message carrying the
 * chosen path or the item to remove. Cancelling sends nothing.
 */
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.Framework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    /// <summary>
    /// Interaction logic for SourceFilesView.xaml
    /// </summary>
    public partial class SourceFilesView
    {
        #region Constructor

        public SourceFilesView()
        {
            InitializeComponent();

            // Messages are matched by string name, so these names must match the senders' names
            // exactly; each view instance registers its own handlers.
            App.Messenger.Register("PromptForInputFile", () =>
                this.PromptForFile("Excel Files|*.xls;*.xlsx|Text Files|*.txt;*.csv|Documents|*.doc;*.docx;*.pdf|All Files|*.*",
                                    "AddSampleInputFile"));

            App.Messenger.Register<IInputFileGroup>("PromptToDeleteInputFile", PromptToDeleteInputFile);

            App.Messenger.Register("PromptForReportFile", () =>
                this.PromptForFile("Word Files|*.doc;*.docx", "AddOutputFile"));

            App.Messenger.Register<ReportObject>("PromptToDeleteReportFile", PromptToDeleteReportFile);

            // Open the report view
            App.Messenger.Register<XpsDocument>("ShowReport", d =>
            {
                var reportView = new ReportTemplateView();
                // The document is forwarded after the report window is constructed but before the
                // blocking modal call, so it is sent while that window exists.
                App.Messenger.NotifyColleagues("ReportImageReady", d);
                reportView.ShowDialog(this as UserControl);
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// The filter takes "label|patterns" pairs. The reply message carries the full path of the
        /// selected file.
        /// </summary>
        private void PromptForFile(string filter, string responseMessage)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter };

            // Get the file path
            if (dialog.ShowDialog().Value)
            {
                App.Messenger.NotifyColleagues(responseMessage, dialog.FileName);
            }
        }

        private void PromptToDeleteInputFile(IInputFileGroup file)
        {
            // Passing the containing window as owner keeps the box modal over it. The removal
            // itself happens wherever ConfirmDeleteInputFile is handled.
            if (MessageBox.Show(Window.GetWindow(this), "Are you sure you want to remove this input file?",
                "Remove Input File", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                App.Messenger.NotifyColleagues("ConfirmDeleteInputFile", file);
            }
        }

        /// <summary>
        /// Same flow as input deletion, but the prompt is named "ReportFile" while the reply is
        /// named "ConfirmDeleteOutputFile".
        /// </summary>
        private void PromptToDeleteReportFile(ReportObject file)
        {
            if (MessageBox.Show(Window.GetWindow(this), "Are you sure you want to remove this output file?",
                "Remove Output File", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                App.Messenger.NotifyColleagues("ConfirmDeleteOutputFile", file);
            }
        }

        #endregion
    }
}
