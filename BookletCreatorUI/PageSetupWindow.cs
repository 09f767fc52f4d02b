/*
 * Lists a fixed set of paper sizes and preselects the one named like the current paper. OK stores
 * the selected paper and closes the dialog with true.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using BookletCreator.BookletLib;

namespace BookletCreator.UI
{
    /// <summary>
    /// Picks the paper among the common named sizes, in points; OK sets SelectedPaperInfo.
    /// </summary>
    public partial class PageSetupWindow : Window
    {
        /// <summary>
        /// Each entry is portrait, width before height, in points; the third argument marks the
        /// metric sizes.
        /// </summary>
        static readonly PaperInfo[] Papers =
        {
            new PaperInfo(new SizeF(842, 1191), "A3",      true),
            new PaperInfo(new SizeF(595, 842),  "A4",      true),
            new PaperInfo(new SizeF(420, 595),  "A5",      true),
            new PaperInfo(new SizeF(499, 709),  "B5",      true),
            new PaperInfo(new SizeF(612, 792),  "Letter",  false),
            new PaperInfo(new SizeF(612, 1008), "Legal",   false),
            new PaperInfo(new SizeF(792, 1224), "Tabloid", false),
        };

        public PageSetupWindow(PaperInfo current)
        {
            InitializeComponent();
            // Starts as current, so cancelling leaves the caller the paper it passed in.
            SelectedPaperInfo      = current;
            PaperList.ItemsSource  = Papers;
            // Matching is by name only, so a current paper named outside this list leaves nothing
            // selected.
            PaperList.SelectedItem = Papers.FirstOrDefault(paper => paper.SizeName == current.SizeName);
            OkButton.Click += (sender, args) =>
            {
                // With nothing selected, OK does nothing and the dialog stays open.
                if (PaperList.SelectedItem is PaperInfo paper)
                {
                    SelectedPaperInfo = paper;
                    DialogResult      = true;
                }
            };
        }

        public PaperInfo SelectedPaperInfo { get; private set; }
    }
}
