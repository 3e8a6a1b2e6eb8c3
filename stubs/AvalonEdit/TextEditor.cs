// AvalonEdit の代役: TextEditor。編集は WPF の TextBox が本物として行う。
// 色分け・折りたたみの表示・行番号の欄は AvalonEdit の描画なので作り直していない（設定値だけを持つ）。
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Members inherited from TextBox, such as CaretIndex, do not exist on AvalonEdit's TextEditor,
    /// which derives from Control.
    /// </summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Document = new TextDocument(this);
            TextArea = new TextArea(this);
        }

        public TextDocument Document { get; }

        public TextArea TextArea { get; }

        public int CaretOffset
        {
            get { return CaretIndex; }
            set { CaretIndex = value; }
        }

        // 行番号の欄は描画しない。値だけを持つ
        public bool ShowLineNumbers { get; set; }

        public bool WordWrap
        {
            get { return TextWrapping != TextWrapping.NoWrap; }
            set { TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }

        // 色分けは描画しない。読み込んだ定義だけを持つ
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public void Delete()
        {
            EditingCommands.Delete.Execute(null, this);
        }

        // 文書の行番号（1始まり、改行で区切った行）までスクロールする
        public new void ScrollToLine(int line)
        {
            UpdateLayout();
            base.ScrollToLine(GetLineIndexFromCharacterIndex(Document.GetOffset(line, 0)));
        }
    }
}
