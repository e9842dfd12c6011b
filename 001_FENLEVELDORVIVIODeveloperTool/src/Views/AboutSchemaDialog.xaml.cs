using System.Windows;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    /// <summary>
    /// The embedded schema's configuration; its Close button cancels the dialog.
    /// </summary>
    public partial class AboutSchemaDialog : Window
    {
        public AboutSchemaDialog()
        {
            InitializeComponent();
        }
    }
}
