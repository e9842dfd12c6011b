// Replacement for AvalonEdit's document classes, written from this project's callers: the text of an
// editor, which its TextArea keeps in step with the text box it shows.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ITextSource
    {
        int TextLength { get; }

        char GetCharAt(int offset);
    }

    public interface ISegment
    {
        int Offset { get; }

        int Length { get; }
    }

    internal sealed class TextSegment : ISegment
    {
        public TextSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }

        public int Length { get; }
    }

    public sealed class TextDocument : ITextSource
    {
        private string m_text;

        public TextDocument(string text = "")
        {
            m_text = text ?? "";
        }

        public string Text
        {
            get => m_text;
            set => Replace(0, m_text.Length, value);
        }

        public int TextLength => m_text.Length;

        public char GetCharAt(int offset) => m_text[offset];

        public void Replace(ISegment segment, string text) => Replace(segment.Offset, segment.Length, text);

        public void Replace(int offset, int length, string text)
        {
            text = text ?? "";
            m_text = m_text.Remove(offset, length).Insert(offset, text);
            Changed?.Invoke(offset, length, text);
        }

        /// <summary>Offset, removed length and inserted text of each change.</summary>
        internal event Action<int, int, string> Changed;
    }
}
