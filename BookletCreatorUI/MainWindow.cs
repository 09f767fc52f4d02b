/*
 * Main booklet window: it collects PDF input files, maps the option controls to the BookletEngine
 * parameters and runs the engine on a worker thread. Settings are loaded into the controls on
 * Loaded and written back on Closed. Clicks, drag-drop and the first command-line argument all add
 * files through CheckPdf, which may ask for a password before a file joins inputFiles. The licence
 * read on ContentRendered decides the trial page limit, whether the full-version link shows and
 * the flag sent with the update check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BookletCreator.BookletLib;
using BookletCreator.LicenseLib;
using Lornetra.LoggerLib;
using BookletCreator.Properties;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace BookletCreator.UI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One engine instance serves every run; CreateBooklet sets its Parameters before each run
        /// and the constructor subscribes to its Progress event once.
        /// </summary>
        readonly BookletEngine bookletEngine   = new BookletEngine();
        readonly string PdfFilesFilter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*";
        /// <summary>
        /// A placeholder until RefreshLicense replaces it on ContentRendered, so anything reading
        /// IsTrial earlier sees this default object.
        /// </summary>
        License license = new License();

        /// <summary>
        /// Bound to FilesListView, so adding here shows the row at once; each row's PagesStr is
        /// edited in the grid's Pages column.
        /// </summary>
        readonly ObservableCollection<PDFParams> inputFiles = new ObservableCollection<PDFParams>();
        /// <summary>
        /// Replaced by the page setup dialog, by any click on the automatic paper size checkbox and
        /// by ApplySettings; it is read when building parameters and when saving settings.
        /// </summary>
        PaperInfo    paperInfo   = new PaperInfo();

        public MainWindow()
        {
            InitializeComponent();

            FilesListView.ItemsSource = inputFiles;
            FillComboBoxes();

            OpenPdfButton.Click += OnChooseFileButtonClick;

            AboutLink.Click += (sender, args) => { ShowAbout(); };

            HelpLink.Click += (sender, args) => { ViewHelper.ShowHelp(); };

            GetFullVersionLink.Click += (sender, args) =>
            {
                if (ViewHelper.ShowRegisterForm())
                {
                    RefreshLicense();
                }
            };

            PageSetupButton.Click += (sender, args) =>
            {
                PageSetupWindow pageSetupWindow = new PageSetupWindow(paperInfo);
                if (pageSetupWindow.ShowDialog() == true)
                {
                    paperInfo = pageSetupWindow.SelectedPaperInfo;
                    UpdatePaperSizeControls();
                }
            };

            RotateLandscapeCheckbox.Click += (sender, args) =>
            {
                RotateClockwiseCheckbox.IsEnabled = RotateLandscapeCheckbox.IsChecked == true;
                if (RotateLandscapeCheckbox.IsChecked == false)
                {
                    RotateClockwiseCheckbox.IsChecked = false;
                }
            };

            // SelectedIndex is already set by FillComboBoxes before this handler is attached, so
            // it runs only on later changes, including the one made by ApplySettings. Separate
            // files makes sense only for a numeric size: "All" gives -1 and disables and clears
            // the checkbox.
            PagesPerBookletCombo.SelectionChanged += (sender, args) =>
            {
                SeparateFilesCheckbox.IsEnabled = ParsePagesPerBooklet() != -1;
                if (!SeparateFilesCheckbox.IsEnabled)
                {
                    SeparateFilesCheckbox.IsChecked = false;
                }
            };

            AddPageNumbersCheckbox.Click += (sender, args) => { UpdateNumberingControls(); };
            // Either way the click resets paperInfo to a new default, so a size chosen earlier in
            // Page Setup is dropped when automatic sizing is switched on or off.
            AutoPaperSizeCheckbox.Click += (sender, args) =>
            {
                PageSetupButton.IsEnabled = AutoPaperSizeCheckbox.IsChecked == false;
                paperInfo                 = new PaperInfo();
                UpdatePaperSizeControls();
            };

            // The three numbering boxes accept typed digits only; ParseIntOrDefault still handles
            // empty or unparsable text later.
            NumberingFromTextBox.PreviewTextInput  += ValidateNumber;
            NumberingToTextBox.PreviewTextInput    += ValidateNumber;
            NumberingStartTextBox.PreviewTextInput += ValidateNumber;

            // Progress is raised during CreateBooklet's thread-pool run, so the bar update
            // is handed to ViewHelper.InvokeIfNecessary rather than set directly.
            bookletEngine.Progress += (progress) =>
            {
                ViewHelper.InvokeIfNecessary(() => { ProgressBar.Value = progress; });
            };

            CreateBookletButton.IsEnabled =  false;
            CreateBookletButton.Click     += OnCreateBookletButtonClick;
            Loaded                        += OnFormLoad;
            Closed                        += OnFormClosed;
            AllowDrop                     =  true;
            DragEnter                     += OnDragEnter;
            Drop                          += OnDragDrop;

            UpdateUI();

            // Only the first command-line argument is used; it goes through the same checks as a
            // file chosen in the dialog.
            if (App.Args.Length != 0)
            {
                AddInputFile(App.Args[0]);
            }

            UpdateAvailableLink.Click += (sender, args) => { ViewHelper.OpenFileOrUrl("https://www.product-site.example/download/win"); };

            UpdateAvailableBlock.Visibility = Visibility.Collapsed;
            GetFullVersionBlock.Visibility  = Visibility.Collapsed;

            // Licence reading and the update check wait until the window has rendered.
            // RefreshLicense must come first because CheckForUpdate sends license.IsTrial as the p
            // parameter.
            ContentRendered += (_, __) =>
            {
                RefreshLicense();
                CheckForUpdate();
            };
        }

        /// <summary>
        /// Hides the update notice, then asks the server for its update JSON. The notice reappears
        /// only when the returned version_code is greater than 201, the same value sent as v. Any
        /// network, parse or missing-property failure is only logged, so the notice just stays
        /// hidden.
        /// </summary>
        private async void CheckForUpdate()
        {
            UpdateAvailableBlock.Visibility = Visibility.Collapsed;
            try
            {
                var   client   = new HttpClient();
                var   version  = Environment.OSVersion.Version;
                var   url      = "https://www.product-site.example/update/update-win.json";
                // Example query: o is the OS version, v is 201, and p is 0 for a trial licence or
                // 1 for a full one.
                var   queryUrl = url + $"?o={version}&v=201&p={(license.IsTrial ? 0 : 1)}";
                var   data     = await client.GetStringAsync(queryUrl);
                var   root     = JsonSerializer.Deserialize<JsonElement>(data);
                Int32 code     = root.GetProperty("version_code").GetInt32();
                if (code > 201)
                {
                    UpdateAvailableLink.Inlines.Clear();
                    UpdateAvailableLink.Inlines.Add("Update Available: " + root.GetProperty("version"));
                    UpdateAvailableBlock.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        /// <summary>
        /// Unchecking numbering also clears the three fields, so the saved settings and later
        /// parameters fall back to their defaults.
        /// </summary>
        private void UpdateNumberingControls()
        {
            var enableNumbering = AddPageNumbersCheckbox.IsChecked == true;
            NumberingFromTextBox.IsEnabled  = enableNumbering;
            NumberingToTextBox.IsEnabled    = enableNumbering;
            NumberingStartTextBox.IsEnabled = enableNumbering;
            if (!enableNumbering)
            {
                NumberingFromTextBox.Text  = "";
                NumberingToTextBox.Text    = "";
                NumberingStartTextBox.Text = "";
            }
        }

        /// <summary>
        /// The pattern matches any non-digit, so marking the event Handled drops that input.
        /// Example: "7" passes and "-" is rejected.
        /// </summary>
        private void ValidateNumber(object sender, TextCompositionEventArgs e)
        {
            Regex  regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// In automatic mode the setup button is disabled and the size label is blank; otherwise
        /// the label shows paperInfo's name.
        /// </summary>
        void UpdatePaperSizeControls()
        {
            if (AutoPaperSizeCheckbox.IsChecked == true)
            {
                PageSetupButton.IsEnabled = false;
                PaperSizeText.Text        = "";
            }
            else
            {
                PageSetupButton.IsEnabled = true;
                PaperSizeText.Text        = "Paper size: " + paperInfo.SizeName;
            }
        }

        /// <summary>
        /// Creation needs at least one input, which is why OnCreateBookletButtonClick can read
        /// inputFiles[0] without a check.
        /// </summary>
        private void UpdateUI()
        {
            CreateBookletButton.IsEnabled = inputFiles.Count > 0;
            OpenPdfButton.Content         = inputFiles.Count == 0 ? "Open PDF File..." : "Add PDF File...";
        }

        /// <summary>
        /// The Copy effect is set only when the dragged data holds a PDF path as its first file.
        /// </summary>
        void OnDragEnter(object sender, DragEventArgs e)
        {
            Console.WriteLine(e.Data.ToString());
            String? path = GetPdfPath(e.Data);
            if (path != null) e.Effects = DragDropEffects.Copy;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            String? path = GetPdfPath(e.Data); 
            if(path != null) AddInputFile(path);
        }

        /// <summary>
        /// Only the first path of a file drop is considered, and the extension check ignores case.
        /// Example: "Scan.PDF" is accepted, and a drop whose first file is "a.txt" gives null even
        /// if a PDF follows.
        /// </summary>
        private String? GetPdfPath(IDataObject dragData)
        {
            String[]? path = (String[]) dragData.GetData(DataFormats.FileDrop);
            if (path == null) return null; 
            if (path.Length == 0) return null; 
            if (!(path[0].EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))) return null; 
            return path[0]; 
        }

        void OnFormLoad(object sender, EventArgs e)
        {
            ApplySettings();
        }

        /// <summary>
        /// The saved position is used only if its top-left point lies inside the current work area,
        /// so the window is not placed off-screen after a display change.
        /// </summary>
        void ApplySettings()
        {
            Settings settings = Settings.Default;
            if (SystemParameters.WorkArea.Contains(new Point(settings.WindowLeft, settings.WindowTop)))
            {
                Left = settings.WindowLeft;
                Top  = settings.WindowTop;
            }

            if (!string.IsNullOrEmpty(settings.PagesPerBooklet))
            {
                // Assigning SelectedItem raises SelectionChanged, so the separate-files checkbox
                // is enabled or disabled before its saved value is applied below.
                PagesPerBookletCombo.SelectedItem = settings.PagesPerBooklet;
            }

            LastPageBackCoverCheckbox.IsChecked =  settings.LastPageBackCover;
            FlipBacksCheckbox.IsChecked         =  settings.FlipBacksUpsideDown;
            RtlCheckbox.IsChecked               =  settings.RTLLanguage;
            RotateLandscapeCheckbox.IsChecked   =  settings.RotateLandscape;
            RotateClockwiseCheckbox.IsChecked   =  settings.RotateClockwise;
            SeparateFilesCheckbox.IsChecked     =  settings.SeparateFiles;
            AddPageNumbersCheckbox.IsChecked    =  settings.AddPageNumbers;
            NumberingFromTextBox.Text           =  settings.NumberingFrom;
            NumberingToTextBox.Text             =  settings.NumberingTo;
            NumberingStartTextBox.Text          =  settings.NumberingStart;
            // The checkbox and texts are set before this call. Setting IsChecked in code raises no
            // Click, so the fields are enabled or cleared here.
            UpdateNumberingControls();
            AutoPaperSizeCheckbox.IsChecked = settings.AutoPaperSize;
            // A stored width of zero is treated as no saved size, and the default PaperInfo is
            // used.
            if (settings.PaperSizeW != 0)
            {
                paperInfo = new PaperInfo(new System.Drawing.SizeF(settings.PaperSizeW, settings.PaperSizeH),
                    settings.PaperSizeName, settings.PaperSizeIsMetric);
            }
            else
            {
                paperInfo = new PaperInfo();
            }

            UpdatePaperSizeControls();
        }

        /// <summary>
        /// Called from Closed. It stores paperInfo even in automatic mode, so the last manual or
        /// default size is kept for the next session.
        /// </summary>
        void SaveSettings()
        {
            Settings settings = Settings.Default;
            settings.WindowLeft              = Left;
            settings.WindowTop               = Top;
            settings.PagesPerBooklet         = PagesPerBookletCombo.SelectedItem.ToString()!;
            settings.LastPageBackCover       = LastPageBackCoverCheckbox.IsChecked == true;
            settings.FlipBacksUpsideDown     = FlipBacksCheckbox.IsChecked         == true;
            settings.RTLLanguage             = RtlCheckbox.IsChecked               == true;
            settings.RotateLandscape         = RotateLandscapeCheckbox.IsChecked   == true;
            settings.RotateClockwise         = RotateClockwiseCheckbox.IsChecked   == true;
            settings.SeparateFiles           = SeparateFilesCheckbox.IsChecked     == true;
            settings.AddPageNumbers          = AddPageNumbersCheckbox.IsChecked    == true;
            settings.NumberingFrom           = NumberingFromTextBox.Text;
            settings.NumberingTo             = NumberingToTextBox.Text;
            settings.NumberingStart          = NumberingStartTextBox.Text;
            settings.AutoPaperSize           = AutoPaperSizeCheckbox.IsChecked == true;
            settings.PaperSizeW              = paperInfo.Size.Width;
            settings.PaperSizeH              = paperInfo.Size.Height;
            settings.PaperSizeIsMetric       = paperInfo.IsMetric;
            settings.PaperSizeName           = paperInfo.SizeName;
            settings.Save();
        }

        void OnFormClosed(object sender, EventArgs e)
        {
            SaveSettings();
        }

        void ShowAbout()
        {
            new AboutWindow(license).ShowDialog();
        }

        /// <summary>
        /// Re-read on ContentRendered and after a successful registration, so the page limit and
        /// full-version link follow the current licence.
        /// </summary>
        public void RefreshLicense()
        {
            license                                  = LicenseUtil.ReadAndCheckLicense();
            GetFullVersionBlock.Visibility = license.IsTrial ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Gives "All" followed by 4, 8, … 100, which is every multiple of four that
        /// ParsePagesPerBooklet accepts from this list.
        /// </summary>
        void FillComboBoxes()
        {
            PagesPerBookletCombo.Items.Add("All");
            for (int pages = 4; pages <= 100; pages += 4)
            {
                PagesPerBookletCombo.Items.Add(pages.ToString());
            }

            PagesPerBookletCombo.SelectedIndex = 0;
        }

        void OnChooseFileButtonClick(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = PdfFilesFilter;
            if (dialog.ShowDialog() == true)
            {
                AddInputFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Only files that CheckPdf opened, possibly with a password, are added; the password is
        /// stored with the entry.
        /// </summary>
        void AddInputFile(string path)
        {
            // Returns the password that opened the file, or null when none was needed. It prompts
            // once on a password error and recurses with the entered password. If that recursive
            // try fails again, it shows "Incorrect password." and returns false without prompting
            // again. Cancelling the prompt returns false silently. Detection depends on the exact
            // exception message text.
            var (result, password) = CheckPdf(path, null);
            if (result)
            {
                inputFiles.Add(new PDFParams(path, "", password));
                UpdateUI();
            }
        }

        (bool result, string? password) CheckPdf(string path, string? password)
        {
            try
            {
                // The file is opened only to validate it and is closed at once; the engine reopens
                // it when building.
                BookletEngine.OpenAndCheckFile(path, password).Close();
                return (true, password);
            }
            catch (BookletCreatorException e)
            {
                if (e.Message == "The file is password-protected.")
                {
                    if (password == null)
                    {
                        AskPasswordWindow window = new AskPasswordWindow();
                        if (window.ShowDialog() == true)
                        {
                            return CheckPdf(path, window.Password);
                        }
                    }
                    else
                    {
                        ViewHelper.ShowError("Incorrect password.");
                    }
                }
                else
                {
                    ViewHelper.ProcessException(e);
                }
            }
            catch (Exception e)
            {
                ViewHelper.ProcessException(e);
            }

            return (false, null);
        }

        /// <summary>
        /// Every non-empty page range is checked before the save dialog opens, so one bad entry
        /// stops the whole run. An empty PagesStr skips the check.
        /// </summary>
        void OnCreateBookletButtonClick(object sender, EventArgs e)
        {
            foreach (PDFParams input in inputFiles)
            {
                if (input.PagesStr.Length > 0 && !RangeParser.IsValidRange(input.PagesStr))
                {
                    ViewHelper.ShowError($"\"{input.PagesStr}\": invalid page range for file \"{input.Path}\"");
                    return;
                }
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter   = PdfFilesFilter;
            // Example: the first input "report.pdf" suggests "report booklet.pdf".
            dialog.FileName = Path.GetFileNameWithoutExtension(inputFiles[0].Path) + " booklet.pdf";
            if (dialog.ShowDialog() == true)
            {
                CreateBooklet(dialog.FileName);
            }
        }

        /// <summary>
        /// Example: "12" gives 12, and "All" fails parsing and gives -1, as does any value that is
        /// not a positive multiple of four.
        /// </summary>
        int ParsePagesPerBooklet()
        {
            if (!int.TryParse(PagesPerBookletCombo.SelectedItem.ToString(), out var pp) || pp <= 0 || pp % 4 != 0)
            {
                pp = -1;
            }

            return pp;
        }

        BookletParameters GetBookletParameters()
        {
            // PagesLimit is 16 for a trial licence and -1 otherwise.
            BookletParameters outputParams = new BookletParameters
            {
                PagesLimit            = license.IsTrial ? 16 : -1,
                PagesPerBooklet       = ParsePagesPerBooklet(),
                SeparateFiles         = SeparateFilesCheckbox.IsChecked   == true,
                LastPageBackCover     = LastPageBackCoverCheckbox.IsChecked == true,
                FlipBacksUpsideDown   = FlipBacksCheckbox.IsChecked       == true,
                RtlLanguage           = RtlCheckbox.IsChecked             == true,
                RotateLandscape       = RotateLandscapeCheckbox.IsChecked == true,
                RotateClockwise       = RotateClockwiseCheckbox.IsChecked == true,
                PaperSize             = AutoPaperSizeCheckbox.IsChecked   == true ? BookletParameters.AutoSize : paperInfo.Size,
                AddPageNumbers        = AddPageNumbersCheckbox.IsChecked  == true,
            };

            // The sheet is always made landscape. Example: 595×842 becomes 842×595, while 842×595
            // is left as it is.
            if (outputParams.PaperSize.Width < outputParams.PaperSize.Height)
            {
                outputParams.PaperSize = new System.Drawing.SizeF(outputParams.PaperSize.Height,
                    outputParams.PaperSize.Width);
            }

            // Empty or unparsable fields use the defaults. Example: a blank "To" gives
            // int.MaxValue, and "99999999999" overflows TryParse and also gives the default.
            outputParams.NumberingFrom  = ParseIntOrDefault(NumberingFromTextBox.Text, 1);
            outputParams.NumberingTo    = ParseIntOrDefault(NumberingToTextBox.Text, int.MaxValue);
            outputParams.NumberingStart = ParseIntOrDefault(NumberingStartTextBox.Text, 1);
            return outputParams;
        }

        static int ParseIntOrDefault(string text, int def)
        {
            if (int.TryParse(text, out var res))
                return res;
            return def;
        }

        /// <summary>
        /// Parameters are read from the controls on the UI thread before queuing. The worker gets a
        /// list copy of inputFiles, also taken before queuing, instead of enumerating the bound collection.
        /// </summary>
        void CreateBooklet(string outputFile)
        {
            bookletEngine.Parameters = GetBookletParameters();
            var files = new List<PDFParams>(inputFiles);
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    SetCreateButtonEnabled(false);
                    var res = bookletEngine.CreateBooklet(files, outputFile);
                    // When the engine returns several outputs, the folder of the first is opened;
                    // otherwise the single file itself is opened.
                    if (res.Count > 1)
                    {
                        ViewHelper.OpenFileOrUrl(Path.GetDirectoryName(res[0])!);
                    }
                    else
                    {
                        ViewHelper.OpenFileOrUrl(res[0]);
                    }
                }
                catch (Exception exception)
                {
                    ViewHelper.ProcessException(exception);
                }
                finally
                {
                    // The re-enable call is wrapped so a failure there is only logged. An
                    // exception escaping a thread-pool work item would end the process.
                    try
                    {
                        SetCreateButtonEnabled(true);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e);
                    }
                }
            });
        }

        void SetCreateButtonEnabled(bool enabled)
        {
            ViewHelper.InvokeIfNecessary(() => CreateBookletButton.IsEnabled = enabled);
        }
    }
}
