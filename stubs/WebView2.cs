// Stand-in for the Microsoft.Web.WebView2 package, whose browser control can't run off Windows.
// Only the members FieldTime calls, with the package's signatures, so the same code builds
// against either. It shows a person what the page would get and lets them speak for the page:
// each message posted to the page is listed, navigation completes at once, and a line typed
// into the box at the bottom is sent as a message from the page when Enter is pressed.
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly ListBox postedMessagesListBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly TextBox pageMessageTextBox = new TextBox { Dock = DockStyle.Bottom };

        public WebView2()
        {
            pageMessageTextBox.KeyDown += PageMessageTextBox_KeyDown;
            Controls.Add(postedMessagesListBox);
            Controls.Add(pageMessageTextBox);
        }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            CoreWebView2 ??= new CoreWebView2(this);
            return Task.FromResult(0);
        }

        internal void OnNavigated()
        {
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
        }

        internal void ShowPostedMessage(string message)
        {
            postedMessagesListBox.Items.Add(message);
            postedMessagesListBox.TopIndex = postedMessagesListBox.Items.Count - 1;
        }

        private void PageMessageTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && pageMessageTextBox.Text.Length > 0)
            {
                e.SuppressKeyPress = true;
                string message = pageMessageTextBox.Text;
                pageMessageTextBox.Clear();
                WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message));
            }
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly WinForms.WebView2 owner;

        internal CoreWebView2(WinForms.WebView2 owner)
        {
            this.owner = owner;
        }

        public void Navigate(string uri)
        {
            owner.OnNavigated();
        }

        public void PostWebMessageAsString(string webMessageAsString)
        {
            owner.ShowPostedMessage(webMessageAsString);
        }
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment() { }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs() { }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string webMessageAsString;

        internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsString)
        {
            this.webMessageAsString = webMessageAsString;
        }

        public string TryGetWebMessageAsString() => webMessageAsString;
    }
}
