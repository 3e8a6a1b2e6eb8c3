/*
 * The main window passes its menu commands to an AvalonEditWrap around TextEditorControl instead
 * of driving the editor directly. The constructor builds that wrapper and a marker service, adds
 * them as background renderers of the editor's text view, and restores the saved theme. Opening a
 * file loads it through the wrapper and then shows the file name and the wrapper's encoding in the
 * title. The file search dialog fills the result list, and double-clicking a result reloads that
 * file and jumps to its line. The in-text search shares the marker service with the renderer, so
 * markers stay until the next search clears them. Settings are written to disk only when the
 * window closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace Cｓテキストエディタ
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every menu action goes through this wrapper. It is created in the constructor because
        /// TextEditorControl exists only after InitializeComponent.
        /// </summary>
        private readonly AvalonEditWrap _AvalonEditWrap;
        /// <summary>
        /// Holds the search-hit markers. It is cleared at the start of every search that is
        /// confirmed.
        /// </summary>
        private readonly CaretLineHighlighter.TextMarkerService _TextMarkerService;

        public MainWindow()
        {
            // Must run first: TextEditorControl, which is used below, is created from the XAML
            // here.
            InitializeComponent();

            _AvalonEditWrap = new AvalonEditWrap(TextEditorControl);

            // キャレット行の下線と、検索結果のマーカー
            _TextMarkerService = new CaretLineHighlighter.TextMarkerService(TextEditorControl.Document, TextEditorControl.TextArea.TextView);
            // Both objects go into BackgroundRenderers, so they paint behind the text on every
            // redraw of the view.
            TextEditorControl.TextArea.TextView.BackgroundRenderers.Add(new CaretLineHighlighter(TextEditorControl));
            TextEditorControl.TextArea.TextView.BackgroundRenderers.Add(_TextMarkerService);

            // 前回のテーマ
            DarkThemeMenu.IsChecked = Properties.Settings.Default.DarkThemeFlag;
            // ApplyTheme reads the setting, not the menu check, so the colours match the stored
            // flag at startup.
            ApplyTheme();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Changed settings, such as DarkThemeFlag, are only written to disk here. A session
            // that ends without this event keeps the old values.
            Properties.Settings.Default.Save();
        }

        //--------------------------------------------
        // ファイル
        //---------------------------------------------
        private void OpenFileMenu_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "テキストファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*"
            };

            // ShowDialog returns bool?, and cancelling gives false, so nothing is loaded.
            if (openFileDialog.ShowDialog() == true)
            {
                OpenFile(openFileDialog.FileName);
            }
        }

        private void OpenFile(string fileName)
        {
            _AvalonEditWrap.LoadFile(fileName, 0);
            _AvalonEditWrap.IsOpen = true;
            // The title is the file name, then the wrapper's encode value in brackets, then the
            // application name.
            this.Title = fileName + " [" + _AvalonEditWrap.encode + "] - Cｓテキストエディタ";
        }

        private void FileSearchMenu_Click(object sender, RoutedEventArgs e)
        {
            FileSearchDialog fileSearchDialog = new FileSearchDialog { Owner = this };
            if (fileSearchDialog.ShowDialog() == true)
            {
                // Replaces the list contents rather than appending to them. Cancelling the dialog
                // leaves the previous results shown.
                SearchResultListView.ItemsSource = fileSearchDialog.SearchResults;
            }
        }

        // 検索結果の行を開いて、その行へジャンプ
        private void SearchResultListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no selection, or with an item of another type, the double-click does nothing.
            if (SearchResultListView.SelectedItem is SearchResult searchResult)
            {
                OpenFile(searchResult.FileName);
                // Goto runs after OpenFile so the jump applies to the freshly loaded text. The
                // file is reloaded even if it is already open.
                _AvalonEditWrap.Goto(searchResult.LineNumber);
            }
        }

        private void OpenUrlMenu_Click(object sender, RoutedEventArgs e)
        {
            InputDialog inputDialog = new InputDialog("urlを指定してください") { Owner = this };
            if (inputDialog.ShowDialog() == true)
            {
                // 既定のブラウザで開く
                Process.Start(new ProcessStartInfo(inputDialog.Command) { UseShellExecute = true });
            }
        }

        //--------------------------------------------
        // 編集
        //---------------------------------------------
        private void UndoMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.Undo();
        }

        private void RedoMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.Redo();
        }

        private void CutMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.Cut();
        }

        private void CopyMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.Copy();
        }

        private void PasteMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.Paste();
        }

        private void DeleteMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.Delete();
        }

        private void SelectAllMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.SelectAll();
        }

        // 一致した箇所すべてにマーカーを付け、最初の一致を選択する
        private void SearchMenu_Click(object sender, RoutedEventArgs e)
        {
            InputDialog inputDialog = new InputDialog("検索する文字列を入力してください") { Owner = this };
            if (inputDialog.ShowDialog() != true)
                return;

            // Runs before the empty check, so confirming an empty keyword clears the old markers.
            // Cancelling returns earlier and keeps them.
            _TextMarkerService.RemoveAll();
            string keyword = inputDialog.Command;
            if (keyword.Length == 0)
                return;

            string text = _AvalonEditWrap.Text;
            int first = text.IndexOf(keyword, StringComparison.Ordinal);
            // The search is ordinal and case-sensitive, and it resumes after the end of each hit,
            // so hits never overlap. For example, "aa" in "aaaa" marks offsets 0 and 2, but not 1.
            for (int index = first; index >= 0; index = text.IndexOf(keyword, index + keyword.Length, StringComparison.Ordinal))
            {
                _TextMarkerService.Create(index, keyword.Length);
            }

            if (first >= 0)
            {
                _AvalonEditWrap.SelectionStart = first;
                _AvalonEditWrap.SelectionLength = keyword.Length;
                // Scrolls to the caret's line, so it lands on the match only if setting the
                // selection above moved the caret there.
                TextEditorControl.ScrollToLine(TextEditorControl.TextArea.Caret.Line);
                // Focus is needed so the selection is visible and typing continues at the match.
                _AvalonEditWrap.Focus();
            }
        }

        private void GotoMenu_Click(object sender, RoutedEventArgs e)
        {
            InputDialog inputDialog = new InputDialog("行番号を入力してください") { Owner = this };
            if (inputDialog.ShowDialog() == true)
            {
                // 数値でなければ 0 行目となり、Goto が誤りを表示する
                int.TryParse(inputDialog.Command, out int lineNumber);
                _AvalonEditWrap.Goto(lineNumber);
            }
        }

        // ダブルクリックした位置の単語を選択する（既定の選択は行わない）
        private void TextEditorControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _AvalonEditWrap.SelectWordAtCaret();
            // Handling the tunnelling Preview event stops the editor's own double-click handling
            // from running afterwards.
            e.Handled = true;
        }

        //--------------------------------------------
        // 表示
        //---------------------------------------------
        private void ModeMenu_Click(object sender, RoutedEventArgs e)
        {
            // The mode name is the menu item's header text. A header that is not a string makes
            // the cast throw InvalidCastException.
            _AvalonEditWrap.TextMode = (string)((MenuItem)sender).Header;
        }

        private void FoldingMenu_Click(object sender, RoutedEventArgs e)
        {
            // WPF toggles a checkable MenuItem before raising Click, so IsChecked already holds
            // the new state. The same holds for the two handlers below.
            _AvalonEditWrap.foldingEnabled = ((MenuItem)sender).IsChecked;
        }

        private void LineNoMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.LineNo = ((MenuItem)sender).IsChecked;
        }

        private void WordWrapMenu_Click(object sender, RoutedEventArgs e)
        {
            _AvalonEditWrap.WordWrap = ((MenuItem)sender).IsChecked;
        }

        private void FontMenu_Click(object sender, RoutedEventArgs e)
        {
            using (var fontDialog = new System.Windows.Forms.FontDialog())
            {
                if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only the family name is taken from the dialog's font. Size, weight and style
                    // are mapped separately below.
                    _AvalonEditWrap.FontFamily = new FontFamily(fontDialog.Font.Name);
                    // For example, 12 pt gives 12 * 96 / 72 = 16 device-independent units.
                    _AvalonEditWrap.FontSize = fontDialog.Font.SizeInPoints * 96 / 72;   // ポイントをWPFの単位へ
                    // Only bold or normal survives. Any other weight from the dialog becomes
                    // normal.
                    _AvalonEditWrap.FontWeight = fontDialog.Font.Bold ? FontWeights.Bold : FontWeights.Normal;
                    _AvalonEditWrap.FontStyle = fontDialog.Font.Italic ? FontStyles.Italic : FontStyles.Normal;
                }
            }
        }

        private void DarkThemeMenu_Click(object sender, RoutedEventArgs e)
        {
            // The menu check is copied into the setting first, because ApplyTheme reads the
            // setting.
            Properties.Settings.Default.DarkThemeFlag = DarkThemeMenu.IsChecked;
            ApplyTheme();
        }

        // テーマの色を設定し、キャレット行の下線の色も描き直す
        private void ApplyTheme()
        {
            if (Properties.Settings.Default.DarkThemeFlag)
            {
                _AvalonEditWrap.BackColor = new SolidColorBrush(Color.FromRgb(0x1E, 0x1E, 0x1E));
                _AvalonEditWrap.ForeColor = Brushes.White;
            }
            else
            {
                _AvalonEditWrap.BackColor = Brushes.White;
                _AvalonEditWrap.ForeColor = Brushes.Black;
            }
            // The renderers added in the constructor only repaint on a redraw, so without this
            // they keep the old look until the next one.
            TextEditorControl.TextArea.TextView.Redraw();
        }

        //--------------------------------------------
        // ツール
        //---------------------------------------------
        private void ChatGPTMenu_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, modeless window with no owner, so several can be open at
            // once.
            new chatGPTWindow().Show();
        }
    }
}
