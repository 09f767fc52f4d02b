using System.Windows;

namespace BookletCreator.UI
{
    public partial class AskPasswordWindow : Window
    {
        public AskPasswordWindow()
        {
            InitializeComponent();
            OkButton.Click += (e, x) => { DialogResult = true; };
        }

        public string Password => PasswordBox.Password;
    }
}
