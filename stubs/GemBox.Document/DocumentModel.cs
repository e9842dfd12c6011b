// Replacement for GemBox.Document, written from this project's callers (DocumentWriter,
// DataMiner, ScriptInterface). A .docx is loaded, edited and saved through DocumentFormat.OpenXml.
// Stand-ins: PDF, JPEG and XPS output hold only the document's text lines (no layout, fonts or
// pictures), and legacy binary .doc files are not read (loading one fails).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Xps.Packaging;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GemBox.Document
{
    /// <summary>The component's licensing entry point; the key gates nothing here.</summary>
    public static class ComponentInfo
    {
        public static void SetLicense(string serialKey)
        {
        }
    }

    public class LoadOptions
    {
        private LoadOptions(bool legacyDoc)
        {
            LegacyDoc = legacyDoc;
        }

        internal bool LegacyDoc { get; }

        public static LoadOptions DocxDefault { get; } = new LoadOptions(false);

        public static LoadOptions DocDefault { get; } = new LoadOptions(true);
    }

    internal enum SaveFormat
    {
        Docx,
        Pdf,
        Image,
        Xps,
    }

    public class SaveOptions
    {
        internal SaveOptions(SaveFormat format)
        {
            Format = format;
        }

        internal SaveFormat Format { get; }

        public static SaveOptions DocxDefault { get; } = new SaveOptions(SaveFormat.Docx);

        public static SaveOptions PdfDefault { get; } = new SaveOptions(SaveFormat.Pdf);

        /// <summary>A JPEG of the first page.</summary>
        public static SaveOptions ImageDefault { get; } = new SaveOptions(SaveFormat.Image);

        public static SaveOptions XpsDefault { get; } = new SaveOptions(SaveFormat.Xps);
    }

    public class PdfSaveOptions : SaveOptions
    {
        public PdfSaveOptions() : base(SaveFormat.Pdf)
        {
        }

        /// <summary>Password needed to open the PDF; null or empty for none.</summary>
        public string DocumentOpenPassword { get; set; }
    }

    /// <summary>A Word document held open in memory for editing.</summary>
    public sealed class DocumentModel : Element
    {
        // Keeps the package (and the stream under it) alive as long as the model.
        private readonly WordprocessingDocument _package;

        private DocumentModel(WordprocessingDocument package) : base(package.MainDocumentPart.Document.Body)
        {
            _package = package;
        }

        public override ElementType ElementType => ElementType.DocumentModel;

        /// <summary>The body's blocks, read anew on each call.</summary>
        public override ContentRange Content => new ContentRange(Node.ChildElements.Where(e => !(e is W.SectionProperties)));

        /// <summary>The sections; a paragraph carrying section properties ends one.</summary>
        public IReadOnlyList<Section> Sections
        {
            get
            {
                var sections = new List<Section>();
                var blocks = new List<Block>();
                foreach (var child in Node.ChildElements)
                {
                    var block = Block.FromBody(child);
                    if (block != null) blocks.Add(block);
                    if (child is W.Paragraph p && p.ParagraphProperties?.SectionProperties != null)
                    {
                        sections.Add(new Section(Node, blocks));
                        blocks = new List<Block>();
                    }
                }
                sections.Add(new Section(Node, blocks));
                return sections;
            }
        }

        /// <summary>Loads a file: ".doc" as legacy Word, anything else as .docx.</summary>
        public static DocumentModel Load(string path)
        {
            using (var file = File.OpenRead(path))
            {
                var legacy = path.EndsWith(".doc", StringComparison.OrdinalIgnoreCase);
                return Load(file, legacy ? LoadOptions.DocDefault : LoadOptions.DocxDefault);
            }
        }

        /// <summary>
        /// Loads a document from the stream. A .docx under a .doc name is read all the same; a
        /// real binary .doc, like any unreadable file, fails with an IOException.
        /// </summary>
        public static DocumentModel Load(Stream stream, LoadOptions options)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var bytes = memory.GetBuffer();
            var isZip = memory.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K';
            if (options.LegacyDoc && !isZip)
            {
                throw new IOException("Legacy binary Word (.doc) files cannot be read here; save the document as .docx.");
            }
            memory.Position = 0;
            try
            {
                return new DocumentModel(WordprocessingDocument.Open(memory, true));
            }
            catch (Exception e) when (!(e is IOException))
            {
                throw new IOException("The file is not a readable Word (.docx) document.", e);
            }
        }

        public override Element Clone(bool deep)
        {
            throw new NotSupportedException("A whole document cannot be cloned.");
        }

        /// <summary>Writes the document as .docx, or as a text-only PDF or JPEG stand-in.</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            switch (options.Format)
            {
                case SaveFormat.Docx:
                    using (var copy = new MemoryStream())
                    {
                        // Closing the clone finishes the package in the copy.
                        _package.Clone(copy).Dispose();
                        copy.WriteTo(stream);
                    }
                    break;
                case SaveFormat.Pdf:
                    PdfStandIn.Write(stream, TextPages.Paginate(TextLines()), (options as PdfSaveOptions)?.DocumentOpenPassword);
                    break;
                case SaveFormat.Image:
                    JpegStandIn.Write(stream, TextPages.Paginate(TextLines()).First());
                    break;
                default:
                    throw new NotSupportedException("Use ConvertToXpsDocument for XPS output.");
            }
        }

        /// <summary>An in-memory XPS document holding the text lines (stand-in, WPF only).</summary>
        public XpsDocument ConvertToXpsDocument(SaveOptions options)
        {
            return XpsStandIn.Create(TextPages.Paginate(TextLines()));
        }

        private IEnumerable<string> TextLines()
        {
            return Content.ToString().TrimEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }
    }
}
