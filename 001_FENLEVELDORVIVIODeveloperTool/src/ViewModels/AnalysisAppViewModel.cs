/*
 * Keeps the list of analysis input files as rows grouped by directory, with one row for each
 * non-placeholder schema source object in each directory. File paths arrive through the
 * "AddAnalysisFiles" message. The host identifies each file and fills the row with the matching
 * directory and tag, and report generation then runs once per directory. The view model also
 * drives a progress bar through the "ProgressBar" message. A timer rotates waiting messages
 * fetched in batches from Gemini. The message array, index and count are static, so all instances
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using FENLEVEL.DORVIVIO.Mvvm.Wpf;
using FENLEVEL.DORVIVIO.Framework;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.DeveloperTool.Extensions;
using FENLEVEL.DORVIVIO.DeveloperTool.IO;
using FENLEVEL.DORVIVIO.DeveloperTool.Resources;
using System.Windows;
using System.Timers;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    public class AnalysisAppViewModel : ObservableObject
    {
        // Waiting message
        private string _waitingMessage = "....";
        // AI Fetch Timer
        private Timer aiTimer = new Timer();
        // AI Waiting message
        private static string[] aiWaitingMessages = new string[] { "..." };
        // Index
        private static int aiWaitingMessagesIndex = 0;
        // Count
        private static int aiWaitingMessagesCount = 0;
        // Request
        private static int aiWaitingMessagesRequest = 100;
        // Timer interval
        private static readonly int cUpdateAiWaitingMessagesSec = 10000; // 10 seconds
        // Gemini
        private static Gemini _gemini = new Gemini();

        #region Constructors

        /// <summary>
        /// The handlers are registered here for the lifetime of the instance, and the timer only
        /// gets its handler and interval; it stays off until FetchAIWaitingMessages enables it.
        /// </summary>
        public AnalysisAppViewModel()
        {
            // AI Waiting Message Timer
            aiTimer.Elapsed += new ElapsedEventHandler(timer_Tick);
            // System.Timers intervals are in milliseconds, so 10000 fires about every 10 seconds.
            aiTimer.Interval = cUpdateAiWaitingMessagesSec;

            Files = new ObservableCollection<AnalysisFile>();
            // The rows have a null directory, which marks the initial set that AddAnalysisFiles
            // clears when the first real file arrives.
            AddPlaceholders(null);

            // File identification runs inside BusyManager, so the view can show its busy state
            // while the host inspects each file.
            App.Messenger.Register<IEnumerable<string>>("AddAnalysisFiles", 
                f => App.BusyManager.Run(() => AddAnalysisFiles(f)));

            // A negative value means "step": the bar climbs by 10 until it reaches 100, then drops
            // back to 50. For example, -1 at 90 gives 100 and the next -1 gives 50. Zero or more
            // sets the bar directly.
            App.Messenger.Register<int>("ProgressBar", s => 
            {
                if (s < 0)
                {
                    if (ProgressBar < 100)
                        ProgressBar = ProgressBar + 10;
                    else
                        ProgressBar = 50;
                }
                else
                    ProgressBar = s;

                // ProgressBar is an auto-property, so the change has to be announced by hand.
                RaisePropertyChanged("ProgressBar");            
            });

            // Fetches waiting message for AI
            App.Messenger.Register<int>("FetchAIWaitingMessages", FetchAIWaitingMessages);
        }

        #endregion

        #region Properties

        public ObservableCollection<AnalysisFile> Files { get; private set; }

        public int ProgressBar { get; set; }

        public string ReleaseTag
        {
            // Read from the configuration on each get, so it reflects saved properties once the
            // view re-reads it; the enum is shown by its name.
            get { return MainModel.Instance.Schema.Configuration.ReleaseTag.ToString(); }
        }

        public string DiagnosticTag
        {
            get { return MainModel.Instance.Schema.Configuration.DiagnosticTag; }
        }

        public string TargetProduct
        {
            get { return MainModel.Instance.Schema.Configuration.TargetProduct; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// This opens the about dialog.
        /// </summary>
        public ICommand AboutCommand
        {
            get { return m_aboutCommand ?? (m_aboutCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("ShowAboutDialog"))); }
        }

        /// <summary>
        /// This command prompts for file(s) to import.
        /// </summary>
        public ICommand OpenCommand
        {
            get { return m_openCommand ?? (m_openCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptForAnalysisFiles"))); }
        }

        /// <summary>
        /// This command generates the reports for all of the AI data provided.
        /// </summary>
        public ICommand GenerateReportsCommand
        {
            get
            {
                // Enabled only when at least one row has a path; a list of placeholders alone, or
                // an empty list, disables it because All is true there.
                return m_generateReportsCommand ?? (m_generateReportsCommand = new RelayCommand(
                    () => App.BusyManager.Run(GenerateReports), 
                    () => !Files.All(f => string.IsNullOrEmpty(f.FullPath))));
            }
        }

        /// <summary>
        /// This command removes the specified analysis file.
        /// </summary>
        public ICommand RemoveCommand
        {
            // A row can be removed if it has no tag or if it holds a path, so an empty tagged
            // placeholder cannot be removed.
            get { return m_removeCommand ?? (m_removeCommand = new RelayCommand<AnalysisFile>(RemoveAnalysisFile, f => f != null && (string.IsNullOrEmpty(f.Tag) || !string.IsNullOrEmpty(f.FullPath)))); }
        }

        /// <summary>
        /// This command prompts for user guide.
        /// </summary>
        public ICommand UserGuideCommand
        {
            get { return m_userGuideCommand ?? (m_userGuideCommand = new RelayCommand(() => App.Messenger.NotifyColleagues("PromptForUserGuide"))); }
        }

        // Waiting message: updated when requested via AI Timer method with gap of cUpdateAiWaitingMessagesSec
        public string WaitingMessage
        {
            get { return _waitingMessage; }
            // The assigned value is ignored; the message always comes from the shared array at the
            // current index, and each change also calls App.UpdateProgressBar with -1.
            set
            {
                // Updates result from AI else message is default hardcoded
                _waitingMessage = aiWaitingMessages[aiWaitingMessagesIndex];

                RaisePropertyChanged("WaitingMessage");
                App.UpdateProgressBar(-1);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Only switches the timer on, so the first message appears one interval later; calling
        /// again while it runs changes nothing.
        /// </summary>
        private void FetchAIWaitingMessages(int mode = 0)
        {
            aiTimer.Enabled = true;
        }
        /// <summary>
        /// Each tick advances the shared index and wraps to 0 at the count, and index 0 triggers a
        /// new batch. Trace: at start the count is 0, so the index goes 0 → 1 → wraps to 0 and a
        /// fetch runs. Later ticks show entries 1 to count-1, then wrap and fetch again. Elapsed
        /// fires on a thread-pool thread.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Reset
            if (++aiWaitingMessagesIndex >= aiWaitingMessagesCount)
                aiWaitingMessagesIndex = 0;

            // Fetch
            if (aiWaitingMessagesIndex == 0 || aiWaitingMessages.Length == 0)
            {
                try
                {
                    char[] charsToTrim = { '.', '\n' };
                    // .Result blocks this timer thread until the query finishes. The reply is
                    // split on periods and newlines with empty pieces dropped, so each sentence
                    // becomes one entry. It asks for aiWaitingMessagesRequest sentences.
                    aiWaitingMessages = _gemini.Query("Write " + aiWaitingMessagesRequest.ToString() + " sentences related to AI Assistant helping with research and data analysis. Each sentence less than 10 words. List sentences without bullets or sentence numbers. End each sentence with a period.", 0.95, 1d, 32d, 2048, "YOUR_PROJECT_ID", "us-east4", "google", "gemini-1.0-pro").Result.Split(charsToTrim, StringSplitOptions.RemoveEmptyEntries);
                    // The new count controls when the index next wraps and triggers another fetch.
                    aiWaitingMessagesCount = aiWaitingMessages.Length;
                }
                catch (AggregateException ex)
                {
                    aiWaitingMessages.Append<string>(ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                }
            }

            // Waiting message
            WaitingMessage = aiWaitingMessages[aiWaitingMessagesIndex];
        }

        #endregion
        #region Methods

        /// <summary>
        /// Only rows with a path are used, grouped by directory, and each directory's distinct
        /// paths go to the host in one call. A ReportGenerationException marks only that directory
        /// as failed and the loop continues. A BuiltInTestException stops the whole run and sends
        /// its own message instead. Either way, one "GenerateReportsComplete" message carries the
        /// outcome.
        /// </summary>
        private void GenerateReports()
        {
            try
            {
                var failedDirectories = new List<string>();

                foreach (var directoryGroup in Files.Where(f => !string.IsNullOrEmpty(f.FullPath)).GroupBy(f => f.Directory))
                {
                    try
                    {
                        DORVIVIOHost.Instance.Analysis.GenerateReports(directoryGroup.Key, directoryGroup.Select(f => f.FullPath).Distinct(), App.FeatureKeys, false);
                    }
                    catch (ReportGenerationException)
                    {
                        failedDirectories.Add(directoryGroup.Key);
                    }
                }

                // With failures the text is the failure string, a blank line, then one failed
                // directory per line, for example "...\r\n\r\nC:\a\r\nC:\b".
                var resultMessage = failedDirectories.Any() 
                    ? string.Format("{0}\r\n\r\n{1}", Strings.UnableToGenerateReports, String.Join("\r\n", failedDirectories))
                    : Strings.ReportGenerationComplete;

                App.Messenger.NotifyColleagues("GenerateReportsComplete", resultMessage);
            }
            catch (BuiltInTestException)
            {
                App.Messenger.NotifyColleagues("GenerateReportsComplete", Strings.UnableToGenerateReportsBuiltInTest);
            }
        }

        /// <summary>
        /// Files the host cannot identify are collected and reported together once the loop ends.
        /// For each identified source, the null-directory placeholders are dropped and a
        /// placeholder set is added if the file's directory has none. The path then goes into the
        /// single row with that directory and tag. A second file with the same tag in the same
        /// directory replaces the earlier path. Single throws if no row matches, for example for a
        /// tag whose source object is a placeholder and so gets no row.
        /// </summary>
        private void AddAnalysisFiles(IEnumerable<string> files)
        {
            var unexpectedFiles = new List<string>();

            foreach (var file in files)
            {
                var sourceObjects = DORVIVIOHost.Instance.Analysis.IdentifySourceFile(file);
                var directory = Path.GetDirectoryName(file);

                if (sourceObjects == null || !sourceObjects.Any())
                {
                    unexpectedFiles.Add(file);
                    continue;
                }

                foreach (var result in sourceObjects)
                {
                    // remove existing placeholders
                    Files.Where(f => string.IsNullOrEmpty(f.Directory)).ToList().ForEach(f => Files.Remove(f));

                    // check if we need to add placeholders
                    if (Files.All(f => f.Directory != directory))
                    {
                        // Rows for a directory appear only once a file from it is identified.
                        AddPlaceholders(directory);
                    }

                    Files.Single(f => f.Directory == directory && f.Tag == result.Tag).FullPath = file;
                }
            }

            if (unexpectedFiles.Any())
            {
                App.Messenger.NotifyColleagues("UnexpectedFiles", unexpectedFiles);
            }
        }

        /// <summary>
        /// Removal clears the row's path but keeps the row as a placeholder. When no row in that
        /// directory still has a path, the whole directory group goes. If that empties the list,
        /// the null-directory placeholder set comes back, so the view never shows an empty list.
        /// </summary>
        private void RemoveAnalysisFile(AnalysisFile file)
        {
            var directory = file.Directory;
            file.FullPath = null;

            // if any files are left in the group
            var files = Files.Where(f => f.Directory == directory);
            // files is a lazy query over Files; the ToList below takes a snapshot so rows can be
            // removed while iterating.
            if (!files.Any(f => !string.IsNullOrEmpty(f.FullPath)))
            {
                // no files left in this group so remove all items based on the directory
                files.ToList().ForEach(f => Files.Remove(f));
            }
            if (!Files.Any())
            {
                AddPlaceholders(null);
            }
        }

        private void AddPlaceholders(string directory)
        {
            // Produces one row per schema source object whose FileInfo is not marked as a
            // placeholder, each with the given directory and no path yet.
            Files.AddRange(MainModel.Instance.Schema.SourceObjects.Where(s => !s.FileInfo.IsPlaceholder).Select(s => new AnalysisFile { Tag = s.Tag, Directory = directory }));
        }

        #endregion

        #region Fields

        private ICommand m_aboutCommand;
        private ICommand m_openCommand;
        private ICommand m_removeCommand;
        private ICommand m_generateReportsCommand;
        private ICommand m_userGuideCommand;

        #endregion
    }
}
