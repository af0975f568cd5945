using Microsoft.Web.WebView2.WinForms;

namespace Field_Time
{
    /// <summary>
    /// Small window that keeps a map mode open for one field while the user works on the map. It
    /// shows the caller's instructions; Finish, or closing the window, tells the page to end its
    /// mode for that field.
    /// </summary>
    internal class MapSelectionForm : Form
    {
        private readonly WebView2 webView;
        private readonly string fieldName;

        // Components that are part of the form
        private System.ComponentModel.IContainer components = null;
        private Label instructionsLabel;
        private Button finishButton;

        /// <summary>
        /// topMost keeps the window above the main window, so it stays in view while the user
        /// works on the map.
        /// </summary>
        public MapSelectionForm(WebView2 webView, string fieldName, string instructions, Size size, bool topMost)
        {
            this.webView = webView;
            this.fieldName = fieldName;
            InitializeComponent();
            instructionsLabel.Text = instructions;
            ClientSize = size;
            TopMost = topMost;
            Text = fieldName;
            FormClosed += MapSelectionForm_FormClosed;
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MapSelectionForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            string json = "{" +
                "\"eventType\":\"finishSelection\", " +
                $"\"id\":{Newtonsoft.Json.JsonConvert.ToString(fieldName)}" +
                "}";
            webView.CoreWebView2.PostWebMessageAsString(json);
        }

        /// <summary>
        /// Disposes of the form's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            instructionsLabel = new Label();
            finishButton = new Button();
            SuspendLayout();
            // 
            // instructionsLabel
            // 
            instructionsLabel.Dock = DockStyle.Fill;
            instructionsLabel.Name = "instructionsLabel";
            instructionsLabel.Padding = new Padding(10);
            instructionsLabel.TabIndex = 0;
            // 
            // finishButton
            // 
            finishButton.Dock = DockStyle.Bottom;
            finishButton.Name = "finishButton";
            finishButton.Size = new Size(112, 34);
            finishButton.TabIndex = 1;
            finishButton.Text = "Finish";
            finishButton.UseVisualStyleBackColor = true;
            finishButton.Click += finishButton_Click;
            // 
            // MapSelectionForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(instructionsLabel);
            Controls.Add(finishButton);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "MapSelectionForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
        #endregion
    }
}
