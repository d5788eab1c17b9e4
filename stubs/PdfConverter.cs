// Stand-in for the maker's document-to-PDF converter (ToPdf.Syvirix.Convert.Pdf), which
// BusinessVisor.ContestaExpedientePDF uses to merge the files of a case into one PDF. PDF files
// and images (JPEG, PNG, BMP; TIFF pages through System.Drawing) are merged for real with PDFsharp.
// Word, Excel and PowerPoint files need a document renderer, which is not rebuilt here: those
// calls throw NotSupportedException.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ToPdf.Syvirix.Convert
{
    public class Pdf
    {
        private readonly PdfDocument documento = new PdfDocument();

        public void AddDocxToPdf(Stream stream) { throw SinRenderer("Word"); }
        public void AddXlsxToPdf(Stream stream) { throw SinRenderer("Excel"); }
        public void AddPptxToPdf(Stream stream) { throw SinRenderer("PowerPoint"); }

        /// <summary>Appends every page of a PDF.</summary>
        public void AddPdfToPdf(Stream stream)
        {
            using (PdfDocument origen = PdfReader.Open(stream, PdfDocumentOpenMode.Import))
                foreach (PdfPage pagina in origen.Pages)
                    documento.AddPage(pagina);
        }

        /// <summary>Appends an image as a page of its own size; a TIFF gives one page per frame.</summary>
        public void AddImgToPdf(byte[] data)
        {
            bool tiff = data.Length > 3 && ((data[0] == 'I' && data[1] == 'I' && data[2] == 42) || (data[0] == 'M' && data[1] == 'M' && data[3] == 42));
            if (!tiff)
            {
                AddPagina(new MemoryStream(data));
                return;
            }
            using (Image imagen = Image.FromStream(new MemoryStream(data)))
            {
                int paginas = imagen.GetFrameCount(FrameDimension.Page);
                for (int i = 0; i < paginas; i++)
                {
                    imagen.SelectActiveFrame(FrameDimension.Page, i);
                    MemoryStream png = new MemoryStream();
                    imagen.Save(png, ImageFormat.Png);
                    png.Position = 0;
                    AddPagina(png);
                }
            }
        }

        /// <summary>The merged PDF.</summary>
        public byte[] Get_Pdf()
        {
            using (MemoryStream salida = new MemoryStream())
            {
                documento.Save(salida, false);
                return salida.ToArray();
            }
        }

        private void AddPagina(Stream imagen)
        {
            using (XImage img = XImage.FromStream(imagen))
            {
                PdfPage pagina = documento.AddPage();
                pagina.Width = XUnit.FromPoint(img.PointWidth);
                pagina.Height = XUnit.FromPoint(img.PointHeight);
                using (XGraphics gfx = XGraphics.FromPdfPage(pagina))
                    gfx.DrawImage(img, 0, 0, img.PointWidth, img.PointHeight);
            }
        }

        private static NotSupportedException SinRenderer(string formato)
        {
            return new NotSupportedException("Converting " + formato + " files to PDF needs a document renderer, " +
                "which this stand-in of the converter does not have; only PDF files and images are merged.");
        }
    }
}
