// AvalonEdit の代役: ICSharpCode.AvalonEdit.Rendering。TextView は TextEditor（TextBox）に重ねた装飾（Adorner）で、
// 登録された背景レンダラーを描く。行と矩形の位置は TextBox の文字の矩形（GetRectFromCharacterIndex）から求める。
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }

    public enum KnownLayer
    {
        Background,
        Selection
    }

    public enum VisualYPosition
    {
        LineTop
    }

    public sealed class TextView : Adorner
    {
        internal TextView(TextEditor textEditor) : base(textEditor)
        {
            Editor = textEditor;
            IsHitTestVisible = false;
            IsClipEnabled = true;

            // キャレット、テキスト、スクロール位置が変わったら描き直す
            textEditor.SelectionChanged += (sender, e) => Redraw();
            textEditor.TextChanged += (sender, e) => Redraw();
            textEditor.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((sender, e) => Redraw()));
            textEditor.Loaded += (sender, e) => AdornerLayer.GetAdornerLayer(textEditor)?.Add(this);
        }

        internal TextEditor Editor { get; }

        public IList<IBackgroundRenderer> BackgroundRenderers { get; } = new List<IBackgroundRenderer>();

        public TextDocument Document => Editor.Document;

        public double VerticalOffset => Editor.VerticalOffset;

        public bool VisualLinesValid => Editor.IsArrangeValid;

        // 画面に見えている文書の行（描画ごとに一度求める）
        public IReadOnlyList<VisualLine> VisualLines { get; private set; }

        public void EnsureVisualLines()
        {
            if (VisualLines != null)
                return;

            int firstRow = Editor.GetFirstVisibleLineIndex();
            int lastRow = Editor.GetLastVisibleLineIndex();
            if (firstRow < 0 || lastRow < firstRow)
            {
                VisualLines = new List<VisualLine>();
                return;
            }

            int first = Editor.GetCharacterIndexFromLineIndex(firstRow);
            int last = Editor.GetCharacterIndexFromLineIndex(lastRow) + Editor.GetLineLength(lastRow);
            VisualLines = Document.Lines()
                .SkipWhile(line => line.EndOffset < first)
                .TakeWhile(line => line.Offset <= last)
                .Select(line => new VisualLine(this, line))
                .ToList();
        }

        // 見えていない行なら null
        public VisualLine GetVisualLine(int documentLineNumber) =>
            VisualLines.FirstOrDefault(line => line.FirstDocumentLine.LineNumber == documentLineNumber);

        public void Redraw() => InvalidateVisual();

        /// <summary>
        /// This stub ignores the segment and the priority and redraws the whole view, unlike
        /// AvalonEdit, which redraws only the lines that the given range touches.
        /// </summary>
        public void Redraw(int offset, int length, DispatcherPriority redrawPriority) => InvalidateVisual();

        protected override void OnRender(DrawingContext drawingContext)
        {
            VisualLines = null;
            EnsureVisualLines();
            foreach (IBackgroundRenderer renderer in BackgroundRenderers)
                renderer.Draw(this, drawingContext);
        }
    }

    public sealed class VisualLine
    {
        internal VisualLine(TextView textView, DocumentLine line)
        {
            FirstDocumentLine = line;
            LastDocumentLine = line;
            Rect top = textView.Editor.GetRectFromCharacterIndex(line.Offset);
            Rect bottom = textView.Editor.GetRectFromCharacterIndex(line.EndOffset);
            top.Y += textView.VerticalOffset;
            TextLines = new[] { top };
            Height = bottom.Bottom + textView.VerticalOffset - top.Top;
        }

        public DocumentLine FirstDocumentLine { get; }

        public DocumentLine LastDocumentLine { get; }

        // 行の先頭の表示行の矩形（文書全体の座標）
        public IReadOnlyList<Rect> TextLines { get; }

        // 折り返した表示行をすべて含む高さ
        public double Height { get; }

        public double GetTextLineVisualYPosition(Rect textLine, VisualYPosition yPositionMode) => textLine.Top;
    }

    public static class BackgroundGeometryBuilder
    {
        // 区間の文字の矩形を表示行ごとにまとめて返す（TextView の座標）
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, TextSegment segment, bool extendToFullWidthAtLineEnd)
        {
            // The extendToFullWidthAtLineEnd argument is ignored in this stub, so a rectangle
            // stops at the last character, unlike AvalonEdit, which can stretch it to the full
            // view width at a line end.
            Rect row = Rect.Empty;
            for (int offset = segment.StartOffset; offset < segment.EndOffset; offset++)
            {
                Rect character = Rect.Union(textView.Editor.GetRectFromCharacterIndex(offset),
                                            textView.Editor.GetRectFromCharacterIndex(offset, true));
                if (!row.IsEmpty && character.Top != row.Top)
                {
                    yield return row;
                    row = Rect.Empty;
                }
                row.Union(character);
            }
            if (!row.IsEmpty)
                yield return row;
        }
    }
}
