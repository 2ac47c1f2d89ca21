// Stand-in for PDFsharp's XPS converter (see README): each page of the XPS document is rendered
// to a JPEG image at 96 dpi and written as one page of a plain PDF file.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>Converts the document docIndex of the XPS file xpsFile into the PDF file pdfFile.</summary>
        public static void Convert(string xpsFile, string pdfFile, int docIndex)
        {
            // PDFsharp's converter carries XPS content over as PDF vector graphics and text, but
            // here every page becomes a bitmap, so the output's text can't be selected or searched
            // and blurs when zoomed.
            var pages = new List<(byte[] Jpeg, int Width, int Height)>();
            using (var xps = new XpsDocument(xpsFile, FileAccess.Read))
            {
                DocumentReference reference = xps.GetFixedDocumentSequence().References[docIndex];
                DocumentPaginator paginator = reference.GetDocument(false).DocumentPaginator;
                for (int i = 0; i < paginator.PageCount; i++)
                {
                    DocumentPage page = paginator.GetPage(i);
                    int width = (int)page.Size.Width, height = (int)page.Size.Height;
                    var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    var white = new DrawingVisual();
                    using (DrawingContext dc = white.RenderOpen())
                    {
                        dc.DrawRectangle(Brushes.White, null, new System.Windows.Rect(0, 0, width, height));
                    }
                    bitmap.Render(white);
                    bitmap.Render(page.Visual);
                    var encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        pages.Add((ms.ToArray(), width, height));
                    }
                }
            }

            WritePdf(pdfFile, pages);
        }

        // Objects: 1 catalog, 2 page tree, then per page: page, image, content stream.
        private static void WritePdf(string pdfFile, List<(byte[] Jpeg, int Width, int Height)> pages)
        {
            using (var fs = new FileStream(pdfFile, FileMode.Create, FileAccess.Write))
            {
                var offsets = new List<long>();
                void Write(string s) { byte[] b = Encoding.ASCII.GetBytes(s); fs.Write(b, 0, b.Length); }
                void Begin(int id) { offsets.Add(fs.Position); Write($"{id} 0 obj\n"); }

                Write("%PDF-1.4\n");
                Begin(1);
                Write("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                Begin(2);
                var kids = new StringBuilder();
                for (int i = 0; i < pages.Count; i++) kids.Append($"{3 + i * 3} 0 R ");
                Write($"<< /Type /Pages /Kids [{kids}] /Count {pages.Count} >>\nendobj\n");
                for (int i = 0; i < pages.Count; i++)
                {
                    int id = 3 + i * 3;
                    var (jpeg, w, h) = pages[i];
                    // PDF units are points (1/72 inch); the page was rendered at 96 dpi.
                    double pw = w * 72.0 / 96.0, ph = h * 72.0 / 96.0;
                    string size = $"{pw:0.##} {ph:0.##}".Replace(',', '.');
                    Begin(id);
                    Write($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {size}] /Resources << /XObject << /Im0 {id + 1} 0 R >> >> /Contents {id + 2} 0 R >>\nendobj\n");
                    Begin(id + 1);
                    Write($"<< /Type /XObject /Subtype /Image /Width {w} /Height {h} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>\nstream\n");
                    fs.Write(jpeg, 0, jpeg.Length);
                    Write("\nendstream\nendobj\n");
                    string content = $"q {size.Replace(" ", " 0 0 ")} 0 0 cm /Im0 Do Q";
                    Begin(id + 2);
                    Write($"<< /Length {content.Length} >>\nstream\n{content}\nendstream\nendobj\n");
                }

                long xref = fs.Position;
                Write($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
                foreach (long o in offsets) Write($"{o:0000000000} 00000 n \n");
                Write($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            }
        }
    }
}
