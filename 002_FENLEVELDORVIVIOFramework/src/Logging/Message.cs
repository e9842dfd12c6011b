using System;

namespace FENLEVEL.DORVIVIO.Framework.Logging
{
    /// <summary>
    /// This simple class encapsulates a log message; the timestamp of the message,
    /// the level (info, error, warning), and the message text.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Leaves Timestamp at its default value, Level at Info and Text null.
        /// </summary>
        public Message() { }

        public Message(DateTime timestamp, MessageLevel level, string text)
        {
            Timestamp = timestamp;
            Level = level;
            Text = text;
        }

        /// <summary>
        /// Gets the timestamp when the message was written.
        /// </summary>
        public DateTime Timestamp
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="MessageLevel"/> of the message.
        /// </summary>
        public MessageLevel Level
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the message text.
        /// </summary>
        public string Text
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates and returns a string representation of the message.
        /// </summary>
        /// <returns>A string representation of the message.</returns>
        public override string ToString()
        {
            // The level is not included, and the timestamp uses the current culture's default
            // format.
            return string.Format("{0}\t{1}", Timestamp, Text);
        }
    }
}
