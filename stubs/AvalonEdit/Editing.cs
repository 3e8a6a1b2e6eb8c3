// AvalonEdit の代役: ICSharpCode.AvalonEdit.Editing。キャレットは TextBox のキャレット。
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// AvalonEdit's TextArea is a WPF control; this stub holds only the caret and text view.
    /// </summary>
    public sealed class TextArea
    {
        internal TextArea(TextEditor textEditor)
        {
            Caret = new Caret(textEditor);
            TextView = new TextView(textEditor);
        }

        public Caret Caret { get; }

        public TextView TextView { get; }
    }

    public sealed class Caret
    {
        private readonly TextEditor _TextEditor;

        internal Caret(TextEditor textEditor)
        {
            _TextEditor = textEditor;
        }

        // 選択範囲の終わりへ置くときは、選択を残す（TextBox のキャレットは既にそこにある）
        public int Offset
        {
            get { return _TextEditor.CaretIndex; }
            set
            {
                if (value != _TextEditor.SelectionStart + _TextEditor.SelectionLength)
                    _TextEditor.CaretIndex = value;
            }
        }

        // 文書の行番号（1始まり）
        public int Line => _TextEditor.Document.GetLineByOffset(Offset).LineNumber;
    }
}
