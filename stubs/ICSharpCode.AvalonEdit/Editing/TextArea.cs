// Replacement for AvalonEdit's TextArea, written from this project's callers: a WPF TextBox whose edits
// go through its TextDocument, with the typing events (TextEntering, TextEntered, KeyDown) raised before
// the text box handles a key. Stand-in: highlighting and fold markers are not drawn.
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : TextBox
    {
        private bool m_syncing;

        public TextArea()
        {
            Document = new TextDocument();
            Caret = new Caret(this);
            AcceptsReturn = true;
            AcceptsTab = true;
            IsInactiveSelectionHighlightEnabled = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            FontFamily = new FontFamily("Consolas");
            Document.Changed += OnDocumentChanged;
        }

        public TextDocument Document { get; }

        public Caret Caret { get; }

        public TextAreaDefaultInputHandler DefaultInputHandler { get; } = new TextAreaDefaultInputHandler();

        /// <summary>Indents the new line after Enter; none when null.</summary>
        public IIndentationStrategy IndentationStrategy { get; set; }

        /// <summary>Raised before typed text goes in; handling it keeps the text out.</summary>
        public event TextCompositionEventHandler TextEntering;

        /// <summary>Raised after typed text went in. Enter is reported as "\r\n".</summary>
        public event TextCompositionEventHandler TextEntered;

        /// <summary>
        /// Raised for each key before the text box acts on it, so a handler that sets Handled keeps the key
        /// (e.g. the space of Ctrl+Space) out of the text.
        /// </summary>
        public new event KeyEventHandler KeyDown;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled) return;
            KeyDown?.Invoke(this, e);
            if (e.Handled) return;
            // Enter and Space never reach PreviewTextInput of a text box, so they are typed here.
            string text = e.Key == Key.Enter ? "\r\n"
                : e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == 0 ? " "
                : null;
            if (text != null)
            {
                var args = new TextCompositionEventArgs(Keyboard.PrimaryDevice, new TextComposition(InputManager.Current, this, text))
                {
                    RoutedEvent = TextCompositionManager.PreviewTextInputEvent
                };
                PerformTextInput(args);
                e.Handled = true;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Control characters (Backspace, Tab...) are left to the text box's own key handling.
            if (e.Handled || string.IsNullOrEmpty(e.Text) || e.Text.Any(char.IsControl)) return;
            PerformTextInput(e);
        }

        private void PerformTextInput(TextCompositionEventArgs e)
        {
            e.Handled = false;
            TextEntering?.Invoke(this, e);
            if (!e.Handled)
            {
                Document.Replace(SelectionStart, SelectionLength, e.Text);
                if (e.Text == "\r\n") IndentationStrategy?.IndentLine(Document, CaretIndex);
                TextEntered?.Invoke(this, e);
            }
            e.Handled = true;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Edits the text box made itself (Backspace, Delete, paste, undo) are copied to the document.
            if (m_syncing) return;
            m_syncing = true;
            try
            {
                Document.Text = Text;
            }
            finally
            {
                m_syncing = false;
            }
            Caret.Update();
        }

        private void OnDocumentChanged(int offset, int removedLength, string insertedText)
        {
            if (m_syncing) return;
            m_syncing = true;
            try
            {
                // The caret ends after the inserted text.
                Select(offset, removedLength);
                SelectedText = insertedText;
                Select(offset + insertedText.Length, 0);
            }
            finally
            {
                m_syncing = false;
            }
            Caret.Update();
        }

        protected override void OnSelectionChanged(System.Windows.RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!m_syncing) Caret.Update();
        }
    }
}
