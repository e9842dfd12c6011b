/*
 * A recent-file entry that shows the file name without its extension and, when opened, sends its
 * full path as "ImportFile".
 */
using System.IO;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using FENLEVEL.DORVIVIO.DeveloperTool.Resources;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class FileHistoryItem
    {
        public FileHistoryItem(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public ICommand OpenCommand
        {
            get { return m_openCommand ?? (m_openCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("ImportFile", Path))); }
        }

        public override string ToString()
        {
            // Fully qualified because the Path property hides the System.IO.Path class here;
            // "C:\x\data.json" shows as "data".
            return System.IO.Path.GetFileNameWithoutExtension(Path);
        }

        private ICommand m_openCommand;
    }
}
