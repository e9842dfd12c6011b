// Replacement for AvalonEdit's ICompletionData, written from this project's callers: one entry of a
// completion list.
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        ImageSource Image { get; }

        /// <summary>The text the list is filtered and sorted by.</summary>
        string Text { get; }

        /// <summary>What the list shows.</summary>
        object Content { get; }

        /// <summary>The entry's tooltip.</summary>
        object Description { get; }

        double Priority { get; }

        /// <summary>Inserts the entry, replacing completionSegment (the text typed since the list opened).</summary>
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }
}
