// Stand-in for the ERP API server: the report renderer, replaced by a plain one-column PDF of text lines.
using System.Globalization;
using System.Text;

namespace AlteRo.ERP.Api;

public static class Pdf
{
    private const int LinesPerPage = 50;

    /// <summary>A PDF listing the title, then each line, in Helvetica, 50 lines a page.</summary>
    public static byte[] Build(string title, IEnumerable<string> lines)
    {
        var pages = new[] { title, "" }.Concat(lines).Chunk(LinesPerPage).ToList();
        var objects = new List<string>
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
        };
        foreach (var page in pages)
        {
            var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
            foreach (var line in page) text.Append('(').Append(Escape(line)).Append(") '\n");
            text.Append("ET");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
            objects.Add($"<< /Length {Latin1.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream");
        }
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(Latin1.GetByteCount(pdf.ToString()));
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = Latin1.GetByteCount(pdf.ToString());
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Latin1.GetBytes(pdf.ToString());
    }

    public static string Money(decimal? value) => (value ?? 0).ToString("N2", CultureInfo.GetCultureInfo("fr-FR")) + " EUR";

    private static readonly Encoding Latin1 = Encoding.Latin1;

    private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")
        .Replace('\u202f', ' ').Replace('\u00a0', ' ');
}
