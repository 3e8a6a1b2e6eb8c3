/*
 * Asks for one line of text, fills the box with the last value entered for the same kind of
 * prompt, and exposes the answer as Command. The window title is the prompt and also chooses which
 * stored setting is read on open and written on OK: one specific title uses DefaultUrl, and every
 * other title uses DefaultCommand. OkCommand lets a XAML binding run the same code as the OK
 * button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Cｓテキストエディタ.Properties;

namespace Cｓテキストエディタ
{
    public partial class InputDialog : Window
    {
        public ICommand OkCommand { get; }

        public string Command { get; private set; }
       
        public InputDialog(string prompt)
        {
            InitializeComponent();

            this.Title = prompt;
            OkCommand = new RelayCommand(_ => OkButton_Click(null, null));

            this.DataContext = this; // バインディング用

            // 直近の検索内容を取得
            if (Title.Equals("urlを指定してください"))
            {
                CommandTextBox.Text = Properties.Settings.Default.DefaultUrl;
            }
            else
            {
                CommandTextBox.Text = Properties.Settings.Default.DefaultCommand;
            }
            CommandTextBox.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Command = CommandTextBox.Text;

            //直近の検索履歴を保存
            if (Title.Equals("urlを指定してください"))
            {
                Properties.Settings.Default.DefaultUrl = this.Command;
            }
            else
            {
                Properties.Settings.Default.DefaultCommand = this.Command;
            }

            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel empties Command, so a caller reading it after a false result gets an empty
            // string instead of earlier text.
            this.Command = "";
            this.DialogResult = false;
        }
    }
}
