/*
 * Asks for a password: OK closes with a true dialog result, and Password then reads the box.
 */
using System.Windows;

namespace BookletCreator.UI
{
    public partial class AskPasswordWindow : Window
    {
        public AskPasswordWindow()
        {
            InitializeComponent();
            OkButton.Click += (sender, args) => { DialogResult = true; };
        }

        public string Password => PasswordBox.Password;
    }
}
