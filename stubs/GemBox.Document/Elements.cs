// Replacement for GemBox.Document's element tree, written from this project's callers. Each
// element wraps a node of the DocumentFormat.OpenXml tree, so edits go straight to the document.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using GemBox.Document.Tables;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GemBox.Document
{
    public enum ElementType
    {
        DocumentModel,
        Section,
        Paragraph,
        Table,
        TableRow,
        TableCell,
        /// <summary>Another block holding paragraphs, such as a content control.</summary>
        Other,
    }

    public abstract class Element
    {
        internal Element(OpenXmlElement node)
        {
            Node = node;
        }

        internal OpenXmlElement Node { get; }

        public abstract ElementType ElementType { get; }

        /// <summary>The element's content; live, so edits through it change the document.</summary>
        public virtual ContentRange Content => new ContentRange(new[] { Node });

        /// <summary>A detached copy, to be placed with <see cref="ContentPosition.InsertRange"/>.</summary>
        public virtual Element Clone(bool deep)
        {
            return Wrap(Node.CloneNode(deep));
        }

        internal static Element Wrap(OpenXmlElement node)
        {
            switch (node)
            {
                case W.TableRow row: return new TableRow(row);
                case W.TableCell cell: return new TableCell(cell);
                default: return Block.FromBody(node) ?? new Block(node);
            }
        }
    }

    /// <summary>The blocks between two section breaks.</summary>
    public sealed class Section : Element
    {
        internal Section(OpenXmlElement body, IReadOnlyList<Block> blocks) : base(body)
        {
            Blocks = blocks;
        }

        public IReadOnlyList<Block> Blocks { get; }

        public override ElementType ElementType => ElementType.Section;

        public override ContentRange Content => new ContentRange(Blocks.Select(b => b.Node));

        public override Element Clone(bool deep)
        {
            throw new NotSupportedException("A section cannot be cloned.");
        }
    }

    /// <summary>A body-level element: a paragraph, a table, or another block holding paragraphs.</summary>
    public class Block : Element
    {
        internal Block(OpenXmlElement node) : base(node)
        {
        }

        public override ElementType ElementType => ElementType.Other;

        /// <summary>Wraps a body child; null for one holding no paragraphs (bookmarks, section properties).</summary>
        internal static Block FromBody(OpenXmlElement node)
        {
            switch (node)
            {
                case W.Paragraph _: return new Paragraph(node);
                case W.Table _: return new Table(node);
                case W.SectionProperties _: return null;
                default: return node.Descendants<W.Paragraph>().Any() ? new Block(node) : null;
            }
        }
    }

    public sealed class Paragraph : Block
    {
        internal Paragraph(OpenXmlElement node) : base(node)
        {
        }

        public override ElementType ElementType => ElementType.Paragraph;
    }
}

namespace GemBox.Document.Tables
{
    public sealed class Table : Block
    {
        internal Table(OpenXmlElement node) : base(node)
        {
        }

        public override ElementType ElementType => ElementType.Table;

        public IReadOnlyList<TableRow> Rows => Node.Elements<W.TableRow>().Select(r => new TableRow(r)).ToList();
    }

    public sealed class TableRow : Element
    {
        internal TableRow(OpenXmlElement node) : base(node)
        {
        }

        public override ElementType ElementType => ElementType.TableRow;

        public IReadOnlyList<TableCell> Cells => Node.Elements<W.TableCell>().Select(c => new TableCell(c)).ToList();
    }

    public sealed class TableCell : Element
    {
        internal TableCell(OpenXmlElement node) : base(node)
        {
        }

        public override ElementType ElementType => ElementType.TableCell;

        /// <summary>The cell's blocks, without its properties.</summary>
        public override ContentRange Content => new ContentRange(Node.ChildElements.Where(e => !(e is W.TableCellProperties)));
    }
}
