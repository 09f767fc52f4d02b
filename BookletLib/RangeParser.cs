using System.Collections.Generic;
using System.Linq;

namespace BookletCreator.BookletLib
{
    /// <summary>
    /// Page ranges as a user types them: page numbers and from-to ranges separated by commas, such
    /// as "1-4, 7, 10-12". Pages count from 1 and a range may not run backwards.
    /// </summary>
    public static class RangeParser
    {
        public static bool IsValidRange(string range)
        {
            return ParseRanges(range) != null;
        }

        /// <summary>
        /// The page numbers that the range picks from a file of pageCount pages, in the order
        /// given; an empty range picks every page.
        /// </summary>
        internal static List<int> GetPages(string range, int pageCount)
        {
            if (range.Length == 0)
            {
                return Enumerable.Range(1, pageCount).ToList();
            }

            var ranges = ParseRanges(range) ?? throw new BookletCreatorException($"\"{range}\" is not a valid page range.");
            var pages  = new List<int>();
            foreach (var (from, to) in ranges)
            {
                if (to > pageCount)
                {
                    throw new BookletCreatorException($"Page {to} is beyond the last page of the file ({pageCount}).");
                }

                pages.AddRange(Enumerable.Range(from, to - from + 1));
            }

            return pages;
        }

        static List<(int From, int To)>? ParseRanges(string range)
        {
            var ranges = new List<(int From, int To)>();
            foreach (string part in range.Split(','))
            {
                string[] bounds = part.Split('-');
                if (bounds.Length > 2 || !int.TryParse(bounds[0], out int from) || !int.TryParse(bounds[^1], out int to)
                    || from < 1 || to < from)
                {
                    return null;
                }

                ranges.Add((from, to));
            }

            return ranges;
        }
    }
}
