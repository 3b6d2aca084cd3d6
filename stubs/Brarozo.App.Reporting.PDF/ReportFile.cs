// Stand-in for the Brarozo PDF reporting product's renderer: lists each client's forms and form XML data as text lines,
// writes them as a PDF 1.4 report and spools copies to the printer stand-in (a folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Brarozo.App.Reporting.PDF.API_2;

namespace Brarozo.App.Reporting.PDF.Generator
{
    internal sealed class ReportFile
    {
        private const int LinesPerPage = 56;
        private const int MaxLineLength = 95;

        internal string Path { get; }

        internal List<string> Lines { get; } = new List<string>();

        /// <summary>Renders the clients' forms into folder\fileName.pdf and copies it to each client's SaveToLocation.</summary>
        internal ReportFile(string folder, string fileName, string title, IEnumerable<ReportClient> clients)
        {
            Directory.CreateDirectory(folder);
            Path = System.IO.Path.Combine(folder, fileName + ".pdf");
            Lines.Add(title);
            foreach (ReportClient client in clients)
            {
                List<string> data = ReadFormData(client.XMLFile);
                foreach (FormToPrint form in client.Forms.DefaultIfEmpty(new FormToPrint()))
                {
                    Lines.Add("");
                    Lines.Add("Form: " + form.Form);
                    Lines.Add("Fill mode: " + form.FillMode);
                    Lines.Add("Client ID: " + client.ClientID);
                    Lines.Add(client.DetailLine());
                    Lines.AddRange(data);
                }
            }
            WritePdf(Path, Lines);
            foreach (ReportClient client in clients.Where(c => !string.IsNullOrEmpty(c.SaveToLocation)))
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(client.SaveToLocation)));
                File.Copy(Path, client.SaveToLocation, true);
            }
        }

        /// <summary>A report name from the first client and form: "ClientID-formType".</summary>
        internal static string DefaultName(IEnumerable<ReportClient> clients)
        {
            ReportClient first = clients.First();
            string name = first.ClientID + "-" + (first.Forms.Length > 0 ? first.Forms[0].Form : formType.INTL_UNDEFINED);
            return string.Concat(name.Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        /// <summary>Copies the report into the printer's spool folder (BRAROZO_PRINTER_SPOOL, else "Printed" beside the report).</summary>
        internal string Spool()
        {
            string spool = Environment.GetEnvironmentVariable("BRAROZO_PRINTER_SPOOL");
            if (string.IsNullOrEmpty(spool))
            {
                spool = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)), "Printed");
            }
            Directory.CreateDirectory(spool);
            string job = System.IO.Path.GetFileNameWithoutExtension(Path) + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string target = System.IO.Path.Combine(spool, job + ".pdf");
            for (int i = 2; File.Exists(target); i++)
            {
                target = System.IO.Path.Combine(spool, job + "-" + i + ".pdf");
            }
            File.Copy(Path, target);
            return target;
        }

        private static List<string> ReadFormData(string xmlFile)
        {
            if (string.IsNullOrEmpty(xmlFile))
            {
                return new List<string> { "(no form XML given)" };
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(xmlFile));
            return doc.SelectNodes("//*[not(*)]").Cast<XmlElement>().Select(e => e.LocalName + ": " + e.InnerText.Trim()).ToList();
        }

        private static void WritePdf(string path, List<string> lines)
        {
            List<string> wrapped = new List<string>();
            foreach (string line in lines)
            {
                string rest = line;
                do
                {
                    wrapped.Add(rest.Length > MaxLineLength ? rest.Substring(0, MaxLineLength) : rest);
                    rest = rest.Length > MaxLineLength ? "    " + rest.Substring(MaxLineLength) : "";
                }
                while (rest.Length > 0);
            }
            int pages = Math.Max(1, (wrapped.Count + LinesPerPage - 1) / LinesPerPage);
            List<string> objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(p => (4 + 2 * p) + " 0 R")) + "] /Count " + pages + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            for (int p = 0; p < pages; p++)
            {
                StringBuilder content = new StringBuilder("BT /F1 10 Tf 13 TL 50 792 Td\n");
                foreach (string line in wrapped.Skip(p * LinesPerPage).Take(LinesPerPage))
                {
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                }
                content.Append("ET\nBT /F1 8 Tf 50 30 Td (Page " + (p + 1) + " of " + pages + ") Tj ET\n");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * p) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream");
            }
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                List<long> offsets = new List<long>();
                Action<string> write = text => { byte[] bytes = latin1.GetBytes(text); stream.Write(bytes, 0, bytes.Length); };
                write("%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(stream.Position);
                    write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = stream.Position;
                write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")));
                write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }

        private static string Escape(string line)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in line)
            {
                char ch = c < ' ' ? ' ' : c > '\u00FF' || (c >= '\u007F' && c < '\u00A0') ? '?' : c;
                if (ch == '\\' || ch == '(' || ch == ')')
                {
                    text.Append('\\');
                }
                text.Append(ch);
            }
            return text.ToString();
        }
    }
}
