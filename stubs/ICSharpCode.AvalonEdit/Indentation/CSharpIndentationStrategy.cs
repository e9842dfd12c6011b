// Replacement for AvalonEdit's indentation classes, written from this project's callers: a new line takes
// the indentation of the line above, one level more after an opening brace.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    public interface IIndentationStrategy
    {
        /// <summary>Indents the line that starts at lineOffset.</summary>
        void IndentLine(TextDocument document, int lineOffset);
    }
}

namespace ICSharpCode.AvalonEdit.Indentation.CSharp
{
    public class CSharpIndentationStrategy : IIndentationStrategy
    {
        private readonly TextEditorOptions m_options;

        public CSharpIndentationStrategy(TextEditorOptions options)
        {
            m_options = options;
        }

        public void IndentLine(TextDocument document, int lineOffset)
        {
            string text = document.Text;
            int previousEnd = lineOffset;
            if (previousEnd > 0 && text[previousEnd - 1] == '\n') previousEnd--;
            if (previousEnd > 0 && text[previousEnd - 1] == '\r') previousEnd--;
            int previousStart = previousEnd == 0 ? 0 : text.LastIndexOfAny(new[] { '\r', '\n' }, previousEnd - 1) + 1;
            string previousLine = text.Substring(previousStart, previousEnd - previousStart);

            string indentation = previousLine.Substring(0, previousLine.Length - previousLine.TrimStart(' ', '\t').Length);
            if (previousLine.TrimEnd().EndsWith("{")) indentation += m_options.IndentationString;

            // The line's own leading blanks are replaced.
            int blanksEnd = lineOffset;
            while (blanksEnd < text.Length && (text[blanksEnd] == ' ' || text[blanksEnd] == '\t')) blanksEnd++;
            document.Replace(lineOffset, blanksEnd - lineOffset, indentation);
        }
    }
}
