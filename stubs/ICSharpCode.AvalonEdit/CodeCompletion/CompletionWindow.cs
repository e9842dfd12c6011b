// Replacement for AvalonEdit's CompletionWindow, written from this project's callers: a borderless window
// under the caret holding a CompletionList. It covers the text typed from where the caret was when it
// opened; Up/Down/PageUp/PageDown pick an entry, Escape or moving the caret before that point closes it.
using System;
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public class CompletionWindow : Window
    {
        private readonly TextArea m_textArea;
        private readonly int m_startOffset;

        public CompletionWindow(TextArea textArea)
        {
            m_textArea = textArea;
            m_startOffset = textArea.Caret.Offset;
            CompletionList = new CompletionList();
            Content = CompletionList;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Owner = GetWindow(textArea);
            PlaceUnderCaret();

            CompletionList.InsertionRequested += OnInsertionRequested;
            textArea.Caret.PositionChanged += OnCaretPositionChanged;
            textArea.PreviewKeyDown += OnTextAreaPreviewKeyDown;
        }

        public CompletionList CompletionList { get; }

        protected override void OnClosed(EventArgs e)
        {
            m_textArea.Caret.PositionChanged -= OnCaretPositionChanged;
            m_textArea.PreviewKeyDown -= OnTextAreaPreviewKeyDown;
            base.OnClosed(e);
        }

        private void PlaceUnderCaret()
        {
            var source = PresentationSource.FromVisual(m_textArea);
            if (source == null) return;
            Rect caret = m_textArea.GetRectFromCharacterIndex(m_startOffset);
            if (caret.IsEmpty) return;
            Point onScreen = source.CompositionTarget.TransformFromDevice.Transform(m_textArea.PointToScreen(caret.BottomLeft));
            Left = onScreen.X;
            Top = onScreen.Y;
        }

        private void OnInsertionRequested(object sender, EventArgs e)
        {
            if (CompletionList.SelectedItem is ICompletionData item)
            {
                int length = Math.Max(0, m_textArea.Caret.Offset - m_startOffset);
                item.Complete(m_textArea, new TextSegment(m_startOffset, length), e);
                // The key that asked for the insertion is not typed as well.
                if (e is RoutedEventArgs routed) routed.Handled = true;
            }
            Close();
        }

        private void OnCaretPositionChanged(object sender, EventArgs e)
        {
            int caret = m_textArea.Caret.Offset;
            if (caret < m_startOffset)
            {
                Close();
            }
            else
            {
                CompletionList.Filter(m_textArea.Document.Text.Substring(m_startOffset, caret - m_startOffset));
            }
        }

        private void OnTextAreaPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter, Tab, Home and End reach the text area unhandled, so only a double-click
            // inserts an entry; in AvalonEdit, Enter and Tab insert the selected entry, and Home
            // and End jump to the list's ends.
            switch (e.Key)
            {
                case Key.Up: CompletionList.MoveSelection(-1); break;
                case Key.Down: CompletionList.MoveSelection(1); break;
                // A page here is a fixed eight entries; AvalonEdit moves by the number of visible
                // entries.
                case Key.PageUp: CompletionList.MoveSelection(-8); break;
                case Key.PageDown: CompletionList.MoveSelection(8); break;
                case Key.Escape: Close(); break;
                default: return;
            }
            e.Handled = true;
        }
    }
}
