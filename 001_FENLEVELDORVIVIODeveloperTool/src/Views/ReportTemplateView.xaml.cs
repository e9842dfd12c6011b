using System.Windows;
using System.Windows.Controls;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Views
{
	/// <summary>
	/// Interaction logic for ReportTemplateView.xaml
	/// </summary>
	public partial class ReportTemplateView : Window
	{
		/// <summary>
		/// Window whose layout is defined in ReportTemplateView.xaml.
		/// </summary>
		public ReportTemplateView()
		{
			InitializeComponent();
		}
    }
}
