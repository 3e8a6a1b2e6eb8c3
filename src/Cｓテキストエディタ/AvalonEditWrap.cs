/*
 * Wraps an AvalonEdit TextEditor behind TextBox-like members and adds brace folding,
 * encoding-aware file loading, per-language syntax highlighting and word selection. LoadFile
 * detects the file's character set, reads the text with it and then reapplies the current
 * TextMode, whose setter loads the matching XSHD definition from the application folder. Folding
 * is attached only while foldingEnabled is true; during that time every text change rescans the
 * whole document for brace pairs through BracketFoldingStrategy. Word selection walks outward from
 * the caret, joining neighbouring characters whose categories match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using System.IO;
using System.Xml;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;        // foldingManager.Clear()
using ICSharpCode.AvalonEdit.Document;


namespace Cｓテキストエディタ
{
    public class BracketFoldingStrategy
    {
        /// <summary>
        /// Rebuilds every folding from scratch on each call; the -1 tells the manager that no parse
        /// error occurred.
        /// </summary>
        public void UpdateFoldings(FoldingManager foldingManager, TextDocument document)
        {
            // 折りたたみ領域を計算
            List<NewFolding> foldings = CreateBracketFoldings(document);

            // 折りたたみ領域を適用
            foldingManager.UpdateFoldings(foldings, -1);
        }

        private List<NewFolding> CreateBracketFoldings(TextDocument document)
        {
            // Pairs are recorded in closing order, so inner blocks come first; for example
            // "{a{b}c}" yields (2,5) and then (0,7), and the sort afterwards reorders them by
            // start offset, as the folding manager requires.
            List<NewFolding> foldings = new List<NewFolding>();
            // Holds the offsets of '{' characters not yet closed; the top is always the innermost
            // open brace.
            Stack<int> braceStack = new Stack<int>();

            for (int i = 0; i < document.TextLength; i++)
            {
                char c = document.GetCharAt(i);

                if (c == '{')
                {
                    braceStack.Push(i);
                }
                else if (c == '}' && braceStack.Count > 0)
                {
                    // Reached only when a brace is open, so a '}' with nothing open is skipped;
                    // any '{' still on the stack at the end of the scan produces no folding.
                    int startOffset = braceStack.Pop();
                    // The end is i + 1 so the closing brace itself falls inside the fold.
                    foldings.Add(new NewFolding(startOffset, i + 1));
                }
            }

            // 折りたたみ領域を順序付ける
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            return foldings;
        }
    }



    internal class AvalonEditWrap
    {

        private TextEditor _TextEditorControl;   // Memberフィールドは、m_<名前>　or　_<名前>
        private bool _IsOpen = false;

        /// <summary>
        /// Null until folding is first enabled; after disabling it still refers to the uninstalled
        /// manager.
        /// </summary>
        private FoldingManager foldingManager;
        private BracketFoldingStrategy foldingStrategy;

        private bool _foldingEnabled = false;

        /// <summary>
        /// Kept across loads so LoadFile can reapply the same highlighting to each newly opened
        /// file.
        /// </summary>
        private string _textMode = "NORMAL";

        /// <summary>
        /// Name of the character set found by the last LoadFile, or UTF-8 when detection failed;
        /// empty before any file is loaded.
        /// </summary>
        public string encode = "";

        // コンストラクタ
        public AvalonEditWrap(TextEditor textEditorControl)
        {
            _TextEditorControl = textEditorControl;

            // Only the strategy is created here; the folding manager is installed later, when
            // foldingEnabled is set to true.
            foldingStrategy = new BracketFoldingStrategy();





        }






        // テキストが変更されたときに折りたたみを更新
        private void OnTextChangedForFolding(object sender, EventArgs e)
        {
            // Runs on every TextChanged, so each edit rescans the entire document.
            foldingStrategy.UpdateFoldings(foldingManager, _TextEditorControl.Document);
        }





        public bool foldingEnabled
        {
            get
            {
                return _foldingEnabled;
            }
            set
            {

                // Installing attaches a new manager to the text area, and the initial foldings are
                // built at once so they exist before any edit arrives.
                if (value)
                {
                    // 折りたたみ機能をインストール
                    foldingManager = FoldingManager.Install(_TextEditorControl.TextArea);

                    // テキストが変更されたときに折りたたみを更新
                    _TextEditorControl.TextChanged += OnTextChangedForFolding;

                    // 初期化時に折りたたみ領域を更新
                    foldingStrategy.UpdateFoldings(foldingManager, _TextEditorControl.Document);

                }
                else if (_foldingEnabled)   // インストール済みのときだけアンインストール
                {
                    // 折りたたみ機能をアンインストール
                    _TextEditorControl.TextChanged -= OnTextChangedForFolding;
                    // The handler is removed just before this, so no text change reaches the
                    // manager once it has been cleared and uninstalled.
                    foldingManager.Clear();
                    FoldingManager.Uninstall(foldingManager);

                }


                // Stored last so the disable branch above can tell whether folding was actually
                // installed.
                _foldingEnabled = value;
            }

        }







        /// <summary>
        /// Reads the file twice: first as raw bytes for character-set detection, then as text with
        /// the detected encoding; finally TextMode is reassigned to its own value so the current
        /// highlighting definition is loaded again for the new text.
        /// </summary>
        public void LoadFile(string fileName, int type)
        {
            Encoding enc;

            // ファイルを開く
            using (var fs = File.OpenRead(fileName))
            {
                var detector = new Ude.CharsetDetector();
                // Feed consumes the stream and DataEnd completes detection, after which Charset
                // holds a name or null.
                detector.Feed(fs);
                detector.DataEnd();

                if (detector.Charset != null)
                {
                    encode = detector.Charset;
                }
                else
                {
                    Console.WriteLine("Charset could not be detected.");
                    encode = "UTF-8";   // 判定できないときは前のファイルの文字コードを使わず、UTF-8 で開く
                }

                fs.Close();
            }

            // GetEncoding resolves the detector's name to an Encoding; a name the runtime does not
            // recognise makes it throw, and the exception leaves LoadFile.
            enc = Encoding.GetEncoding(encode);



            // ファイルをEncodeタイプでファイルを開く
            using (var streamReader = new StreamReader(fileName, enc))
            {
                string content = streamReader.ReadToEnd();
                // Setting Text replaces the whole document; with folding enabled this raises
                // TextChanged and so triggers a full folding rescan.
                _TextEditorControl.Text = content;
            }

            // 選択状態モードをセットする  例：PHP　SQL
            TextMode = _textMode;


        }


        public string TextMode
        {
            get
            {
                return _textMode;
            }

            // Mode names are compared case-sensitively; a value not handled below leaves the
            // current highlighting unchanged but is still stored as the mode. Each branch reads
            // its definition from the application base directory, and a missing file throws before
            // the new mode is stored.
            set
            {
                // TextMode を NORMAL に変更
                if (value == "NORMAL")
                {
                    _TextEditorControl.SyntaxHighlighting = null;
                }

                // TextMode を PHP に変更
                else if (value == "PHP")
                {
                    // Passing HighlightingManager.Instance lets the definition resolve references
                    // to other registered highlightings.
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "PHP-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                // TextMode を SQL に変更
                else if (value == "SQL")
                {
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "SQL-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                // TextMode を VBNET に変更
                else if (value == "VBNET")
                {
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "VBNET-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                // TextMode を CSharp に変更
                else if (value == "CSharp")
                {
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "CSharp-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                // TextMode を MarkDown に変更
                else if (value == "MarkDown")
                {
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "MarkDown-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                // TextMode を Html に変更
                else if (value == "Html")
                {
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "Html-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                // TextMode を CSS に変更
                else if (value == "CSS")
                {
                    using (XmlTextReader reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "CSS-Mode.xshd"))
                    {
                        _TextEditorControl.SyntaxHighlighting =
                        ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(
                           reader, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                    }
                }

                _textMode = value;
            }
        }



        // 元に戻す
        public void Undo()
        {
            _TextEditorControl.Undo();
        }

        // やり直し
        public void Redo()
        {
            _TextEditorControl.Redo();
        }
        public void Copy()
        {
            // Copying with no selection is skipped, and clipboard failures are shown in a message
            // box instead of propagating.
            if (_TextEditorControl.SelectionLength > 0)
            {
                try
                {
                    _TextEditorControl.Copy();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("クリップボードへのコピーに失敗しました。:" + ex.Message);
                }
            }

        }

        public void Paste()
        {
            _TextEditorControl.Paste();
        }

        public void Cut()
        {
            _TextEditorControl.Cut();
        }

        public void Delete()
        {
            _TextEditorControl.Delete();
        }


        // 行ジャンプ
        public void Goto(int lineNumber)
        {
            try
            {
                // Line numbers are 1-based and column 0 resolves to the start of the line. A
                // number below 1 or past the last line throws here and is reported in the message
                // box, leaving the caret where it was.
                _TextEditorControl.CaretOffset = _TextEditorControl.Document.GetOffset(lineNumber, 0);
                _TextEditorControl.ScrollToLine(lineNumber);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("行番号の指定に誤りがあるか、最大行を超えています。:" + ex.Message);
            }
        }


        // 全部を選択
        public void SelectAll()
        {
            _TextEditorControl.SelectAll();
        }



        // Textboxの互換プロパティ　命名：大文字小文字は不問

        public int CaretOffset
        {
            get
            {

                return _TextEditorControl.CaretOffset;
            }

            set
            {
                _TextEditorControl.CaretOffset = value;
            }

        }



        public int SelectionStart
        {
            get
            {
                return _TextEditorControl.SelectionStart;
            }
            set
            {
                _TextEditorControl.SelectionStart = value;
            }
        }

        public int SelectionLength
        {
            get
            {
                return _TextEditorControl.SelectionLength;
            }
            set
            {
                _TextEditorControl.SelectionLength = value;

            }

        }

        public string SelectedText
        {
            get
            {
                return _TextEditorControl.SelectedText;
            }
            set
            {
                _TextEditorControl.SelectedText = value;
            }

        }

        public void Focus()
        {
            _TextEditorControl.Focus();
        }

        public bool LineNo
        {
            get
            {
                return _TextEditorControl.ShowLineNumbers;

            }

            set
            {
                _TextEditorControl.ShowLineNumbers = value;

            }

        }



        public bool WordWrap
        {
            get
            {
                return _TextEditorControl.WordWrap;
            }
            set
            {
                _TextEditorControl.WordWrap = value;
            }
        }




        public string Text
        {
            get
            {
                return _TextEditorControl.Text;
            }

            set
            {
                _TextEditorControl.Text = value;
            }
        }

        /// <summary>
        /// Reads and writes the same caret offset as CaretOffset.
        /// </summary>
        public int CaretIndex
        {
            get
            {
                return _TextEditorControl.CaretOffset;
            }
            set
            {
                _TextEditorControl.CaretOffset = value;
            }
        }

        public bool IsOpen
        {
            get { return _IsOpen; }
            set { _IsOpen = value; }
        }

        //--------------------------------------------
        // フォント・色のプロパティ
        //---------------------------------------------
        public FontFamily FontFamily
        {
            get { return _TextEditorControl.FontFamily; }

            set { _TextEditorControl.FontFamily = value; }
        }

        public double FontSize
        {
            get { return _TextEditorControl.FontSize; }

            set { _TextEditorControl.FontSize = value; }
        }

        public FontWeight FontWeight
        {
            get { return _TextEditorControl.FontWeight; }

            set { _TextEditorControl.FontWeight = value; }
        }

        public FontStyle FontStyle
        {
            get { return _TextEditorControl.FontStyle; }

            set { _TextEditorControl.FontStyle = value; }
        }

        /// <summary>
        /// The cast throws InvalidCastException when the editor's background is a brush of another
        /// kind, such as a gradient.
        /// </summary>
        public SolidColorBrush BackColor
        {
            get
            {
                return (SolidColorBrush)_TextEditorControl.Background;
            }

            set
            {
                _TextEditorControl.Background = value;
            }
        }

        public SolidColorBrush ForeColor
        {
            get
            {
                return (SolidColorBrush)_TextEditorControl.Foreground;
            }

            set
            {
                _TextEditorControl.Foreground = value;
            }
        }



        public void SelectWordAtCaret()
        {
            // ドキュメントがnullの場合は処理を中止
            if (_TextEditorControl.Document == null)
                return;

            TextDocument doc = _TextEditorControl.Document;
            int caretIndex = _TextEditorControl.CaretOffset;

            // ドキュメントが空の場合は処理を中止
            if (doc.TextLength == 0 || caretIndex < 0 || caretIndex > doc.TextLength)
                return;

            // 単語の開始位置と終了位置を計算
            int start = FindWordStart(doc, caretIndex);
            // On a delimiter FindWordEnd returns the caret plus one, so a caret on a space selects
            // just that space.
            int end = FindWordEnd(doc, caretIndex);

            // 選択範囲を設定
            if (start >= 0 && end > start)
            {
                // Example: in "abc12 def" with the caret at 2, start is 0 and end is 5, so "abc12"
                // is selected and the caret moves to 5. At the very end of the text both values
                // equal the length and nothing is selected.
                _TextEditorControl.Select(start, end - start);
                _TextEditorControl.TextArea.Caret.Offset = end;
            }
        }



        // 単語の開始位置を探す関数  
        private int FindWordStart(TextDocument document, int index)
        {
            // 既に文書の先頭に達しているか調べる
            int cursor_pos = index;
            // At the end of the document there is no character under the caret, so the caret
            // offset itself is returned as the start.
            if (document.Text.Length != index)
            {
                while (cursor_pos >= 0)
                {

                    // Steps left while the character at cursor_pos matches the category of the one
                    // before it; the first mismatch, or reaching offset 0, marks the word start.
                    char currentChar = document.GetCharAt(cursor_pos);
                    char? prevChar = cursor_pos > 0 ? document.GetCharAt(cursor_pos - 1) : null;

                    if (cursor_pos == 0 || prevChar == null || !IsSameCategory(currentChar, prevChar.Value))
                        return cursor_pos;

                    cursor_pos -= 1;
                    if (cursor_pos < 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                return index;
            }
            return 0;
        }



        private int FindWordEnd(TextDocument document, int index)
        {
            // 文書の最後まで前進するか、
            // 現在の文字のカテゴリが次の文字のカテゴリとは違った時点でストップ
            // 同じカテゴリが連続している瞬間ではなく、同じカテゴリが途切れる瞬間を探すので注意
            for (int i = index; i < document.TextLength; i++)
            {
                char currentChar = document.GetCharAt(i);
                // Stops at the first character whose successor differs in category, so the
                // returned end is exclusive.
                char? nextChar = i < document.TextLength - 1 ? document.GetCharAt(i + 1) : null;

                if (i == document.TextLength - 1 || nextChar == null || !IsSameCategory(currentChar, nextChar.Value))
                    return i + 1;
            }
            return document.TextLength;
        }



        /// <summary>
        /// Delimiters never join anything, not even each other, so two adjacent spaces still count
        /// as separate words.
        /// </summary>
        private bool IsSameCategory(char current, char next)
        {
            // Whitespaces as delimiters
            if (char.IsWhiteSpace(current) || char.IsControl(current) || current == '<' || current == '>')
                return false;

            // スペース、制御文字、<,>は前後のカテゴリを問わずに単語の終了位置になる
            if (char.IsWhiteSpace(next) || char.IsControl(next) || next == '<' || next == '>')
                return false;

            // ASCII letters and digits join in either order, so "abc12" stays one word; every
            // other pairing needs equal categories, so kana next to kanji, or a letter next to
            // '.', splits the word.
            var currentCategory = GetCharacterCategory(current);
            var nextCategory = GetCharacterCategory(next);

            //数字とAlphabet混じりの単語を選択できるよう、片方がアルファベット、片方が数字、の場合は同じカテゴリ
            if (currentCategory == CharacterCategory.Alphabet && nextCategory == CharacterCategory.Numeric)
                return true;
            if (nextCategory == CharacterCategory.Alphabet && currentCategory == CharacterCategory.Numeric)
                return true;

            // それ以外の場合は同じカテゴリか
            return currentCategory == nextCategory;
        }


        


        // 記号、括弧、アルファベット、数字、日本語、中国語、などを区別するための定義
        private enum CharacterCategory
        {
            Alphabet,
            Kana,
            CJK,
            Numeric,
            /// <summary>
            /// Punctuation and any letter not caught above, such as accented Latin letters, share
            /// this category, so runs like "+=" or "()" select as one word.
            /// </summary>
            Other
        }


        // カテゴリを、文字ごとに調べて返す関数
        private CharacterCategory GetCharacterCategory(char c)
        {
            // 128文字よりコードが大きい文字は、次の判定に渡す
            // これをしないとそもそも日本語や中国語などが混じったテキストで単語選択ができない
            if (char.IsLetter(c) && c < 128)
                return CharacterCategory.Alphabet;

            // The Kana and CJK ranges do not overlap, so their order does not change the result.
            if (IsKana(c))
                return CharacterCategory.Kana;

            if (IsCJK(c))
                return CharacterCategory.CJK;

            // char.IsDigit accepts any Unicode decimal digit, including full-width ones, so these
            // also join ASCII letters.
            if (char.IsDigit(c))
                return CharacterCategory.Numeric;

            return CharacterCategory.Other;
        }

        // 1文字がひらがな・カタカナかを判定して返す
        // 参考 : ひらがな　https://ja.wikipedia.org/wiki/Unicode%E3%81%AE%E4%B8%80%E8%A6%A7_3000-3FFF
        // カタカナ https://ja.wikipedia.org/wiki/Unicode%E3%81%AE%E4%B8%80%E8%A6%A7_30A0-30FF
        public bool IsKana(char c)
        {
            // Hiragana and katakana form one contiguous range, so a run mixing the two selects as
            // a single word.
            return 0x3040 <= c && c <= 0x30ff;
        }

        // 1文字が中国語か日本語化を見てカテゴリに返す
        // 参考 : https://ja.wikipedia.org/wiki/Unicode%E3%81%AE%E4%B8%80%E8%A6%A7_4E00-4FFF
        public bool IsCJK(char c)
        {
            // Covers the CJK Unified Ideographs block only; ideographs outside it fall into Other.
            return 0x4e00 <= c && c <= 0x9fff;
        }













    }
}
