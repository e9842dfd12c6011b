// Replacement for AvalonEdit's Caret, written from this project's callers: the caret of a TextArea, with
// line and column counted from 1.
using System;

namespace ICSharpCode.AvalonEdit.Editing
{
    public sealed class Caret
    {
        private readonly TextArea m_textArea;
        private int m_lastOffset = -1;
        private int m_lastLength = -1;

        internal Caret(TextArea textArea)
        {
            m_textArea = textArea;
        }

        public int Offset
        {
            get => m_textArea.CaretIndex;
            set => m_textArea.CaretIndex = value;
        }

        public int Line
        {
            get
            {
                GetLine(out int line, out _);
                return line;
            }
        }

        public int Column
        {
            get
            {
                GetLine(out _, out int lineStart);
                return Offset - lineStart + 1;
            }
        }

        /// <summary>Raised when the caret moves or the text changes.</summary>
        public event EventHandler PositionChanged;

        internal void Update()
        {
            if (Offset == m_lastOffset && m_textArea.Document.TextLength == m_lastLength) return;
            m_lastOffset = Offset;
            m_lastLength = m_textArea.Document.TextLength;
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void GetLine(out int line, out int lineStart)
        {
            // "\r\n", "\n" and "\r" each end a line.
            var document = m_textArea.Document;
            int offset = Math.Min(Offset, document.TextLength);
            line = 1;
            lineStart = 0;
            for (int i = 0; i < offset; i++)
            {
                char c = document.GetCharAt(i);
                if (c == '\n' || (c == '\r' && (i + 1 >= document.TextLength || document.GetCharAt(i + 1) != '\n')))
                {
                    line++;
                    lineStart = i + 1;
                }
            }
        }
    }
}
