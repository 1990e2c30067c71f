// Stand-in for the WebView2 browser core (namespace Microsoft.Web.WebView2.Core), which needs the Edge runtime:
// Navigate fetches the page over HTTP and shows its text, scripts are shown in a log instead of run, and web
// messages come from the control's message box. Events are raised on the control's UI thread.
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        private CoreWebView2Environment(string userDataFolder)
        {
            UserDataFolder = userDataFolder;
        }

        public string UserDataFolder { get; }

        /// <summary>
        /// browserExecutableFolder is ignored and no runtime is looked for, while WebView2's
        /// CreateAsync fails when it finds no runtime.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            return Task.FromResult(new CoreWebView2Environment(userDataFolder));
        }
    }

    public class CoreWebView2Settings
    {
        public bool IsWebMessageEnabled { get; set; } = true;
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }

        public string TryGetWebMessageAsString()
        {
            return message;
        }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class CoreWebView2
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly WinForms.WebView2 view;
        private int documentScripts;

        internal CoreWebView2(WinForms.WebView2 view)
        {
            this.view = view;
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            view.Log("on every document: " + javaScript);
            return Task.FromResult((++documentScripts).ToString());
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            view.Log("script: " + javaScript);
            // No script engine: the script's result is undefined, which reads as JSON "null".
            return Task.FromResult("null");
        }

        public async void Navigate(string uri)
        {
            view.ShowPage(uri, "Loading...");
            bool success;
            string text;
            try
            {
                // Scripts in the fetched page never run, unlike in WebView2, so a page's own
                // postMessage calls reach the program only when their text is typed into the
                // message box.
                using (HttpResponseMessage response = await http.GetAsync(uri))
                {
                    success = response.IsSuccessStatusCode;
                    text = (success ? "" : (int)response.StatusCode + " " + response.ReasonPhrase + "\r\n\r\n")
                        + HtmlToText(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                success = false;
                text = "Navigation failed: " + (ex.InnerException ?? ex).Message;
            }
            view.OnUi(() =>
            {
                view.ShowPage(uri, text);
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(success));
            });
        }

        internal void PostWebMessage(string message)
        {
            if (!Settings.IsWebMessageEnabled)
            {
                view.Log("web messages are disabled; not sent: " + message);
                return;
            }
            view.Log("page posted: " + message);
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message));
        }

        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/div|/h\d|/li|/tr|/title)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return Regex.Replace(text, @"[ \t]*\r?\n\s*", "\r\n").Trim();
        }
    }
}
