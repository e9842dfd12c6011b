using System.Windows;
using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Extensions
{
    internal static class ToolbarExtensions
    {
        /// <summary>
        /// Modifies a ToolBar to remove the overflow button completely.
        /// </summary>
        /// <param name="toolBar">
        /// The tool bar to be modified.
        /// </param>
        public static void RemoveOverflow(this ToolBar toolBar)
        {
            // FindName returns null for parts the template lacks, so each part is checked before
            // use.
            FrameworkElement overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            FrameworkElement mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                // The border's margin is reset to zero on all sides.
                mainPanelBorder.Margin = new Thickness();
            }
        }
    }
}
