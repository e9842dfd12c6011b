/*
 * Represents one input-file row: the schema tag it stands for, the directory group it belongs to,
 * and the chosen path, with the file name derived from the path. Setters notify only when the
 * value actually changes.
 */
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using System.IO;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class AnalysisFile : ObservableObject
    {
        #region Fields

        private string m_tag;

        #endregion

        #region Properties

        public string Tag
        {
            get { return m_tag; }
            set
            {
                if (m_tag != value)
                {
                    m_tag = value;
                    RaisePropertyChanged("Tag");
                }
            }
        }

        public string FullPath
        {
            get { return m_fullPath; }
            set
            {
                if (m_fullPath != value)
                {
                    m_fullPath = value;
                    RaisePropertyChanged("FullPath");
                    // FileName is computed from FullPath, so it must be announced whenever the
                    // path changes or the view keeps the old name.
                    RaisePropertyChanged("FileName");
                }
            }
        }

        public string FileName
        {
            // A null path, as on a placeholder row, gives a null name.
            get { return Path.GetFileName(FullPath); }
        }

        public string Directory
        {
            get { return m_directory; }
            set
            {
                if (m_directory != value)
                {
                    m_directory = value;
                    RaisePropertyChanged("Directory");
                }
            }
        }

        public override string ToString()
        {
            // A row with tag "A" and path "C:\d\f.bin" prints as "[A] C:\d\f.bin"; a placeholder
            // prints "[A] ".
            return string.Format("[{0}] {1}", Tag, FullPath);
        }

        private string m_fullPath;
        private string m_directory;

        #endregion
    }
}
