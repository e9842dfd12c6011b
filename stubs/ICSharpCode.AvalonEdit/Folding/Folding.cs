// Replacement for AvalonEdit's folding classes, written from this project's callers: a strategy computes
// the foldings of a document and the manager keeps them. Stand-in: fold markers are not drawn and no text
// is hidden.
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding
    {
        public NewFolding(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }
    }

    public abstract class AbstractFoldingStrategy
    {
        /// <summary>Computes the foldings; firstErrorOffset is -1, or where the document stops being valid.</summary>
        public abstract IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset);

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            var foldings = CreateNewFoldings(document, out int firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }
    }

    public class FoldingManager
    {
        private List<NewFolding> m_foldings = new List<NewFolding>();

        private FoldingManager()
        {
        }

        public static FoldingManager Install(TextArea textArea) => new FoldingManager();

        /// <summary>The foldings of the last update, by start offset.</summary>
        public IReadOnlyList<NewFolding> AllFoldings => m_foldings;

        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            // From the first error on, the foldings found before are kept.
            var kept = firstErrorOffset < 0 ? Enumerable.Empty<NewFolding>() : m_foldings.Where(f => f.StartOffset >= firstErrorOffset);
            var found = newFoldings.Where(f => firstErrorOffset < 0 || f.StartOffset < firstErrorOffset);
            m_foldings = found.Concat(kept).OrderBy(f => f.StartOffset).ToList();
        }
    }
}
