using System.Windows;
using BookletCreator.LicenseLib;

namespace BookletCreator.UI
{
    /// <summary>
    /// Registers a licence key; the dialog result is true only when the key was accepted.
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
            OkButton.Click += (sender, args) =>
            {
                if (LicenseUtil.RegisterKey(KeyTextBox.Text.Trim()))
                {
                    DialogResult = true;
                }
                else
                {
                    ViewHelper.ShowError("The licence key was not accepted.");
                }
            };
        }
    }
}
