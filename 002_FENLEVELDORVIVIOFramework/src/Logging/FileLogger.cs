/*
 * Mirrors the shared log message collection into rolling text files. Once Initialize subscribes,
 * each batch of added messages is written on a background task through Log, which appends
 * tab-separated lines under m_syncRoot. GetFileName opens the first unused file name and resets
 * the running size, and Log calls it again when the next line would pass 10 MB. Messages added
 * before Initialize are never written.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace FENLEVEL.DORVIVIO.Framework.Logging
{
    internal class FileLogger : IFileLogger
    {
        private const string Extension = ".txt";
        private const string FilePrefix = "DORVIVIOLog";
        /// <summary>
        /// The rollover limit is 10,485,760, compared against summed string lengths rather than
        /// encoded bytes.
        /// </summary>
        private const long MaxFileSize = 10 * 1024 * 1024;
        private const int IdentifierLength = 8;

        private string m_fileName;
        private long m_fileSize;
        private string m_path;
        private string m_identifier;
        private ObservableCollection<Message> m_source;
        /// <summary>
        /// Guards initialization, file switching and appends, since Log runs on thread-pool tasks.
        /// </summary>
        private object m_syncRoot = new object();
        private bool m_initialized = false;

        public FileLogger(ObservableCollection<Message> source)
        {
            m_source = source;

            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                // This can happen if the framework is running in multiple app domains (testing, addins, etc.)
                m_path = Environment.CurrentDirectory;
            }
            else
            {
                m_path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
        }

        /// <summary>
        /// Written only when a new file starts, so a later change applies from the next rollover.
        /// </summary>
        public string Header
        {
            get;
            set;
        }

        public void Initialize()
        {
            Initialize(null);
        }

        public void Initialize(string identifier)
        {
            lock (m_syncRoot)
            {
                // A second call keeps the file already started, so messages are not written twice.
                if (m_initialized)
                    return;

                // Without an identifier the date names the file, e.g. DORVIVIOLog_20261213_0.txt.
                m_identifier = string.IsNullOrEmpty(identifier) ? DateTime.Now.ToString("yyyyMMdd") : identifier;
                if (m_identifier.Length > IdentifierLength)
                    m_identifier = m_identifier.Substring(0, IdentifierLength);

                GetFileName();
                // Subscribing last, after a file exists, means no handler can append before
                // m_fileName is set.
                m_source.CollectionChanged += OnSourceChanged;
                m_initialized = true;
            }
        }

        private void Log(Message message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}{3}", message.Timestamp, message.Level, message.Text, Environment.NewLine);

            lock (m_syncRoot)
            {
                // Example: at 10,485,700 with an 80-character line the sum passes the limit, so a
                // new file is started first.
                if (m_fileSize + line.Length > MaxFileSize)
                    GetFileName();

                File.AppendAllText(m_fileName, line);
                m_fileSize += line.Length;
            }
        }

        /// <summary>
        /// Starts the next file that does not exist yet and writes the header at its top.
        /// </summary>
        private void GetFileName()
        {
            var index = 0;
            do
            {
                // Each call probes from index 0 upward; with _0 and _1 present it settles on _2.
                m_fileName = Path.Combine(m_path, string.Format("{0}_{1}_{2}{3}", FilePrefix, m_identifier, index++, Extension));
            } while (File.Exists(m_fileName));

            var header = string.IsNullOrEmpty(Header) ? "" : Header + Environment.NewLine;
            File.WriteAllText(m_fileName, header);
            m_fileSize = header.Length;
        }

        private void OnSourceChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only Add actions are logged; removals such as Log trimming its 200-message
                // window are ignored, so the files keep every line.
                Task.Factory.StartNew(() => e.NewItems.Cast<Message>().ToList().ForEach(Log));
            }
        }
    }
}
