/*
 * Converts between the semicolon-separated delimiter string used in messages and a one-per-line
 * text for editing. A "DelimiterUpdateRequested" message fills the editor. Save turns the lines
 * back into a semicolon list and sends it as "DelimitersUpdated". Both directions drop empty
 * entries and duplicates.
 */
using System;
using System.Linq;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class DelimiterListViewModel : ObservableObject
    {
        #region Constructors

        public DelimiterListViewModel()
        {
            // A null message is treated as empty; "a;b;;a" becomes "a", "b" on separate lines.
            App.Messenger.Register<string>("DelimiterUpdateRequested", s => Delimiters = string.Join("\r\n", (s ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct()));
        }

        #endregion

        #region Properties

        public string Delimiters
        {
            get { return m_delimiters; }
            set
            {
                if (value != m_delimiters)
                {
                    m_delimiters = value;
                    RaisePropertyChanged("Delimiters");
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// This saves the delimiters.
        /// </summary>
        public ICommand SaveCommand { get { return m_saveCommand ?? (m_saveCommand = new RelayCommand(Save)); } }

        #endregion

        #region Methods

        private void Save()
        {
            // Only CRLF separates lines, so lines split by a bare "\n" stay one entry. Lines "a",
            // "b", "a" become "a;b".
            App.Messenger.NotifyColleagues("DelimitersUpdated", string.Join(";", (Delimiters ?? "").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Distinct()));
        }

        #endregion

        #region Fields

        private ICommand m_saveCommand;
        private string m_delimiters = "";

        #endregion
    }
}
