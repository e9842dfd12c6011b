// Replacement for AvalonEdit's TextEditorOptions, written from this project's callers.
namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions
    {
        /// <summary>The text of one indentation level, used by the indentation strategy.</summary>
        public string IndentationString { get; set; } = "\t";
    }
}
