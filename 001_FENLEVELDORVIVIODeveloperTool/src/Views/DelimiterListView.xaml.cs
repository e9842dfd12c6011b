using System.Windows;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    /// <summary>
    /// Edits the delimiters of a text input file; OK saves them through the view model's command.
    /// The Width is fixed because the opener places the dialog by it.
    /// </summary>
    public partial class DelimiterListView : Window
    {
        public DelimiterListView()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
