using System.Windows;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    /// <summary>
    /// The Developer Tool's name and version; its Close button cancels the dialog.
    /// </summary>
    public partial class AboutDevTool : Window
    {
        public AboutDevTool()
        {
            InitializeComponent();
        }
    }
}
