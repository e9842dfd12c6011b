using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    /// <summary>
    ///  A view model to manage report templates for the template/document assignment view.
    /// </summary>
    public class ReportTemplateViewModel : ObservableObject
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportTemplateViewModel"/> class.
        /// </summary>
        public ReportTemplateViewModel()
        {
            App.Messenger.Register<XpsDocument>("ReportImageReady", d =>
            {
                // Report is null until the first "ReportImageReady" message, and each later
                // message replaces the shown document.
                Report = d.GetFixedDocumentSequence();
                // Report has a private auto setter, so the change is raised by hand.
                RaisePropertyChanged("Report");
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the report.
        /// </summary>
        public FixedDocumentSequence Report { get; private set; }

        #endregion
    }
}
