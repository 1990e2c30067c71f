// Stand-in for the WebView2 browser control (namespace Microsoft.Web.WebView2.WinForms), which needs the Edge
// runtime: a plain control showing the page's address and text, a log of the scripts run in the page, and a box
// whose Enter posts the typed text to the program as the page's window.chrome.webview.postMessage would.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox address, page, scriptLog, message;
        private readonly float pageFontSize;
        private double zoomFactor = 1.0;

        public WebView2()
        {
            BackColor = Color.White;
            page = new TextBox { Multiline = true, ReadOnly = true, BackColor = SystemColors.Window, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            address = new TextBox { ReadOnly = true, Dock = DockStyle.Top };
            scriptLog = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 90 };
            var hint = new Label { Text = "Message from the page (window.chrome.webview.postMessage), Enter sends:", Dock = DockStyle.Bottom, Height = 18 };
            message = new MessageTextBox { Dock = DockStyle.Bottom, Send = SendMessage };
            // Docking goes from the last control added to the first: the box at the bottom, the page fills the rest.
            // They sit on a panel: Mono gives a multiline TextBox docked Fill straight on a Control one line only.
            var body = new Panel { Dock = DockStyle.Fill };
            body.Controls.AddRange(new Control[] { page, address, scriptLog, hint, message });
            Controls.Add(body);
            pageFontSize = page.Font.Size;
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public double ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomFactor = value;
                page.Font = new Font(page.Font.FontFamily, (float)(pageFontSize * value));
            }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
                CoreWebView2 = new CoreWebView2(this);
            return Task.CompletedTask;
        }

        public void BeginInit() { }

        public void EndInit() { }

        internal void OnUi(Action action)
        {
            if (InvokeRequired && IsHandleCreated)
                BeginInvoke(action);
            else
                action();
        }

        internal void ShowPage(string uri, string text)
        {
            OnUi(() => { address.Text = uri; page.Text = text; });
        }

        internal void Log(string line)
        {
            OnUi(() => scriptLog.AppendText(line + "\r\n"));
        }

        private void SendMessage()
        {
            string text = message.Text;
            message.Clear();
            if (CoreWebView2 == null)
                Log("no page is loaded; not sent: " + text);
            else
                CoreWebView2.PostWebMessage(text);
        }

        // The browser gets its own keys: the box takes Enter before the form's ProcessCmdKey sees it.
        private class MessageTextBox : TextBox
        {
            public Action Send;

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                if (keyData != Keys.Enter)
                    return base.ProcessCmdKey(ref msg, keyData);
                Send();
                return true;
            }
        }
    }
}
