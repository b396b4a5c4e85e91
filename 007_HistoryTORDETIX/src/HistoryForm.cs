/*
 * Shows a fixed-size window that holds only a web browser pointed at a history page built from the
 * four string properties. The caller must set BaseUrl, SessionOCode, GameCode and ThemeName before
 * the form loads, because OnLoad reads them once to build the URL. Page script can call close on
 * the Scripts object to shut the window.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace HistoryTORDETIX
{
    public class HistoryForm : Form
    {
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser;

        #region Form

        public HistoryForm()
        {
            InitializeComponent();

            Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
        }

        public string BaseUrl { get; set; }

        public string SessionOCode { get; set; }

        public string GameCode { get; set; }

        public string ThemeName { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            ClientSize = new Size(960, 600);

            // Makes Scripts reachable from page script as window.external, so the page's close
            // call ends up in Form.Close.
            webBrowser.ObjectForScripting = new Scripts(this);

            try
            {
                // TickCount gives each request a changing query value. If the result is not an
                // absolute URI, for example when BaseUrl is null and the string starts with a
                // slash, the Uri constructor throws and the form closes.
                var url = new Uri(string.Format("{0}/external/history?desktop=true&sessionOCode={1}&code={2}&theme={3}&_={4}", BaseUrl, SessionOCode, GameCode, ThemeName, Environment.TickCount));
                webBrowser.Url = url;
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void HistoryForm_Load(object sender, EventArgs e)
        {
            
        }

        #endregion

        #region Javascript

        [System.Runtime.InteropServices.ComVisible(true)]
        public class Scripts
        {
            private readonly HistoryForm historyForm;

            public void close()
            {
                historyForm.Close();
            }

            public Scripts(HistoryForm historyForm)
            {
                this.historyForm = historyForm;
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = true;
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new Size(944, 561);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // HistoryForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(944, 561);
            this.Controls.Add(this.webBrowser);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HistoryForm";
            this.Text = "History";
            this.Load += new EventHandler(this.HistoryForm_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
