/*
 * Shows the running assembly's version and whether the given licence is a trial.
 */
using System.Reflection;
using System.Windows;
using BookletCreator.LicenseLib;

namespace BookletCreator.UI
{
    public partial class AboutWindow : Window
    {
        public AboutWindow(License license)
        {
            InitializeComponent();
            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version!.ToString(3);
            LicenseText.Text = license.IsTrial ? "Trial version" : "Full version";
        }
    }
}
