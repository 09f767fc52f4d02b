using System.Drawing;

namespace BookletCreator.BookletLib
{
    /// <summary>
    /// A named paper size in points; the default is A4.
    /// </summary>
    public class PaperInfo
    {
        public PaperInfo()
            : this(new SizeF(595, 842), "A4", true)
        {
        }

        public PaperInfo(SizeF sizeInPoints, string name, bool isMetric)
        {
            Size     = sizeInPoints;
            SizeName = name;
            IsMetric = isMetric;
        }

        public SizeF  Size     { get; }
        public string SizeName { get; }
        public bool   IsMetric { get; }
    }
}
