using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace FENLEVEL.DORVIVIO.Framework.Logging
{
    /// <summary>
    /// This static class is for logging classes, errors, and other pertinent run-time
    /// information. The class is a singleton instance so all components in the system
    /// will use the same instance and write to the same log observable collection. The
    /// GUI will bind to the exposed observable collection so it can track all changes
    /// as more messages are entered into the collection.
    /// </summary>
    public sealed class Log
    {
        /// <summary>
        /// Oldest entries are dropped once the collection holds more than this many messages.
        /// </summary>
        private const int MaxMessages = 200;
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so only one Log is ever built.
        /// </summary>
        private static Lazy<Log> s_instance = new Lazy<Log>(() => new Log());
        private object m_syncRoot = new object();

        /// <summary>
        /// Private constructor for the singleton instance of this class. This design ensures
        /// that all process components use the same instance.
        /// </summary>
        private Log()
        {
            // Messages must exist before the FileLogger is created, because the logger is handed
            // this collection.
            Messages = new ObservableCollection<Message>();
            File = new FileLogger(Messages);
        }

        /// <summary>
        /// Returns the singleton instance of the Logger class.
        /// </summary>
        public static Log Instance
        {
            get
            {
                return s_instance.Value;
            }
        }

        /// <summary>
        /// Returns the constructed, observable log message collection so GUI (WPF) components
        /// can bind to this and be notified whenever new messages are added.
        /// </summary>
        public ObservableCollection<Message> Messages
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the file logger instance.
        /// </summary>
        public IFileLogger File
        {
            get;
            private set;
        }

        /// <summary>
        /// Writes a header message to the log.
        /// </summary>
        /// <param name="text">The header message text.</param>
        public void WriteHeader(string text)
        {
            // The header is given to the file logger before the info line is added.
            File.Header = text;
            WriteInfo(text);
        }

        /// <summary>
        /// Writes an info message to the log.
        /// </summary>
        /// <param name="text">The info message text.</param>
        public void WriteInfo(string text)
        {
            AddToLog(MessageLevel.Info, text);
        }

        /// <summary>
        /// Writes an error message to the log.
        /// </summary>
        /// <param name="text">The error message text.</param>
        public void WriteError(string text)
        {
            AddToLog(MessageLevel.Error, text);
        }

        /// <summary>
        /// Writes an error message for the exception messages.
        /// </summary>
        /// <param name="ex">A <see cref="Exception"/> object.</param>
        public void Write(Exception ex)
        {
            // Only the message text is written; the stack trace and inner exceptions are not. A
            // null ex throws NullReferenceException.
            WriteError(ex.Message);
        }

        /// <summary>
        /// Writes a warning message to the log.
        /// </summary>
        /// <param name="text">The warning message text.</param>
        public void WriteWarning(string text)
        {
            AddToLog(MessageLevel.Warning, text);
        }

        /// <summary>
        /// Parses the message and adds it to the collection of <see cref="Message"/> objects.
        /// </summary>
        /// <param name="level">The message <see cref="MessageLevel"/>.</param>
        /// <param name="text">The message text.</param>
        private void AddToLog(MessageLevel level, string text)
        {
            // Every line split from one call shares this timestamp.
            var timestamp = DateTime.Now;

            // Null becomes empty, and the split then yields no entries, so nothing is added.
            text = (text ?? "").Trim();
            // Only CRLF splits. A lone LF stays inside a single message, and a whitespace-only
            // line survives here and is added as empty text after the Trim below.
            string[] texts = text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var messages = texts.Select(m => new Message(timestamp, level, m.Trim())).ToList();

            messages.ForEach(Messages.Add);

            // Example: 199 messages plus a 3-line call gives 202, so the 2 oldest are removed.
            while (Messages.Count > MaxMessages)
            {
                Messages.RemoveAt(0);
            }
        }
    }
}
