// Stand-ins written for this project's callers: no Word layout engine can be had here, so PDF and
// JPEG output hold only the document's text lines in a plain font, wrapped and cut into A4 pages
// (no formatting, tables, pictures, headers or footers); a PDF open password is not applied.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace GemBox.Document
{
    internal static class TextPages
    {
        internal const int LineWidth = 95;
        internal const int PageLines = 55;

        /// <summary>Lines wrapped at <see cref="LineWidth"/> characters, cut into pages; at least one page.</summary>
        internal static List<List<string>> Paginate(IEnumerable<string> lines)
        {
            var wrapped = new List<string>();
            foreach (var line in lines.Select(l => l.Replace('\t', ' ')))
            {
                for (var i = 0; i == 0 || i < line.Length; i += LineWidth)
                {
                    wrapped.Add(line.Substring(i, Math.Min(LineWidth, line.Length - i)));
                }
            }
            var pages = new List<List<string>>();
            for (var i = 0; i == 0 || i < wrapped.Count; i += PageLines)
            {
                pages.Add(wrapped.Skip(i).Take(PageLines).ToList());
            }
            return pages;
        }
    }

    /// <summary>
    /// A PDF of the text lines in Helvetica, written by PdfPig. PdfPig writes no encrypted PDF, so a
    /// document open password is not applied.
    /// </summary>
    internal static class PdfStandIn
    {
        internal static void Write(Stream output, List<List<string>> pages, string password)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var lines in pages)
            {
                var page = builder.AddPage(PageSize.A4);
                for (var i = 0; i < lines.Count; i++)
                {
                    var text = new string(lines[i].Select(c => c < ' ' || c > '\u00ff' ? '?' : c).ToArray());
                    page.AddText(text, 10, new PdfPoint(50, 792 - 13 * i), font);
                }
            }
            var bytes = builder.Build();
            output.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>A JPEG of one A4 page (96 dpi) holding its text lines.</summary>
    internal static class JpegStandIn
    {
        internal static void Write(Stream output, List<string> lines)
        {
            using (var bitmap = new Bitmap(794, 1123))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                graphics.Clear(Color.White);
                for (var i = 0; i < lines.Count; i++)
                {
                    graphics.DrawString(lines[i], font, Brushes.Black, 60, 60 + 18 * i);
                }
                bitmap.Save(output, ImageFormat.Jpeg);
            }
        }
    }
}
