/*
 * Searches a folder tree for lines that contain a keyword and returns the hits to the caller
 * through SearchResults. The user supplies a folder path, either typed or picked from a folder
 * browser, along with a file pattern and a keyword. The search button checks the folder and
 * pattern, reads every matching file line by line, and closes the dialog with a true result only
 * when at least one line matched. FolderPath and SearchResults stay readable after ShowDialog
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace Cｓテキストエディタ
{
    public partial class FileSearchDialog : Window
    {
        /// <summary>
        /// Holds one entry per matching line, in file enumeration order and then line order, and is
        /// cleared at the start of each search so earlier attempts in the same dialog leave nothing
        /// behind.
        /// </summary>
        public List<SearchResult> SearchResults { get; private set; }
        public string FolderPath { get; private set; }

        public FileSearchDialog()
        {
            InitializeComponent();
            SearchResults = new List<SearchResult>();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchResults.Clear();
            // Recorded before validation, so it holds the typed text even when the search is
            // rejected below.
            FolderPath = FolderPathTextBox.Text;
            string folderPath = FolderPathTextBox.Text;
            string keyword = KeywordTextBox.Text;
            // Used directly as the file name pattern, for example "*.txt", so a bare extension
            // with no wildcard matches only a file of exactly that name.
            string extension = ExtensionTextBox.Text;

            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
            {
                MessageBox.Show("有効なフォルダパスを入力してください。");
                return;
            }

            if (string.IsNullOrWhiteSpace(extension))
            {
                MessageBox.Show("拡張子を入力してください。");
                return;
            }

            // Errors from the enumeration itself, such as an invalid pattern, reach the outer
            // catch and are shown as a message, while read errors on single files are caught
            // inside the loop.
            try
            {
                // アクセスできないサブフォルダは飛ばす（隠しファイル・システムファイルも検索する）
                string[] files = Directory.GetFiles(folderPath, extension,
                    new EnumerationOptions { RecurseSubdirectories = true, MatchType = MatchType.Win32, AttributesToSkip = 0 });

                foreach (string file in files)
                {
                    // Lines are counted from 1, and the counter advances on every line whether it
                    // matched or not, so the third line of a file is stored as 3.
                    int lineNumber = 1;
                    try
                    {
                        // File.ReadLines streams the file one line at a time instead of loading it
                        // whole.
                        foreach (string line in File.ReadLines(file))
                        {
                            // An ordinal, case-sensitive match, so an empty keyword matches every
                            // line.
                            if (line.Contains(keyword))
                            {
                                SearchResults.Add(new SearchResult
                                {
                                    FileName = file,
                                    LineNumber = lineNumber,
                                    LineText = line
                                });
                            }
                            lineNumber++;
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // ロック中・読めないファイルは飛ばして検索を続ける
                    }
                }

                // With no hits the dialog stays open, so the user can change the inputs and search
                // again.
                if (SearchResults.Count == 0)
                {
                    MessageBox.Show("該当するファイルが見つかりませんでした。");
                }
                else
                {
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラーが発生しました: " + ex.Message);
            }
        }
        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "検索するフォルダを選択してください。";
                folderDialog.ShowNewFolderButton = false;

                // The path box changes only on OK, so cancelling keeps whatever was typed.
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FolderPathTextBox.Text = folderDialog.SelectedPath;
                }
            }
        }
    }
}
