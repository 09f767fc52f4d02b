using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace BookletCreator.BookletLib
{
    /// <summary>
    /// Lays the chosen pages of the input PDFs out as saddle-stitched booklets for duplex
    /// printing: two pages on each side of a landscape sheet, the sheets folded and nested.
    /// </summary>
    public class BookletEngine
    {
        public BookletParameters Parameters { get; set; } = new BookletParameters();

        /// <summary>
        /// Raised with the percentage done, 0 to 100, while CreateBooklet works.
        /// </summary>
        public event Action<int>? Progress;

        /// <summary>
        /// Opens the file to check it; the caller closes the document. A missing or wrong password
        /// gives "The file is password-protected.", a file that is no PDF its own message.
        /// </summary>
        public static PdfDocument OpenAndCheckFile(string path, string? password)
        {
            PdfDocument? document;
            try
            {
                // The password provider is asked only when the password is missing or wrong, and
                // aborting makes Open return null.
                document = PdfReader.Open(path, password, PdfDocumentOpenMode.Import, args => args.Abort = true);
            }
            catch (Exception e)
            {
                throw new BookletCreatorException(e.Message, e);
            }

            return document ?? throw new BookletCreatorException("The file is password-protected.");
        }

        /// <summary>
        /// Writes the booklets to outputFile, or with SeparateFiles each to "name 1.pdf",
        /// "name 2.pdf"… beside it, and returns the files written.
        /// </summary>
        public List<string> CreateBooklet(List<PDFParams> inputs, string outputFile)
        {
            // Each chosen page: the input's form and the page number to draw from it.
            var pages = new List<(XPdfForm Form, int Number)>();
            foreach (PDFParams input in inputs)
            {
                XPdfForm form = XPdfForm.FromStream(new MemoryStream(File.ReadAllBytes(input.Path)), input.Password);
                pages.AddRange(RangeParser.GetPages(input.PagesStr, form.PageCount).Select(number => (form, number)));
            }

            if (Parameters.PagesLimit > 0 && pages.Count > Parameters.PagesLimit)
            {
                pages.RemoveRange(Parameters.PagesLimit, pages.Count - Parameters.PagesLimit);
            }

            // Each booklet lists indexes into pages, padded with blanks (-1) to a multiple of four.
            int perBooklet = Parameters.PagesPerBooklet > 0 ? Parameters.PagesPerBooklet : pages.Count;
            var booklets   = new List<List<int>>();
            for (int first = 0; first < pages.Count; first += perBooklet)
            {
                List<int> booklet = Enumerable.Range(first, Math.Min(perBooklet, pages.Count - first)).ToList();
                booklet.InsertRange(Parameters.LastPageBackCover ? booklet.Count - 1 : booklet.Count,
                    Enumerable.Repeat(-1, (4 - booklet.Count % 4) % 4));
                booklets.Add(booklet);
            }

            XSize sheet = new XSize(Parameters.PaperSize.Width, Parameters.PaperSize.Height);
            if (Parameters.PaperSize == BookletParameters.AutoSize)
            {
                pages[0].Form.PageNumber = pages[0].Number;
                sheet = new XSize(2 * pages[0].Form.PointWidth, pages[0].Form.PointHeight);
            }

            var          files       = new List<string>();
            int          sheetsDone  = 0;
            int          sheetsTotal = booklets.Sum(booklet => booklet.Count / 4);
            PdfDocument? document    = null;
            for (int b = 0; b < booklets.Count; b++)
            {
                document ??= new PdfDocument();
                List<int> booklet = booklets[b];
                int       n       = booklet.Count;
                for (int s = 0; s < n / 2; s += 2)
                {
                    // Sheet s/2 holds the last and first pages not yet placed: on its front the
                    // later one on the left, on its back the next two the other way round.
                    AddSide(document, sheet, pages, booklet[n - 1 - s], booklet[s], false);
                    AddSide(document, sheet, pages, booklet[s + 1], booklet[n - 2 - s], true);
                    Progress?.Invoke(++sheetsDone * 100 / sheetsTotal);
                }

                if (Parameters.SeparateFiles || b == booklets.Count - 1)
                {
                    string file = !Parameters.SeparateFiles ? outputFile : Path.Combine(Path.GetDirectoryName(outputFile)!,
                        $"{Path.GetFileNameWithoutExtension(outputFile)} {b + 1}{Path.GetExtension(outputFile)}");
                    document.Save(file);
                    files.Add(file);
                    document = null;
                }
            }

            return files;
        }

        void AddSide(PdfDocument document, XSize sheet, List<(XPdfForm Form, int Number)> pages, int left, int right, bool back)
        {
            PdfPage page = document.AddPage();
            page.Width  = sheet.Width;
            page.Height = sheet.Height;
            using XGraphics gfx = XGraphics.FromPdfPage(page);
            if (back && Parameters.FlipBacksUpsideDown)
            {
                gfx.RotateAtTransform(180, new XPoint(sheet.Width / 2, sheet.Height / 2));
            }

            if (Parameters.RtlLanguage)
            {
                (left, right) = (right, left);
            }

            DrawPage(gfx, pages, left, new XRect(0, 0, sheet.Width / 2, sheet.Height));
            DrawPage(gfx, pages, right, new XRect(sheet.Width / 2, 0, sheet.Width / 2, sheet.Height));
        }

        /// <summary>
        /// Draws pages[index] centred in place, scaled to fit with its aspect kept; a blank (-1)
        /// draws nothing.
        /// </summary>
        void DrawPage(XGraphics gfx, List<(XPdfForm Form, int Number)> pages, int index, XRect place)
        {
            if (index < 0)
            {
                return;
            }

            XPdfForm form = pages[index].Form;
            form.PageNumber = pages[index].Number;
            double width  = form.PointWidth;
            double height = form.PointHeight;
            bool   turn   = Parameters.RotateLandscape && width > height && place.Height > place.Width;
            double scale  = turn ? Math.Min(place.Width / height, place.Height / width)
                                 : Math.Min(place.Width / width, place.Height / height);
            gfx.Save();
            gfx.TranslateTransform(place.X + place.Width / 2, place.Y + place.Height / 2);
            if (turn)
            {
                gfx.RotateTransform(Parameters.RotateClockwise ? 90 : -90);
            }

            gfx.DrawImage(form, -width * scale / 2, -height * scale / 2, width * scale, height * scale);
            gfx.Restore();

            int position = index + 1;
            if (Parameters.AddPageNumbers && position >= Parameters.NumberingFrom && position <= Parameters.NumberingTo)
            {
                gfx.DrawString((Parameters.NumberingStart + position - Parameters.NumberingFrom).ToString(),
                    new XFont("Arial", 10), XBrushes.Black, new XRect(place.X, place.Bottom - 30, place.Width, 20),
                    XStringFormats.Center);
            }
        }
    }
}
