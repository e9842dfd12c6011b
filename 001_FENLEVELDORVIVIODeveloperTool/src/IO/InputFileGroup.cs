using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENLEVEL.DORVIVIO.DeveloperTool.ViewModels;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.IO
{
    /// <summary>
    /// An InputFileGroup implementation based on an ObservableObject.
    /// </summary>
    /// <remarks>
    /// This class provides support for WPF MVVM data-binding by deriving from ObservableObject
    /// and raising the PropertyChanged event whenever the data is changed.
    /// </remarks>
    public class InputFileGroup : ObservableObject, IInputFileGroup
    {
        private string m_tag;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputFileGroup"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="hasTabs">if set to <c>true</c> [has tabs].</param>
        /// <param name="files">The files.</param>
        public InputFileGroup(string tag, bool hasTabs, params InputFile[] files)
        {
            // HasTabs and Files must be set before Tag, because the Tag setter reads both to push
            // the tag down to every file.
            HasTabs = hasTabs;
            Files = new List<InputFile>(files);
            Tag = tag;
        }

        /// <summary>
        /// Gets a value indicating whether this input file has tabs.
        /// </summary>
        /// <value>
        /// <c>true</c> if this input file has tabs; otherwise, <c>false</c>.
        /// </value>
        public bool HasTabs { get; private set; }

        /// <summary>
        /// Gets the list of input files represented by this group.
        /// </summary>
        /// <value>
        /// The files.
        /// </value>
        public IList<InputFile> Files { get; private set; }

        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        public string FullPath
        {
            get
            {
                return m_fullPath;
            }

            set
            {
                if (m_fullPath != value)
                {
                    m_fullPath = value;
                    RaisePropertyChanged("FullPath");
                    // SampleFileName is derived from FullPath, so it needs its own change
                    // notification.
                    RaisePropertyChanged("SampleFileName");
                }
            }
        }

        public string SampleFileName => Path.GetFileName(FullPath);

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        public string Tag
        {
            get
            {
                return m_tag;
            }

            set
            {
                if (value != m_tag)
                {
                    m_tag = value;
                    if (HasTabs)
                    {
                        // Each sheet gets the group tag, the delimiter and its sheet name; for
                        // example, group tag "Sales" and sheet "Q1" give "Sales" + delimiter +
                        // "Q1".
                        Files.ToList().ForEach(f => f.MySourceObject.Tag = string.Format("{0}{1}{2}", value, SourceFileInfo.ExcelTabTagDelimiter, f.MySourceObject.FileInfo.ExcelTabName));
                    }
                    else
                    {
                        // Single throws unless the group holds exactly one file, so a group
                        // without tabs must wrap exactly one input.
                        Files.Single().MySourceObject.Tag = value;
                    }

                    // Colleagues are notified only when the tag actually changes.
                    App.Messenger.NotifyColleagues("InputFileChanged");
                }
            }
        }

        private string m_fullPath;
    }
}
