/*
 * Shows the chat site in a WebView2 control and moves text between the page and local files. The
 * window takes its size and position from settings when it is built and writes them back when it
 * closes. InitializeAsync navigates the view, and OnLoaded registers a helper script for later
 * documents. The report menu items read a log file, put a fixed request in front of it, and type
 * the combined text into the page's input box through the DevTools insertText method. The save
 * menu item collects message text from the page and writes it to a file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Cｓテキストエディタ.Properties;
namespace Cｓテキストエディタ
{
    public partial class chatGPTWindow : Window
    {
        public chatGPTWindow()
        {
            InitializeComponent();

            this.Width = Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowWidth;
            this.Height = Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowHeight;
            this.Top = Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowTop;
            this.Left = Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowLeft;
            // Not awaited, so the constructor returns before the core is ready, and CoreWebView2
            // stays null until EnsureCoreWebView2Async completes.
            InitializeAsync();
        }

        private async void InitializeAsync()
        {
            // WebView2 の初期化
            await chatWebView.EnsureCoreWebView2Async();
            // Navigation has to wait for the await above because CoreWebView2 is null until then.
            chatWebView.CoreWebView2.Navigate("https://chatgpt.com/");
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowWidth = this.Width;
            Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowHeight = this.Height;
            Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowTop = this.Top;
            Cｓテキストエディタ.Properties.Settings.Default.chatGPTWindowLeft = this.Left;
            // Persisting here lets the next construction restore the same bounds.
            Cｓテキストエディタ.Properties.Settings.Default.Save();
        }
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Awaiting initialization again here guarantees CoreWebView2 exists before the script
            // is registered, whatever the timing of InitializeAsync.
            await chatWebView.EnsureCoreWebView2Async();

            // ChatGPT 入力補助スクリプト
            string script = @"
(() => {
  if (window.__cst_promptHelperInstalled) return;
  window.__cst_promptHelperInstalled = true;

  // textareaにReact的に値を入れる汎用関数
  const setTextAreaValue = (ta, val) => {
    try {
      const proto = window.HTMLTextAreaElement.prototype;
      const descriptor = Object.getOwnPropertyDescriptor(proto, 'value');
      descriptor.set.call(ta, val);                     // ネイティブsetterで代入
      ta.dispatchEvent(new Event('input', { bubbles: true })); // Reactに通知
      return true;
    } catch (e) { return false; }
  };

  // contenteditableに文字を入れる
  const setEditableValue = (el, val) => {
    try {
      el.focus();

      // 既存テキスト削除
      const range = document.createRange();
      range.selectNodeContents(el);
      const sel = window.getSelection();
      sel.removeAllRanges();
      sel.addRange(range);
      document.execCommand('delete');

      // beforeinput / input を発火させつつ代入
      el.dispatchEvent(new InputEvent('beforeinput', {inputType: 'insertText', data: val, bubbles: true}));
      el.textContent = val;
      el.dispatchEvent(new InputEvent('input', {inputType: 'insertText', data: val, bubbles: true}));

      return true;
    } catch (e) { return false; }
  };

  // 送信ボタンを探してクリック
  const trySend = () => {
    const btn = document.querySelector('button[data-testid=""send-button""]')
             || document.querySelector('form button[type=""submit""]')
             || document.querySelector('button[aria-label*=""送信""]')
             || document.querySelector('button[aria-label*=""Send""]');
    if (btn) { btn.click(); return true; }
    return false;
  };

  // 外部から呼ぶエントリポイント
  window.cstSetPrompt = async (value, autoSend) => {
    // 一番下までスクロール（入力欄が仮想化されてる場合に備える）
    window.scrollTo(0, document.body.scrollHeight);

    // 何度かリトライ（UIが遅延マウントすることがある）
    for (let i = 0; i < 20; i++) {
      // contenteditable優先
      let editable = document.querySelector('div[contenteditable=""true""]');
      if (editable && setEditableValue(editable, value)) {
        if (autoSend) trySend();
        return 'ok-contenteditable';
      }

      // fallback: textarea
      let ta = document.querySelector('textarea');
      if (ta && setTextAreaValue(ta, value)) {
        if (autoSend) trySend();
        return 'ok-textarea';
      }

      await new Promise(r => setTimeout(r, 300));
    }
    return 'no-input-found';
  };
})();
";
            // The script runs in documents created after registration. It defines
            // window.cstSetPrompt, which looks for a contenteditable div first and then a
            // textarea, fills it with events the page reacts to, and can click a send button. The
            // search is retried up to 20 times at 300 ms intervals, about 6 seconds in total,
            // before it returns 'no-input-found'. The install flag stops a second run in the same
            // document from redefining the function.
            await chatWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
        }
        /// <summary>
        /// JSON serialization turns the prompt into a quoted, escaped JavaScript string literal, so
        /// that a"b becomes "a\"b" and line breaks stay inside the argument. The call depends on
        /// cstSetPrompt already being defined in the current document.
        /// </summary>
        private async Task SetPromptAsync(string prompt, bool autoSend = false)
        {
            // JS呼び出し
            string safe = System.Text.Json.JsonSerializer.Serialize(prompt);
            string call = $@"window.cstSetPrompt({safe}, { (autoSend ? "true" : "false") });";
            await chatWebView.ExecuteScriptAsync(call);
        }

        // 週報作成
        private async void WeeklyReportFileMenu_Click(object sender, RoutedEventArgs e)
        {
            string initialPrompt = "以下の内容は先週の一週間分の業務日誌です。これを元に週報を作成してください。";
            // The text finally sent is this request, a blank line, and then the whole file.
            await SelectFileAndSendToChatGPTAsync(initialPrompt);
        }

        // 月報作成
        private async void MonthlyReportFileMenu_Click(object sender, RoutedEventArgs e)
        {
            string initialPrompt = "以下の内容は先月の一か月分の業務日誌です。これを元に月報を作成してください。";
            await SelectFileAndSendToChatGPTAsync(initialPrompt);
        }

        // DevToolsプロトコルで文字入力（IME不要）
        private async Task InsertTextWithDevToolsAsync(string prompt)
        {
            // CoreWebView2 is null until initialization finishes, and both the focus script and
            // the DevTools call need it.
            if (chatWebView.CoreWebView2 == null)
            {
                MessageBox.Show("WebView2 が初期化されていません。");
                return;
            }

            // 入力欄を探してフォーカス
            string findScript = @"
        (function(){
            const el = document.querySelector('div[contenteditable=""true""]') || document.querySelector('textarea');
            if (!el) return 'no-input';
            el.focus();
            return 'focused';
        })();
    ";

            // ExecuteScriptAsync returns the script's result encoded as JSON, so 'focused' arrives
            // as "\"focused\"". Parsing unwraps it, and the catch falls back to stripping the
            // quotes.
            var focusResult = await chatWebView.ExecuteScriptAsync(findScript);
            string status = null;
            try
            {
                using var doc = JsonDocument.Parse(focusResult);
                status = doc.RootElement.GetString();
            }
            catch
            {
                status = focusResult?.Trim('"');
            }

            // Any other status, including an unexpected one, goes on to insertion.
            if (status == "no-input")
            {
                MessageBox.Show("入力欄が見つかりませんでした。DevTools で DOM を確認してください。");
                return;
            }

            // 入力するテキストを挿入
            var paramObj = new { text = prompt };
            var json = System.Text.Json.JsonSerializer.Serialize(paramObj);
            // Input.insertText types into whichever element currently has focus, which is why the
            // focus script must run first. The parameter object is sent as {"text": ...} with the
            // prompt escaped as JSON.
            await chatWebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Input.insertText", json);
        }



        // 共通のファイル選択処理
        private async Task SelectFileAndSendToChatGPTAsync(string initialPrompt)
        {
            // One file only, with a filter that lists .txt and .md files first.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "週報／月報候補ファイルを選択",
                Filter = "テキストファイル (*.txt;*.md)|*.txt;*.md|すべてのファイル (*.*)|*.*",
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                string logContent = "";
                try
                {
                    // UTF-8 として不正なバイトがあれば例外にして、Shift_JIS で読み直す
                    logContent = File.ReadAllText(filePath, new UTF8Encoding(false, true));
                }
                catch
                {
                    // Any exception from the strict UTF-8 read leads to this retry, including one
                    // that has nothing to do with decoding, such as a missing file. An exception
                    // thrown here is not caught in this method.
                    logContent = File.ReadAllText(filePath, Encoding.GetEncoding("Shift_JIS"));
                }

                // A file that holds only whitespace counts as empty and is not sent.
                if (!string.IsNullOrWhiteSpace(logContent))
                {
                    // The request and the log are joined by "\n\n" and inserted with a single
                    // insertText call.
                    string finalPrompt = initialPrompt + "\n\n" + logContent;
                    await InsertTextWithDevToolsAsync(finalPrompt);
                }

                else
                {
                    MessageBox.Show("ファイルの内容が空です。");
                }
            }
        }



        /// <summary>
        /// ChatGPTの会話内容を取得する
        /// </summary>
        /// <returns>取得したテキスト（改行を保持して返す）</returns>
        private async Task<string> GetChatContentAsync()
        {
            // Returns null before initialization, and the caller treats null the same as empty
            // content.
            if (chatWebView.CoreWebView2 == null)
            {
                return null;
            }

            // JavaScript 実行（ChatGPT の DOM から全文を取得）
            // ChatGPT の会話ブロックを取得するスクリプト例
            string script = @"
        (function(){
            // ChatGPT の各メッセージをまとめて取得
            let messages = [];
            const items = document.querySelectorAll('div[class*=""message""]');
            items.forEach(item => {
                messages.push(item.innerText.trim());
            });
            return messages.join('\n\n---\n\n');
        })();
    ";

            // The page script joins the innerText of every element whose class contains "message"
            // with "\n\n---\n\n", so two blocks A and B come back as A, a blank line, ---, a blank
            // line, and B.
            var result = await chatWebView.ExecuteScriptAsync(script);

            // 余分なエスケープを除去
            try
            {
                // The result is a JSON string literal, and GetString turns escapes such as \n back
                // into real line breaks, which trimming the quotes alone would not do.
                using var doc = JsonDocument.Parse(result);
                return doc.RootElement.GetString();
            }
            catch
            {
                return result?.Trim('"');
            }
        }



        // ChatGPTの内容をファイルに保存
        private async void SaveChatToFileMenu_Click(object sender, RoutedEventArgs e)
        {
            string chatContent = await GetChatContentAsync();
            // Null, empty and whitespace-only results all stop here, including the case where no
            // element matched.
            if (string.IsNullOrWhiteSpace(chatContent))
            {
                MessageBox.Show("チャット内容が取得できませんでした。");
                return;
            }

            // 保存ファイルダイアログを開く
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "チャット内容を保存",
                Filter = "テキストファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*",
                FileName = "ChatGPT_会話内容.txt"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Encoding.UTF8 writes a byte order mark at the start of the file.
                    File.WriteAllText(saveFileDialog.FileName, chatContent, Encoding.UTF8);
                    MessageBox.Show("保存しました: " + saveFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("保存に失敗しました: " + ex.Message);
                }
            }
        }

    }
}
