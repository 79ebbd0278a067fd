// Stand-in for GemBox.Document (commercial, not served here): only the members that the
// Lightning Registration program calls. It reads and writes .docx packages itself (a .docx is a
// ZIP of XML parts), fills MERGEFIELD fields from an object's public properties, and renders a
// plain PDF of the document's text. There is no free limit, so FreeLimitReached never fires.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GemBox.Document.MailMerging;

namespace GemBox.Document
{
    public enum FreeLimitReachedAction { ThrowException, Stop, ContinueAsTrial }

    public class FreeLimitEventArgs : EventArgs
    {
        public FreeLimitReachedAction FreeLimitReachedAction { get; set; }
    }

    /// <summary>The library's licence entry points; this stand-in has no free limit.</summary>
    public static class ComponentInfo
    {
        public static void SetLicense(string serialKey) { }

        public static event EventHandler<FreeLimitEventArgs> FreeLimitReached;
    }

    public sealed class Version
    {
    }

    /// <summary>How a document is saved to a stream; only the PDF default is here.</summary>
    public sealed class SaveOptions
    {
        public static readonly SaveOptions PdfDefault = new SaveOptions();

        private SaveOptions()
        {
        }
    }

    public sealed class DocumentModel
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        // The package's parts in their order; the ones holding text are kept parsed.
        private readonly List<KeyValuePair<string, byte[]>> parts = new List<KeyValuePair<string, byte[]>>();
        internal readonly Dictionary<string, XDocument> TextParts = new Dictionary<string, XDocument>();

        private DocumentModel()
        {
            MailMerge = new MailMerge(this);
        }

        public MailMerge MailMerge { get; }

        public static DocumentModel Load(string path)
        {
            var document = new DocumentModel();
            using (var zip = ZipFile.OpenRead(path))
            {
                foreach (var entry in zip.Entries)
                {
                    using (var stream = entry.Open())
                    using (var buffer = new MemoryStream())
                    {
                        stream.CopyTo(buffer);
                        document.parts.Add(new KeyValuePair<string, byte[]>(entry.FullName, buffer.ToArray()));
                        if (IsTextPart(entry.FullName))
                            document.TextParts[entry.FullName] = XDocument.Load(new MemoryStream(buffer.ToArray()), LoadOptions.PreserveWhitespace);
                    }
                }
            }
            if (!document.TextParts.ContainsKey("word/document.xml"))
                throw new InvalidDataException("Not a Word document: " + path);
            return document;
        }

        private static bool IsTextPart(string name)
        {
            return name == "word/document.xml"
                || (name.StartsWith("word/header") || name.StartsWith("word/footer")) && name.EndsWith(".xml");
        }

        /// <summary>Saves as .docx or, rendered as plain text lines, as .pdf, by the path's extension.</summary>
        public void Save(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".docx":
                    SaveDocx(path);
                    break;
                case ".pdf":
                    using (var file = new FileStream(path, FileMode.Create))
                        Save(file, SaveOptions.PdfDefault);
                    break;
                default:
                    throw new NotSupportedException("The GemBox.Document stand-in saves .docx and .pdf only: " + path);
            }
        }

        /// <summary>Saves into a stream; PDF (rendered as plain text lines) is the only format here.</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            PdfWriter.Write(stream, TextLines());
        }

        private void SaveDocx(string path)
        {
            using (var file = new FileStream(path, FileMode.Create))
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
            {
                foreach (var part in parts)
                {
                    using (var stream = zip.CreateEntry(part.Key).Open())
                    {
                        if (TextParts.TryGetValue(part.Key, out var xml))
                            xml.Save(stream, System.Xml.Linq.SaveOptions.DisableFormatting);
                        else
                            stream.Write(part.Value, 0, part.Value.Length);
                    }
                }
            }
        }

        /// <summary>The body's paragraphs (table cells included) as lines of text.</summary>
        private IEnumerable<string> TextLines()
        {
            foreach (var paragraph in TextParts["word/document.xml"].Descendants(W + "p"))
            {
                var line = new StringBuilder();
                foreach (var element in paragraph.Descendants())
                {
                    if (element.Name == W + "t")
                        line.Append(element.Value);
                    else if (element.Name == W + "tab")
                        line.Append("    ");
                    else if (element.Name == W + "br" || element.Name == W + "cr")
                    {
                        yield return line.ToString();
                        line.Clear();
                    }
                }
                yield return line.ToString();
            }
        }
    }

    /// <summary>Writes text lines as a PDF in Helvetica on A4 pages.</summary>
    internal static class PdfWriter
    {
        private const int FontSize = 11, Leading = 15, Margin = 56, PageWidth = 595, PageHeight = 842;
        private const int LineChars = 90;
        private const int PageLines = (PageHeight - 2 * Margin) / Leading;

        public static void Write(Stream file, IEnumerable<string> lines)
        {
            var pages = new List<List<string>>();
            foreach (var line in lines.SelectMany(Wrap))
            {
                if (pages.Count == 0 || pages[pages.Count - 1].Count == PageLines)
                    pages.Add(new List<string>());
                pages[pages.Count - 1].Add(line);
            }
            if (pages.Count == 0)
                pages.Add(new List<string>());

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content per page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R"))
                    + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder();
                content.Append("BT /F1 " + FontSize + " Tf " + Leading + " TL " + Margin + " " + (PageHeight - Margin) + " Td\n");
                foreach (var line in page)
                    content.Append("(" + Escape(line) + ") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + PageWidth + " " + PageHeight + "]"
                    + " /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count + 2) + " 0 R >>");
                objects.Add("<< /Length " + Latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
            }

            var offsets = new List<long>();
            Put(file, "%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Position);
                Put(file, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = file.Position;
            var table = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                table.Append(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            table.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            Put(file, table.ToString());
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        private static void Put(Stream stream, string text)
        {
            var bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        // Breaks a line at spaces so it fits the page width.
        private static IEnumerable<string> Wrap(string line)
        {
            while (line.Length > LineChars)
            {
                int cut = line.LastIndexOf(' ', LineChars);
                if (cut <= 0)
                    cut = LineChars;
                yield return line.Substring(0, cut);
                line = line.Substring(cut).TrimStart(' ');
            }
            yield return line;
        }

        // Characters the Latin-1 font cannot show become '?'.
        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '(' || c == ')' || c == '\\')
                    escaped.Append('\\').Append(c);
                else
                    escaped.Append(c < 32 || c > 255 || (c >= 127 && c < 160) ? '?' : c);
            }
            return escaped.ToString();
        }
    }
}

namespace GemBox.Document.MailMerging
{
    public sealed class MailMerge
    {
        private static readonly XNamespace W = DocumentModel.W;
        private readonly DocumentModel document;

        internal MailMerge(DocumentModel document)
        {
            this.document = document;
        }

        /// <summary>
        /// Replaces each MERGEFIELD whose name is a public property of <paramref name="source"/>
        /// with the property's value as text; other fields stay. Returns how many fields were filled.
        /// </summary>
        public int Execute(object source)
        {
            var values = source.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => Convert.ToString(p.GetValue(source, null), CultureInfo.CurrentCulture) ?? "",
                    StringComparer.OrdinalIgnoreCase);
            int merged = 0;
            foreach (var part in document.TextParts.Values)
                merged += MergeSimpleFields(part, values) + MergeComplexFields(part, values);
            return merged;
        }

        // <w:fldSimple w:instr=" MERGEFIELD Name "> with its result runs inside.
        private static int MergeSimpleFields(XDocument part, Dictionary<string, string> values)
        {
            int merged = 0;
            foreach (var field in part.Descendants(W + "fldSimple").ToList())
            {
                if (values.TryGetValue(FieldName((string)field.Attribute(W + "instr")) ?? "", out var value))
                {
                    field.ReplaceWith(ValueRun(field.Descendants(W + "r").FirstOrDefault(), value));
                    merged++;
                }
            }
            return merged;
        }

        // Runs from fldChar "begin" over instrText, "separate" and the result to "end"; fields may nest.
        private static int MergeComplexFields(XDocument part, Dictionary<string, string> values)
        {
            int merged = 0;
            var runs = part.Descendants(W + "r").ToList();
            for (int begin = 0; begin < runs.Count; begin++)
            {
                if (FieldChar(runs[begin]) != "begin")
                    continue;
                int depth = 0, end = begin, separate = -1;
                var instruction = new StringBuilder();
                for (; end < runs.Count; end++)
                {
                    string kind = FieldChar(runs[end]);
                    if (kind == "begin")
                        depth++;
                    else if (kind == "end" && --depth == 0)
                        break;
                    else if (kind == "separate" && depth == 1)
                        separate = end;
                    else if (depth == 1 && separate < 0)
                        instruction.Append(string.Concat(runs[end].Elements(W + "instrText").Select(t => t.Value)));
                }
                if (end == runs.Count || !values.TryGetValue(FieldName(instruction.ToString()) ?? "", out var value))
                    continue;
                var format = separate >= 0 && separate + 1 < end ? runs[separate + 1] : runs[begin];
                runs[begin].AddBeforeSelf(ValueRun(format, value));
                for (int i = begin; i <= end; i++)
                    runs[i].Remove();
                begin = end;
                merged++;
            }
            return merged;
        }

        private static string FieldChar(XElement run)
        {
            return (string)run.Element(W + "fldChar")?.Attribute(W + "fldCharType");
        }

        // The field name after MERGEFIELD, plain or in quotes; null for other fields.
        private static string FieldName(string instruction)
        {
            string text = (instruction ?? "").Trim();
            if (!text.StartsWith("MERGEFIELD", StringComparison.OrdinalIgnoreCase))
                return null;
            text = text.Substring("MERGEFIELD".Length).TrimStart();
            if (text.StartsWith("\""))
            {
                int close = text.IndexOf('"', 1);
                return close < 0 ? text.Substring(1) : text.Substring(1, close - 1);
            }
            int space = text.IndexOfAny(new[] { ' ', '\t' });
            return space < 0 ? text : text.Substring(0, space);
        }

        // A run holding the value, formatted like the field's result run when it has one.
        private static XElement ValueRun(XElement format, string value)
        {
            return new XElement(W + "r",
                format?.Element(W + "rPr") == null ? null : new XElement(format.Element(W + "rPr")),
                new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), value));
        }
    }
}

namespace GemBox.Document.Tables
{
    // Reporter imports this namespace; a namespace exists in an assembly only through its types.
    public sealed class Table
    {
    }
}
