// AvalonEdit の代役: ICSharpCode.AvalonEdit.Document。文書は TextEditor（TextBox）のテキストそのもの。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument
    {
        private static readonly char[] LineBreaks = { '\r', '\n' };
        private readonly TextEditor _TextEditor;
        private string _Text;   // テキストが変わるまで使い回す

        internal TextDocument(TextEditor textEditor)
        {
            _TextEditor = textEditor;
            textEditor.TextChanged += (sender, e) => _Text = null;
        }

        public string Text => _Text ??= _TextEditor.Text;

        public int TextLength => Text.Length;

        public char GetCharAt(int offset) => Text[offset];

        // 行・桁は1始まり。文書にない行は ArgumentOutOfRangeException
        public int GetOffset(int line, int column)
        {
            DocumentLine documentLine = Lines().ElementAt(line - 1);
            return documentLine.Offset + Math.Clamp(column - 1, 0, documentLine.EndOffset - documentLine.Offset);
        }

        internal DocumentLine GetLineByOffset(int offset) => Lines().TakeWhile(line => line.Offset <= offset).Last();

        // 改行（\r\n、\n、\r）で区切った行を先頭から順に返す
        internal IEnumerable<DocumentLine> Lines()
        {
            string text = Text;
            int offset = 0;
            for (int number = 1; ; number++)
            {
                int end = text.IndexOfAny(LineBreaks, offset);
                if (end < 0)
                {
                    yield return new DocumentLine(number, offset, text.Length);
                    yield break;
                }
                yield return new DocumentLine(number, offset, end);
                offset = end + (text[end] == '\r' && end + 1 < text.Length && text[end + 1] == '\n' ? 2 : 1);
            }
        }
    }

    public sealed class DocumentLine
    {
        internal DocumentLine(int lineNumber, int offset, int endOffset)
        {
            LineNumber = lineNumber;
            Offset = offset;
            EndOffset = endOffset;
        }

        internal int LineNumber { get; }

        public int Offset { get; }

        // 改行を含まない行末
        public int EndOffset { get; }
    }

    public class TextSegment
    {
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public int EndOffset
        {
            get { return StartOffset + Length; }
            set { Length = value - StartOffset; }
        }
    }

    public sealed class TextSegmentCollection<T> : Collection<T> where T : TextSegment
    {
        /// <summary>
        /// This stub ignores the document, so segments keep their offsets when the text changes,
        /// unlike AvalonEdit, which moves each segment along with edits to its document.
        /// </summary>
        public TextSegmentCollection(TextDocument document)
        {
        }
    }
}
