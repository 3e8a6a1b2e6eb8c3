/*
 * One file-search hit. MainWindow lists these and jumps to its LineNumber.
 */
namespace Cｓテキストエディタ
{
    // ファイル検索の結果1件（ファイル名、行番号、その行）
    public class SearchResult
    {
        public string FileName { get; set; }

        public int LineNumber { get; set; }

        public string LineText { get; set; }
    }
}
