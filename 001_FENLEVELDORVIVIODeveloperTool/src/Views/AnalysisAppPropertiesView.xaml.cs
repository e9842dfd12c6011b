using System.ComponentModel;
using System.Windows;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    /// <summary>
    /// Edits the analysis app's properties; the dialog is accepted once the view model has saved
    /// them.
    /// </summary>
    public partial class AnalysisAppPropertiesView : Window
    {
        public AnalysisAppPropertiesView()
        {
            InitializeComponent();
            App.Messenger.Register(AppMessage.AnalysisAppPropertiesSaved, () => DialogResult = true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            App.Messenger.UnregisterAll(this);
        }
    }
}
