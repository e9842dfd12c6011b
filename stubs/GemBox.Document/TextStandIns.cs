// Stand-ins written for this project's callers: no Word layout engine can be had here, so PDF and
// JPEG output hold only the document's text lines in a plain font, wrapped and cut into A4 pages
// (no formatting, tables, pictures, headers or footers).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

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

    /// <summary>A PDF of the text lines in Helvetica; with a password, RC4 128-bit encrypted (PDF standard security, revision 3).</summary>
    internal static class PdfStandIn
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private static readonly byte[] Padding =
        {
            0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
            0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A,
        };

        private const int Permissions = -4;

        internal static void Write(Stream output, List<List<string>> pages, string password)
        {
            var id = Guid.NewGuid().ToByteArray();
            byte[] key = null;
            var objects = new List<byte[]>
            {
                Latin1.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
                Latin1.GetBytes($"<< /Type /Pages /Count {pages.Count} /Kids [{string.Join(" ", pages.Select((p, i) => $"{4 + 2 * i} 0 R"))}] >>"),
                Latin1.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"),
            };
            var owner = string.IsNullOrEmpty(password) ? null : OwnerValue(password);
            if (owner != null) key = FileKey(password, owner, id);
            foreach (var page in pages)
            {
                var contentNumber = objects.Count + 2;
                objects.Add(Latin1.GetBytes($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {contentNumber} 0 R >>"));
                var text = new StringBuilder("BT /F1 10 Tf 13 TL 50 792 Td\n");
                page.ForEach(l => text.Append('(').Append(Escape(l)).Append(") Tj T*\n"));
                var content = Latin1.GetBytes(text.Append("ET\n").ToString());
                if (key != null) content = Rc4(ObjectKey(key, contentNumber), content);
                objects.Add(Concat(Latin1.GetBytes($"<< /Length {content.Length} >>\nstream\n"), content, Latin1.GetBytes("\nendstream")));
            }
            var encrypt = "";
            if (owner != null)
            {
                objects.Add(Latin1.GetBytes($"<< /Filter /Standard /V 2 /R 3 /Length 128 /P {Permissions} /O <{Hex(owner)}> /U <{Hex(UserValue(key, id))}> >>"));
                encrypt = $" /Encrypt {objects.Count} 0 R";
            }

            var file = new MemoryStream();
            void Put(string s) => file.Write(Latin1.GetBytes(s), 0, s.Length);
            Put("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            var offsets = new List<long>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Position);
                Put($"{i + 1} 0 obj\n");
                file.Write(objects[i], 0, objects[i].Length);
                Put("\nendobj\n");
            }
            var xref = file.Position;
            Put($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => Put($"{o:D10} 00000 n \n"));
            Put($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /ID [<{Hex(id)}> <{Hex(id)}>]{encrypt} >>\nstartxref\n{xref}\n%%EOF\n");
            file.WriteTo(output);
        }

        private static string Escape(string line)
        {
            var text = new StringBuilder();
            foreach (var c in line)
            {
                if (c == '\\' || c == '(' || c == ')') text.Append('\\');
                text.Append(c < ' ' || c > '\u00ff' ? '?' : c);
            }
            return text.ToString();
        }

        // The owner password is the user password, so the one password opens it with all rights.
        private static byte[] OwnerValue(string password)
        {
            var hash = Md5(Padded(password));
            for (var i = 0; i < 50; i++) hash = Md5(hash);
            var value = Rc4(hash, Padded(password));
            for (var i = 1; i <= 19; i++) value = Rc4(hash.Select(b => (byte)(b ^ i)).ToArray(), value);
            return value;
        }

        private static byte[] FileKey(string password, byte[] owner, byte[] id)
        {
            var key = Md5(Concat(Padded(password), owner, BitConverter.GetBytes(Permissions), id));
            for (var i = 0; i < 50; i++) key = Md5(key);
            return key;
        }

        private static byte[] UserValue(byte[] key, byte[] id)
        {
            var value = Rc4(key, Md5(Concat(Padding, id)));
            for (var i = 1; i <= 19; i++) value = Rc4(key.Select(b => (byte)(b ^ i)).ToArray(), value);
            return Concat(value, Padding.Take(16).ToArray());
        }

        private static byte[] ObjectKey(byte[] key, int number)
        {
            return Md5(Concat(key, new[] { (byte)number, (byte)(number >> 8), (byte)(number >> 16), (byte)0, (byte)0 }));
        }

        private static byte[] Padded(string password)
        {
            return Latin1.GetBytes(password).Concat(Padding).Take(32).ToArray();
        }

        private static byte[] Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return md5.ComputeHash(data);
        }

        private static byte[] Rc4(byte[] key, byte[] data)
        {
            var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            var result = new byte[data.Length];
            for (int k = 0, i = 0, j = 0; k < data.Length; k++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[k] = (byte)(data[k] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private static string Hex(byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("X2")));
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
