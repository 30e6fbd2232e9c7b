// Stand-in for Paroxe.PdfRenderer.Examples.PDFBytesSupplierExample: the PDF renderer plug-in's sample document, a blank one-page PDF built in code.
using System.Collections.Generic;
using System.Text;

namespace Paroxe.PdfRenderer.Examples
{
    public static class PDFBytesSupplierExample
    {
        public static byte[] PDFSampleByteArray
        {
            get
            {
                string[] objects =
                {
                    "<< /Type /Catalog /Pages 2 0 R >>",
                    "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>"
                };
                var pdf = new StringBuilder("%PDF-1.4\n");
                var offsets = new List<int>();
                for (int i = 0; i < objects.Length; i++)
                {
                    offsets.Add(pdf.Length);
                    pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
                }
                int xref = pdf.Length;
                pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
                foreach (int offset in offsets)
                {
                    pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
                }
                pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n")
                    .Append(xref).Append("\n%%EOF\n");
                return Encoding.ASCII.GetBytes(pdf.ToString());
            }
        }
    }
}
