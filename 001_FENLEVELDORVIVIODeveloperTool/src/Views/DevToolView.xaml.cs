/*
 * Code-behind for a user control whose layout and bindings come entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.Utilities;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
    /// <summary>
    /// Interaction logic for DevToolView.xaml
    /// </summary>
    public partial class DevToolView : UserControl
    {
        public DevToolView()
        {
            // Builds the markup's visual tree; named elements from the markup exist only after
            // this call.
            InitializeComponent();
        }

        private void SourceFilesView_Loaded(object sender, RoutedEventArgs e)
        {   
        }
    }
}
