// Replacement for AvalonEdit's SearchInputHandler, written from this project's callers: Ctrl+F in the text
// area opens a search box over it; Enter there (or F3 in the text area) selects the next match, ignoring
// case and wrapping at the end; Escape closes the box.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchInputHandler : ITextAreaInputHandler
    {
        private readonly TextBox m_searchBox = new TextBox { MinWidth = 200 };
        private readonly Popup m_popup;

        public SearchInputHandler(TextArea textArea)
        {
            TextArea = textArea;
            m_searchBox.KeyDown += OnSearchBoxKeyDown;
            m_popup = new Popup
            {
                Child = new Border { Child = m_searchBox, Background = SystemColors.ControlBrush, Padding = new Thickness(2) },
                PlacementTarget = textArea,
                Placement = PlacementMode.Relative,
                StaysOpen = false
            };
        }

        public TextArea TextArea { get; }

        public void Attach() => TextArea.PreviewKeyDown += OnTextAreaKeyDown;

        public void Detach()
        {
            TextArea.PreviewKeyDown -= OnTextAreaKeyDown;
            m_popup.IsOpen = false;
        }

        private void OnTextAreaKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (TextArea.SelectionLength > 0) m_searchBox.Text = TextArea.SelectedText;
                m_popup.HorizontalOffset = Math.Max(0, TextArea.ActualWidth - 220);
                m_popup.IsOpen = true;
                m_searchBox.Focus();
                m_searchBox.SelectAll();
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                // Shift+F3 also lands here and searches forward; AvalonEdit's search gives
                // Shift+F3 to finding the previous match, which this stub lacks.
                FindNext();
                e.Handled = true;
            }
        }

        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FindNext();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                m_popup.IsOpen = false;
                TextArea.Focus();
                e.Handled = true;
            }
        }

        private void FindNext()
        {
            string term = m_searchBox.Text;
            if (string.IsNullOrEmpty(term)) return;
            string text = TextArea.Document.Text;
            int from = Math.Min(TextArea.SelectionStart + TextArea.SelectionLength, text.Length);
            int index = text.IndexOf(term, from, StringComparison.OrdinalIgnoreCase);
            if (index < 0) index = text.IndexOf(term, StringComparison.OrdinalIgnoreCase);
            if (index < 0) return;
            // Only the selection marks the match; AvalonEdit's search panel also marks every match
            // in the text.
            TextArea.Select(index, term.Length);
            int line = TextArea.GetLineIndexFromCharacterIndex(index);
            if (line >= 0) TextArea.ScrollToLine(line);
        }
    }
}
