using System.Drawing;

namespace BookletCreator.BookletLib
{
    /// <summary>
    /// The options of one run of BookletEngine.CreateBooklet.
    /// </summary>
    public class BookletParameters
    {
        /// <summary>
        /// The PaperSize meaning that a sheet is two first pages wide and one high.
        /// </summary>
        public static readonly SizeF AutoSize = SizeF.Empty;

        /// <summary>
        /// At most this many pages are taken when it is above zero.
        /// </summary>
        public int   PagesLimit          { get; set; }
        /// <summary>
        /// Pages in each booklet; -1 puts every page into one booklet.
        /// </summary>
        public int   PagesPerBooklet     { get; set; }
        public bool  SeparateFiles       { get; set; }
        public bool  LastPageBackCover   { get; set; }
        public bool  FlipBacksUpsideDown { get; set; }
        public bool  RtlLanguage         { get; set; }
        public bool  RotateLandscape     { get; set; }
        public bool  RotateClockwise     { get; set; }
        /// <summary>
        /// The landscape sheet in points, or AutoSize.
        /// </summary>
        public SizeF PaperSize           { get; set; }
        public bool  AddPageNumbers      { get; set; }
        /// <summary>
        /// Chosen pages whose position, counted from 1, lies from NumberingFrom to NumberingTo get
        /// numbers, the first of them NumberingStart.
        /// </summary>
        public int   NumberingFrom       { get; set; }
        public int   NumberingTo         { get; set; }
        public int   NumberingStart      { get; set; }
    }
}
