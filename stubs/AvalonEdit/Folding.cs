// AvalonEdit の代役: ICSharpCode.AvalonEdit.Folding。折りたたみ領域を持つだけで、表示はしない。
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public sealed class FoldingManager
    {
        private readonly List<NewFolding> _Foldings = new List<NewFolding>();

        private FoldingManager()
        {
        }

        /// <summary>
        /// Unlike AvalonEdit, which adds a folding margin, this stub ignores the text area and
        /// shows nothing.
        /// </summary>
        public static FoldingManager Install(TextArea textArea) => new FoldingManager();

        public static void Uninstall(FoldingManager manager) => manager.Clear();

        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            _Foldings.Clear();
            _Foldings.AddRange(newFoldings);
        }

        public void Clear() => _Foldings.Clear();
    }

    public sealed class NewFolding
    {
        public NewFolding(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; }

        public int EndOffset { get; }
    }
}
