// Replacement for AvalonEdit's TextEditor, written from this project's callers: a WPF control hosting a
// TextArea (a TextBox). Stand-in: ShowLineNumbers and SyntaxHighlighting are kept but not drawn.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            TextArea = new TextArea();
            Content = TextArea;
            IsTabStop = false;
            TextArea.Document.Changed += (offset, removedLength, insertedText) => TextChanged?.Invoke(this, EventArgs.Empty);
        }

        public TextArea TextArea { get; }

        public TextDocument Document => TextArea.Document;

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        public string Text
        {
            get => Document.Text;
            set => Document.Text = value;
        }

        /// <summary>Raised after every change of the document, typed or set in code.</summary>
        public event EventHandler TextChanged;

        public int CaretOffset
        {
            get => TextArea.Caret.Offset;
            set => TextArea.Caret.Offset = value;
        }

        public int SelectionStart
        {
            get => TextArea.SelectionStart;
            set => TextArea.SelectionStart = value;
        }

        public bool ShowLineNumbers { get; set; }

        /// <summary>Settable in XAML by definition name, e.g. SyntaxHighlighting="JavaScript".</summary>
        [TypeConverter(typeof(HighlightingDefinitionTypeConverter))]
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus() on the editor goes on to the text area.
            if (e.NewFocus == this)
            {
                TextArea.Focus();
                e.Handled = true;
            }
        }
    }
}
