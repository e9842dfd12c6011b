using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System.Collections.Generic;
using System.Linq;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    /// <summary>
    /// An output value that can be assigned to a reference document.
    /// </summary>
    public class OutputValue : ObservableObject
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputValue"/> class.
        /// </summary>
        public OutputValue()
        {
            // Reports is never null, so Usage and AllReports can enumerate it without checks.
            Reports = new List<ReportObject>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets the usage.
        /// </summary>
        public OutputValueUsage Usage
        {
            get
            {
                // Missing takes precedence: a value with no output object is Missing even when
                // reports use it.
                if (Data == null)
                    return OutputValueUsage.Missing;
                return Reports.Any() ? OutputValueUsage.Used : OutputValueUsage.Unused;
            }
        }

        /// <summary>
        /// Gets the reports that use this value.
        /// </summary>
        public IList<ReportObject> Reports { get; private set; }

        /// <summary>
        /// Gets the output data object for this output value.
        /// </summary>
        public OutputDataObject Data { get; private set; }

        /// <summary>
        /// Gets a string of all reports this output value is being used in.
        /// </summary>
        public string AllReports
        {
            get
            {
                // Uses each report's ToString, so the text depends on how ReportObject formats
                // itself.
                return string.Join(", ", Reports.ToList());
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates an output value for the specified report.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="report">The report.</param>
        /// <returns></returns>
        public static OutputValue Create(string tag, ReportObject report)
        {
            // Data stays null, so Usage is Missing until Update supplies an output object.
            var outputValue = new OutputValue {Tag = tag};
            outputValue.Reports.Add(report);
            return outputValue;
        }

        /// <summary>
        /// Creates an output value for the specified schema output.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        /// <returns></returns>
        public static OutputValue Create(OutputDataObject dataObject)
        {
            // Reports starts empty, so Usage is Unused until a report is added.
            var outputValue = new OutputValue {Tag = dataObject.Tag, Data = dataObject};
            return outputValue;
        }

        /// <summary>
        /// Adds a certain report to this output value.
        /// </summary>
        /// <param name="report">The report.</param>
        public void AddReport(ReportObject report)
        {
            Reports.Add(report);
            // Both derived properties depend on Reports, so both are raised on every add.
            RaisePropertyChanged("AllReports");
            RaisePropertyChanged("Usage");
        }

        /// <summary>
        /// Updates the schema value represented by this output value.
        /// </summary>
        /// <param name="dataObject">The data object.</param>
        public void Update(OutputDataObject dataObject)
        {
            // Replaces only Data; the reports already collected are kept.
            Data = dataObject;
            RaisePropertyChanged("Usage");
            RaisePropertyChanged("Data");
        }

        #endregion
    }
}
