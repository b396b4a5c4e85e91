/*
 * Scrolls short text notifications across an announcement grid, one after another, using a fixed
 * pool of storyboard and TextBlock pairs. TextBlocks come in through AddTextBlock, and
 * InitNotification then pairs each one with a window storyboard. Incoming texts wait in a bounded
 * queue. ShowAnnouncement takes a free pair, sizes its animation to the text and starts it. Each
 * storyboard's Completed handler returns the oldest running pair to the pool and starts the next
 * text. Recalculate restarts whatever is running, and ResetNotification drops everything.
 */
using GalaSoft.MvvmLight;
using NLog;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.View;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Belrevel.Lobby.Manager
{
    class NotificationManager
    {
        /// <summary>
        /// When a new text arrives, pending texts beyond this count are dropped oldest first.
        /// </summary>
        private const int MAX_NOTIFICATION_NUMBER = 10;
        private const int POOL_NUMBER = 5;
        private const float TIME_THRESHOLD = 0.2f;
        /// <summary>
        /// Scroll speed in units per second: ShowAnnouncement divides the travel distance by it to
        /// get the duration.
        /// </summary>
        private static float VELOCITY = 40f;

        private int waitingtime = 0;
        private Queue<string> notifications = new Queue<string>();
        private Queue<Notification> textPool = new Queue<Notification>();
        private Queue<Notification> runningNotification = new Queue<Notification>();
        private Queue<TextBlock> textBlock = new Queue<TextBlock>();

        private System.Windows.Controls.Grid grdAnnouncement;
        private System.Windows.Window mWindow;
        /// <summary>
        /// True while a display chain is running. AddNotification calls ShowAnnouncement only when
        /// this is false; after that, each storyboard completion starts the next text.
        /// </summary>
        private bool isInitialized = false;

        public NotificationManager(System.Windows.Window mWindow)
        {
            this.mWindow = mWindow;
        }

        public void AddTextBlock(TextBlock text)
        {
            textBlock.Enqueue(text);
        }

        public void InitNotification( Grid grdAnnouncement)
        {
            this.grdAnnouncement = grdAnnouncement;
            for (int i = 0; i < POOL_NUMBER; i++)
            {
                // Resources sbFlyText1 to sbFlyText5 must exist. The i-th storyboard is paired
                // with the i-th TextBlock added, and Dequeue throws InvalidOperationException if
                // fewer than POOL_NUMBER were added.
                var sbFly = mWindow.FindResource($"sbFlyText{i + 1}") as Storyboard;
                // Every pooled storyboard reports to the same handler, which frees the oldest
                // running pair rather than the pair whose storyboard sent the event.
                sbFly.Completed += SbFly_Completed;
                Notification notification = new Notification(sbFly, textBlock.Dequeue());
                textPool.Enqueue(notification);
            }
        }

        public void HandleReceiveNotification(string notification)
        {
            AddNotification(notification);
        }

        public void Recalculate()
        {
            // Each running text is stopped and put back at the end of the pending queue, behind
            // texts already waiting, and its pair goes back to the pool. ShowAnnouncement then
            // starts the front text using the grid's current width.
            foreach(var running in runningNotification)
            {
                running.SBFly.Stop();
                notifications.Enqueue(running.TextBlock.Text);
                running.TextBlock.Text = string.Empty;
                textPool.Enqueue(running);
            }

            runningNotification.Clear();
            waitingtime = 0;
            ShowAnnouncement();
        }
        public void ResetNotification()
        {
            var count = runningNotification.Count;
            for(var i = 0; i < count; i++)
            {
                var running = runningNotification.Dequeue();
                running.Reset();
                textPool.Enqueue(running);
            }
            var length = runningNotification.Count;
            for (var i = 0; i < length; i++)
            {
                textPool.Dequeue().Reset();
            }
            notifications.Clear();
            waitingtime = 0;
            // No storyboard is left to complete, so the next AddNotification starts the display.
            isInitialized = false;
        }

        private void SbFly_Completed(object sender, EventArgs e)
        {
            // Guarded so that an empty running queue, as Recalculate or ResetNotification leave
            // it, does not make Dequeue throw.
            if (runningNotification.Count > 0)
            {
                Notification notification = runningNotification.Dequeue();
                notification.TextBlock.Text = "";
                textPool.Enqueue(notification);
            }
            if (notifications.Count > 0)
            {
                ShowAnnouncement();
            }
            else
            {
                waitingtime = 0;      
                isInitialized = false;

            }
        }

        private void ShowAnnouncement()
        {
            string text = string.Empty;
            if (notifications.Count > 0)
            {
                // The work runs through the window's Dispatcher because it sets TextBlock text and
                // reads layout sizes. If no pair is free, the text stays queued.
                mWindow.Dispatcher.Invoke(() =>
                {
                    if (textPool.Count > 0)
                    {
                        text = notifications.Dequeue();
                        Notification notification = textPool.Dequeue();
                        notification.TextBlock.Text = text;

                        // Example with grid width 800, text width 200 and VELOCITY 40: From is 800
                        // and To is -1000. The 1800-unit run lasts (1600 + 200) / 40 = 45 seconds,
                        // so the text moves at 40 units per second.
                        float width = (float)MeasureString(notification.TextBlock).Width;
                        notification.Anim.From = grdAnnouncement.ActualWidth;
                        notification.Anim.To = -(grdAnnouncement.ActualWidth + width);
                        Console.WriteLine($"grdAnnouncement: {grdAnnouncement.ActualWidth}");
                        notification.Anim.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(((grdAnnouncement.ActualWidth * 2) + width) / VELOCITY));

                        runningNotification.Enqueue(notification);
                        notification.SBFly.Begin();
                        waitingtime = (int)((float)(width / VELOCITY) + TIME_THRESHOLD) * 1000;
                    }
                });
            }
        }

        private System.Windows.Size MeasureString(TextBlock textBlock)
        {
            // Measures the text with the TextBlock's own font family, style, weight, stretch and
            // size, so the scroll distance matches the rendered width.
            var formattedText = new System.Windows.Media.FormattedText(
                    textBlock.Text,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    System.Windows.FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                    textBlock.FontSize,
                    System.Windows.Media.Brushes.Black);
            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }       

        private void AddNotification(string text)
        {
            notifications.Enqueue(text);
            // Example: with 10 texts pending, an 11th arrival removes the oldest, keeping the 10
            // newest.
            if(notifications.Count > MAX_NOTIFICATION_NUMBER)
            {
                int delete = notifications.Count - MAX_NOTIFICATION_NUMBER;
                for (int i = 0; i < delete; i++)
                {
                    notifications.Dequeue();
                }
            }
            if (!isInitialized)
            {
                isInitialized = true;
                ShowAnnouncement();
            }
        }
    }
}
