// Stand-in written for this project's callers: an in-memory XPS document of the text lines, one
// fixed page per page of text (no Word layout, formatting or pictures). WPF only: this class is
// kept apart so that the rest of the assembly loads where WPF is missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

namespace GemBox.Document
{
    internal static class XpsStandIn
    {
        internal static XpsDocument Create(List<List<string>> pages)
        {
            var document = new FixedDocument();
            var size = new Size(96 * 8.27, 96 * 11.69);
            foreach (var lines in pages)
            {
                var page = new FixedPage { Width = size.Width, Height = size.Height, Background = Brushes.White };
                var text = new TextBlock { Text = string.Join("\n", lines), FontSize = 13, LineHeight = 18 };
                FixedPage.SetLeft(text, 60);
                FixedPage.SetTop(text, 60);
                page.Children.Add(text);
                page.Measure(size);
                page.Arrange(new Rect(size));
                document.Pages.Add(new PageContent { Child = page });
            }

            // Registered in the package store so that viewers can resolve the document's parts.
            var uri = new Uri($"pack://gembox-document-{Guid.NewGuid():N}.xps");
            var package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            PackageStore.AddPackage(uri, package);
            var xps = new XpsDocument(package, CompressionOption.Normal, uri.AbsoluteUri);
            XpsDocument.CreateXpsDocumentWriter(xps).Write(document);
            return xps;
        }
    }
}
