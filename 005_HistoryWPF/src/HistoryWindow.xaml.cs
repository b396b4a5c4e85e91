/*
 * Holds the base URL and the two codes it is given and, on every activation, points the Browser
 * control at the history page built from them.
 */
using System;
using System.Windows;

namespace HistoryWPF
{
    public partial class HistoryWindow : Window
    {
        public string BaseUrl { get; set; }
        public string SessionOCode { get; set; }
        public string GameCode { get; set; }
        public HistoryWindow(string baseUrl, string sessionOCode, string gameCode)
        {
            BaseUrl = baseUrl;
            SessionOCode = sessionOCode;
            GameCode = gameCode;
            InitializeComponent();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // TickCount makes each address differ, so every activation navigates again; the values
            // are inserted without URL escaping.
            var url = string.Format("{0}/external/history?desktop=true&sessionOCode={1}&code={2}&_={3}&theme=skin-7", BaseUrl, SessionOCode, GameCode, Environment.TickCount);
            Browser.Address = url;
        }
    }
}
