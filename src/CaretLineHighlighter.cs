/*
 * Draws a one-pixel horizontal rule under the line holding the caret and, through the nested
 * marker service, translucent rectangles behind marked text ranges. Both types implement
 * AvalonEdit's background-renderer contract, so the text view calls Draw on each render pass and
 * they only paint; neither changes the document. The rule's colour is picked on every draw from
 * the application's dark-theme setting. Markers live in a segment collection bound to the
 * document, and Create and Remove ask the text view to redraw just the affected range so the
 * change shows on the next pass.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

public class CaretLineHighlighter : IBackgroundRenderer
{
    private readonly TextEditor _editor;

    public CaretLineHighlighter(TextEditor editor)
    {
        _editor = editor;
    }

    public KnownLayer Layer => KnownLayer.Background;

    /// <summary>
    /// Runs on every render of the view; the caret may have moved since the last pass, so its line
    /// position is recomputed each time rather than cached.
    /// </summary>
    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        if (_editor.TextArea.Caret == null)
            return;

        // Visual lines must be built before the lookup below; GetVisualLine returns null for a
        // line that is not laid out, for example one scrolled out of view, and then nothing is
        // drawn.
        textView.EnsureVisualLines();
        var caretLine = _editor.TextArea.Caret.Line;
        var visualLine = textView.GetVisualLine(caretLine);
        if (visualLine == null)
            return;

        var textLine = visualLine.TextLines[0];
        // LineTop is measured from the top of the document, so subtracting the scroll offset maps
        // it into the view; adding the whole visual line height lands on the bottom of the last
        // wrapped row. Example: top 200, height 16 and scroll offset 150 give y = 66.
        double y = visualLine.GetTextLineVisualYPosition(textLine, VisualYPosition.LineTop) + visualLine.Height - textView.VerticalOffset;

        double width = textView.ActualWidth;

        Pen pen;

        // Read on every draw, so a theme change shows at the next redraw: red when the dark theme
        // is on, blue otherwise.
        if (Cｓテキストエディタ.Properties.Settings.Default.DarkThemeFlag)
        {
            pen = new Pen(Brushes.Red, 1);
        }
        else
        {
            pen = new Pen(Brushes.Blue, 1);
        }
        drawingContext.DrawLine(pen, new Point(0, y), new Point(width, y));
    }
    public class TextMarkerService : IBackgroundRenderer
    {
        /// <summary>
        /// Bound to the document so that stored marker offsets follow edits made before or inside
        /// each marker.
        /// </summary>
        private readonly TextSegmentCollection<TextMarker> _markers;
        private readonly TextView _textView;

        public TextMarkerService(TextDocument document, TextView textView)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            if (textView == null)
                throw new ArgumentNullException("textView");

            _markers = new TextSegmentCollection<TextMarker>(document);
            _textView = textView;
        }

        public KnownLayer Layer => KnownLayer.Selection;

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (textView == null || drawingContext == null)
                return;

            foreach (var marker in _markers)
            {
                // Markers whose offsets fall outside the current text are skipped, and nothing is
                // drawn while the visual lines are not valid.
                if (textView.VisualLinesValid && marker.StartOffset >= 0 && marker.EndOffset <= textView.Document.TextLength)
                {
                    foreach (var line in textView.VisualLines)
                    {
                        // Clips the marker to the document range covered by this visual line.
                        // Example: a marker over 10–30 and a line spanning 0–20 give 10–20; an
                        // empty result means the marker misses this line.
                        int lineStart = Math.Max(marker.StartOffset, line.FirstDocumentLine.Offset);
                        int lineEnd = Math.Min(marker.EndOffset, line.LastDocumentLine.EndOffset);

                        if (lineStart < lineEnd)
                        {
                            var segment = new TextSegment { StartOffset = lineStart, EndOffset = lineEnd };
                            var rects = BackgroundGeometryBuilder.GetRectsForSegment(textView, segment, false);
                            foreach (var rect in rects)
                            {
                                // An opacity of 0.3 lets the text underneath show through the
                                // marker colour.
                                drawingContext.DrawRectangle(
                                    new SolidColorBrush(marker.MarkerColor) { Opacity = 0.3 },
                                    null, rect);
                            }
                        }
                    }
                }
            }
        }

        public TextMarker Create(int startOffset, int length)
        {
            // Negative starts and zero or negative lengths are rejected; the end is not checked
            // against the document length here.
            if (startOffset < 0 || length <= 0)
                throw new ArgumentOutOfRangeException();

            var marker = new TextMarker
            {
                StartOffset = startOffset,
                Length = length
            };

            _markers.Add(marker);
            // Only the marker's own range is invalidated rather than the whole view.
            Redraw(marker);
            return marker;
        }

        public void Remove(TextMarker marker)
        {
            if (_markers.Contains(marker))
            {
                _markers.Remove(marker);
                Redraw(marker);
            }
        }

        public void RemoveAll()
        {
            // ToList takes a snapshot first, because removing items from the collection while
            // enumerating it directly would fail.
            foreach (var marker in _markers.ToList())
            {
                _markers.Remove(marker);
            }
            RedrawAll();
        }

        private void Redraw(TextMarker marker)
        {
            if (_textView.VisualLinesValid)
            {
                _textView.Redraw(marker.StartOffset, marker.Length, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        private void RedrawAll()
        {
            _textView.Redraw();
        }
    }



    /// <summary>
    /// Offsets come from TextSegment, so the marker collection can shift them as the document
    /// changes; the highlight colour defaults to yellow.
    /// </summary>
    public class TextMarker : TextSegment
    {
        public string ToolTip { get; set; }

        /// <summary>
        /// マーカー色
        /// </summary>
        public Color MarkerColor { get; set; } = Colors.Yellow;

    }

}
