/*
 * Startup registers the code-page encodings before base startup runs, so legacy encodings such as
 * Shift-JIS can be used before any file is loaded.
 */
using System.Text;
using System.Windows;

namespace Cｓテキストエディタ
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // 文字コード判定（Ude）が返す Shift-JIS、EUC-JP などを Encoding.GetEncoding で使えるようにする
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            base.OnStartup(e);
        }
    }
}
