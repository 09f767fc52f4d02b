/*
 * Tests BookletEngine and RangeParser end to end on real files. MakePdf writes inputs whose page k
 * is firstWidth + k points wide. CreateBooklet lays them out, and ReadSides turns each output side
 * back into text such as "104 101", so each expected string names pages by their width.
 */
using System.Drawing;
using BookletCreator.BookletLib;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace BookletCreator.Tests
{
    public class BookletEngineTests
    {
        /// <summary>
        /// Each half of this sheet is 421 by 595 points, taller than wide, so only an input page
        /// wider than tall gets turned.
        /// </summary>
        static readonly SizeF A4Landscape = new SizeF(842, 595);

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own new folder for
        /// out.pdf.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Writes a PDF whose page k is firstWidth + k points wide, so each page of a booklet can
        /// be told by the width of the form that draws it.
        /// </summary>
        string MakePdf(string name, int pages, int firstWidth, string? password = null)
        {
            var document = new PdfDocument();
            for (int k = 1; k <= pages; k++)
            {
                PdfPage page = document.AddPage();
                // With firstWidth 100 the pages are 101, 102 and so on; with 600 the single page
                // is 601 wide, which is landscape against a height of 400.
                page.Width  = firstWidth + k;
                page.Height = 400;
            }

            if (password != null)
            {
                document.SecuritySettings.UserPassword = password;
            }

            string path = Path.Combine(folder, name);
            document.Save(path);
            return path;
        }

        /// <summary>
        /// Each sheet side of the booklet, left to right: the width of each page drawn, with "@"
        /// and its turn in degrees (counter-clockwise) when it is turned, and "#" for a page number.
        /// </summary>
        static List<string> ReadSides(string path, out PdfDocument document)
        {
            document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            var sides = new List<string>();
            foreach (PdfPage page in document.Pages)
            {
                var    drawn = new List<string>();
                // Mirrors the graphics-state stack: q saves the angle and Q restores it, so one
                // page's turn does not carry over to the next.
                var    saved = new Stack<double>();
                double angle = 0;
                foreach (COperator op in ContentReader.ReadContent(page).OfType<COperator>())
                {
                    switch (op.OpCode.Name)
                    {
                        case "q":  saved.Push(angle); break;
                        case "Q":  angle = saved.Pop(); break;
                        // The cm matrix is a b c d e f; for a rotation by t at positive scale,
                        // atan2(b, a) gives t, while a plain move or scale adds 0. PDF's y axis
                        // points up, so a positive angle is counter-clockwise.
                        case "cm": angle += Math.Atan2(Number(op.Operands[1]), Number(op.Operands[0])) * 180 / Math.PI; break;
                        case "Tj": drawn.Add("#"); break;
                        case "Do":
                            // The Do operand names an XObject in the page resources; its /BBox
                            // width is the width of the copied page, which MakePdf made unique.
                            var reference = (PdfReference)page.Resources.Elements.GetDictionary("/XObject")!.Elements[((CName)op.Operands[0]).Name]!;
                            // Rounding clears floating-point noise before the modulo, and the
                            // double modulo maps -90 to 270.
                            double turn   = (Math.Round(angle) % 360 + 360) % 360;
                            drawn.Add(((PdfDictionary)reference.Value).Elements.GetRectangle("/BBox").Width + (turn == 0 ? "" : "@" + turn));
                            break;
                    }
                }

                sides.Add(string.Join(" ", drawn));
            }

            return sides;
        }

        static double Number(CObject operand)
        {
            return operand is CInteger integer ? integer.Value : ((CReal)operand).Value;
        }

        [Fact]
        public void BookletOfTwoFilesHoldsThePagesInFoldingOrder()
        {
            // -1 is not above zero, so all nine chosen pages form one booklet.
            var engine   = new BookletEngine { Parameters = new BookletParameters { PagesPerBooklet = -1, PaperSize = A4Landscape } };
            var progress = new List<int>();
            engine.Progress += progress.Add;
            string output = Path.Combine(folder, "out.pdf");

            var files = engine.CreateBooklet(new List<PDFParams>
            {
                new PDFParams(MakePdf("six.pdf", 6, 100), "", null),
                new PDFParams(MakePdf("three.pdf", 3, 200), "", null),
            }, output);

            // Nine pages and three blanks: sheet 1 holds 12|1 and 2|11, sheet 2 10|3 and 4|9,
            // sheet 3 8|5 and 6|7.
            Assert.Equal(new[] { output }, files);
            // Pages 10 to 12 of the booklet are blanks that draw nothing, and pages 7 to 9 are 201
            // to 203 from three.pdf.
            Assert.Equal(new[] { "101", "102", "103", "104 203", "202 105", "106 201" }, ReadSides(output, out var document));
            Assert.All(document.Pages.Cast<PdfPage>(), page => Assert.Equal((842.0, 595.0), (page.Width.Point, page.Height.Point)));
            // Three sheets in all; integer division turns 100/3 and 200/3 into 33 and 66.
            Assert.Equal(new[] { 33, 66, 100 }, progress);
        }

        [Fact]
        public void SeparateFilesGetOneBookletEach()
        {
            // Ten pages at four per booklet give pages 1–4, 5–8, and 9–10 with two blanks.
            var engine = new BookletEngine { Parameters = new BookletParameters { PagesPerBooklet = 4, SeparateFiles = true, PaperSize = A4Landscape } };

            var files = engine.CreateBooklet(new List<PDFParams> { new PDFParams(MakePdf("ten.pdf", 10, 100), "", null) },
                Path.Combine(folder, "out.pdf"));

            Assert.Equal(new[] { "out 1.pdf", "out 2.pdf", "out 3.pdf" }, files.Select(Path.GetFileName));
            Assert.Equal(new[] { "104 101", "102 103" }, ReadSides(files[0], out _));
            Assert.Equal(new[] { "108 105", "106 107" }, ReadSides(files[1], out _));
            Assert.Equal(new[] { "109", "110" }, ReadSides(files[2], out _));
        }

        [Fact]
        public void TrialTakesOnlySixteenPages()
        {
            // The limit cuts twenty pages to sixteen before splitting, so pages 117 to 120 never
            // appear.
            var engine = new BookletEngine { Parameters = new BookletParameters { PagesLimit = 16, PagesPerBooklet = 8, PaperSize = A4Landscape } };
            string output = Path.Combine(folder, "out.pdf");

            engine.CreateBooklet(new List<PDFParams> { new PDFParams(MakePdf("twenty.pdf", 20, 100), "", null) }, output);

            Assert.Equal(new[] { "108 101", "102 107", "106 103", "104 105", "116 109", "110 115", "114 111", "112 113" },
                ReadSides(output, out _));
        }

        [Fact]
        public void BackCoverStaysLastAndNumbersFollowTheirRange()
        {
            // PagesPerBooklet stays 0, so all five pages form one booklet; the three blanks go
            // before page 5, giving 1, 2, 3, 4, blank, blank, blank, 5.
            var engine = new BookletEngine
            {
                Parameters = new BookletParameters
                {
                    LastPageBackCover = true, PaperSize = A4Landscape,
                    AddPageNumbers = true, NumberingFrom = 2, NumberingTo = 3, NumberingStart = 1,
                },
            };
            string output = Path.Combine(folder, "out.pdf");

            engine.CreateBooklet(new List<PDFParams> { new PDFParams(MakePdf("five.pdf", 5, 100), "", null) }, output);

            // Positions 2 and 3 get the numbers 1 and 2 (NumberingStart + position −
            // NumberingFrom); each number is drawn after its page, hence "102 #".
            Assert.Equal(new[] { "105 101", "102 #", "103 #", "104" }, ReadSides(output, out _));
        }

        [Fact]
        public void RightToLeftSwapsThePlacesOnASheetTwoFirstPagesWide()
        {
            // PagesPerBooklet 0 takes all four pages; AutoSize makes the sheet 2 × 101 points wide
            // and 400 high.
            var engine = new BookletEngine { Parameters = new BookletParameters { RtlLanguage = true, PaperSize = BookletParameters.AutoSize } };
            string output = Path.Combine(folder, "out.pdf");

            engine.CreateBooklet(new List<PDFParams> { new PDFParams(MakePdf("four.pdf", 4, 100), "", null) }, output);

            // Without the swap the front would read 104|101 and the back 102|103.
            Assert.Equal(new[] { "101 104", "103 102" }, ReadSides(output, out var document));
            Assert.Equal((202.0, 400.0), (document.Pages[0].Width.Point, document.Pages[0].Height.Point));
        }

        [Fact]
        public void BacksFlipAndLandscapePagesTurnToFitTheirPlace()
        {
            var parameters = new BookletParameters { FlipBacksUpsideDown = true, RotateLandscape = true, PaperSize = A4Landscape };
            var engine     = new BookletEngine { Parameters = parameters };
            string input   = MakePdf("four.pdf", 4, 100);
            string output  = Path.Combine(folder, "out.pdf");
            string wide    = MakePdf("wide.pdf", 1, 600);

            // Page 2 of the booklet is the 601-point-wide landscape page. On the flipped back a
            // quarter turn counter-clockwise adds up to 270 degrees, a clockwise one to 90.
            var inputs = new List<PDFParams> { new PDFParams(input, "1", null), new PDFParams(wide, "", null), new PDFParams(input, "3-4", null) };
            engine.CreateBooklet(inputs, output);
            // Only 601 is wider than tall in a place that is taller than wide, so only it turns;
            // 103 shows just the back's flip.
            Assert.Equal(new[] { "104 101", "601@270 103@180" }, ReadSides(output, out _));

            // The second run reuses the inputs and writes over out.pdf; only the direction of the
            // turn changes.
            parameters.RotateClockwise = true;
            engine.CreateBooklet(inputs, output);
            Assert.Equal(new[] { "104 101", "601@90 103@180" }, ReadSides(output, out _));
        }

        [Fact]
        public void PageRangesPickPagesAndBadOnesAreRefused()
        {
            Assert.True(RangeParser.IsValidRange("1-4, 7, 10-12"));
            // These fail as a backwards range, a page below 1, an empty part, not a number, three
            // bounds, and only a space. int.TryParse allows surrounding spaces, which lets the
            // valid example have spaces after its commas.
            Assert.All(new[] { "3-1", "0", "1,,2", "a", "1-2-3", " " }, range => Assert.False(RangeParser.IsValidRange(range)));

            var    engine = new BookletEngine { Parameters = new BookletParameters { PaperSize = A4Landscape } };
            string six    = MakePdf("six.pdf", 6, 100);
            string output = Path.Combine(folder, "out.pdf");
            // Pages keep the order typed, 6, 2, 3, 1, so the front holds booklet pages 4 and 1.
            engine.CreateBooklet(new List<PDFParams> { new PDFParams(six, "6, 2-3, 1", null) }, output);
            Assert.Equal(new[] { "101 106", "102 103" }, ReadSides(output, out _));
            // "4-3" fails to parse; "5-7" parses but runs past the sixth page.
            Assert.Throws<BookletCreatorException>(() => engine.CreateBooklet(new List<PDFParams> { new PDFParams(six, "4-3", null) }, output));
            Assert.Throws<BookletCreatorException>(() => engine.CreateBooklet(new List<PDFParams> { new PDFParams(six, "5-7", null) }, output));
        }

        [Fact]
        public void ProtectedFileOpensOnlyWithItsPassword()
        {
            string locked = MakePdf("locked.pdf", 4, 100, "secret");
            string notPdf = Path.Combine(folder, "text.pdf");
            // Text under a .pdf name, so the reader's own error comes back.
            File.WriteAllText(notPdf, "not a PDF");

            // With no password or a wrong one, the provider aborts, Open returns null, and the
            // password message follows.
            Assert.Equal("The file is password-protected.", Assert.Throws<BookletCreatorException>(() => BookletEngine.OpenAndCheckFile(locked, null)).Message);
            Assert.Equal("The file is password-protected.", Assert.Throws<BookletCreatorException>(() => BookletEngine.OpenAndCheckFile(locked, "wrong")).Message);
            Assert.NotEqual("The file is password-protected.", Assert.Throws<BookletCreatorException>(() => BookletEngine.OpenAndCheckFile(notPdf, null)).Message);
            BookletEngine.OpenAndCheckFile(locked, "secret").Close();

            var    engine = new BookletEngine { Parameters = new BookletParameters { PaperSize = A4Landscape } };
            string output = Path.Combine(folder, "out.pdf");
            // The password kept in PDFParams lets CreateBooklet read the encrypted file.
            engine.CreateBooklet(new List<PDFParams> { new PDFParams(locked, "", "secret") }, output);
            Assert.Equal(new[] { "104 101", "102 103" }, ReadSides(output, out _));
        }
    }
}
