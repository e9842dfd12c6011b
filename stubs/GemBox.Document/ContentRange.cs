// Replacement for GemBox.Document's content ranges, written from this project's callers. A range
// is a run of sibling nodes of the DocumentFormat.OpenXml tree: whole blocks for an element's
// content, or the text pieces of one paragraph for a match of Find.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GemBox.Document
{
    public sealed class ContentRange
    {
        private readonly List<OpenXmlElement> _nodes;

        internal ContentRange(IEnumerable<OpenXmlElement> nodes)
        {
            _nodes = nodes.ToList();
        }

        /// <summary>The position just before the range.</summary>
        public ContentPosition Start => new ContentPosition(_nodes[0]);

        /// <summary>The text; each paragraph ends with "\r\n", a line break inside one is "\n".</summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            _nodes.ForEach(n => AppendText(text, n));
            return text.ToString();
        }

        public IEnumerable<ContentRange> Find(string text)
        {
            return Find(new Regex(Regex.Escape(text)));
        }

        /// <summary>
        /// The matches in each paragraph of the range, in document order. A match may span several
        /// runs: the text pieces are split at its ends so that it is made of whole pieces, which
        /// changes no text.
        /// </summary>
        public IEnumerable<ContentRange> Find(Regex regex)
        {
            var found = new List<ContentRange>();
            var paragraphs = _nodes.SelectMany(n => n is W.Paragraph ? new[] { n }.Concat(n.Descendants<W.Paragraph>()) : n.Descendants<W.Paragraph>());
            foreach (var paragraph in paragraphs.ToList())
            {
                found.AddRange(FindIn(paragraph, regex));
            }
            return found;
        }

        /// <summary>Replaces the range's text with the value, in the format of its first text.</summary>
        public ContentRange LoadText(string value)
        {
            var pieces = _nodes.SelectMany(n => IsPiece(n) ? new[] { n } : n.Descendants().Where(IsPiece)).ToList();
            var first = pieces.OfType<W.Text>().FirstOrDefault();
            if (first == null) return this;
            first.Text = value;
            first.Space = SpaceProcessingModeValues.Preserve;
            pieces.Where(p => p != first).ToList().ForEach(p => p.Remove());
            return new ContentRange(new[] { first });
        }

        public void Delete()
        {
            _nodes.ForEach(n => n.Remove());
        }

        internal IEnumerable<OpenXmlElement> Nodes => _nodes;

        private static bool IsPiece(OpenXmlElement node)
        {
            return node is W.Text || node is W.TabChar || node is W.Break;
        }

        private static string PieceText(OpenXmlElement node)
        {
            return node is W.Text text ? text.Text : node is W.TabChar ? "\t" : "\n";
        }

        private static void AppendText(StringBuilder text, OpenXmlElement node)
        {
            if (IsPiece(node))
            {
                text.Append(PieceText(node));
                return;
            }
            foreach (var child in node.ChildElements) AppendText(text, child);
            if (node is W.Paragraph) text.Append("\r\n");
        }

        private static IEnumerable<ContentRange> FindIn(OpenXmlElement paragraph, Regex regex)
        {
            // The paragraph's own pieces; those of a paragraph nested in it (a text box) are left
            // to that paragraph.
            var pieces = paragraph.Descendants().Where(n => IsPiece(n) && n.Ancestors<W.Paragraph>().First() == paragraph).ToList();
            var matches = regex.Matches(string.Concat(pieces.Select(PieceText))).Cast<Match>().Where(m => m.Length > 0).ToList();
            if (matches.Count == 0) return Enumerable.Empty<ContentRange>();

            // Split the texts at every match end, keeping each part's start in the paragraph text.
            var cuts = matches.SelectMany(m => new[] { m.Index, m.Index + m.Length }).Distinct().OrderBy(c => c).ToList();
            var parts = new List<(OpenXmlElement Node, int Start, int Length)>();
            var position = 0;
            foreach (var piece in pieces)
            {
                var length = PieceText(piece).Length;
                if (piece is W.Text text)
                {
                    var start = position;
                    foreach (var cut in cuts.Where(c => c > position && c < position + length))
                    {
                        var rest = new W.Text(text.Text.Substring(cut - start)) { Space = SpaceProcessingModeValues.Preserve };
                        text.Text = text.Text.Substring(0, cut - start);
                        text.Space = SpaceProcessingModeValues.Preserve;
                        text.InsertAfterSelf(rest);
                        parts.Add((text, start, cut - start));
                        text = rest;
                        start = cut;
                    }
                    parts.Add((text, start, position + length - start));
                }
                else
                {
                    parts.Add((piece, position, length));
                }
                position += length;
            }

            return matches.Select(m => new ContentRange(parts
                .Where(p => p.Length > 0 && p.Start >= m.Index && p.Start + p.Length <= m.Index + m.Length)
                .Select(p => p.Node))).ToList();
        }
    }

    public sealed class ContentPosition
    {
        private readonly OpenXmlElement _before;

        internal ContentPosition(OpenXmlElement before)
        {
            _before = before;
        }

        /// <summary>Inserts a copy of the range's content here; gives the inserted copy.</summary>
        public ContentRange InsertRange(ContentRange range)
        {
            var copies = range.Nodes.Select(n => n.CloneNode(true)).ToList();
            copies.ForEach(c => _before.InsertBeforeSelf(c));
            return new ContentRange(copies);
        }
    }
}
