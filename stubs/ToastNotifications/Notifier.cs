// Stand-in for the ToastNotifications library (not served here): the Notifier that shows a
// notification's display part in a small window at the bottom-right corner of the screen until
// the notification is closed (or the Notifier disposed). Written from the callers.
using System;
using System.Collections.Generic;
using System.Windows;
using ToastNotifications.Core;

namespace ToastNotifications
{
    public class Notifier : IDisposable
    {
        private readonly List<Window> windows = new List<Window>();

        public void Notify<T>(Func<INotification> createNotificationFunc) where T : INotification
        {
            INotification notification = createNotificationFunc();
            Window w = new Window
            {
                Content = notification.DisplayPart,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true
            };
            // Toasts stack upwards from the bottom-right corner of the work area.
            double below = 0;
            foreach (Window o in windows) below += o.ActualHeight;
            w.SizeChanged += (s, e) =>
            {
                w.Left = SystemParameters.WorkArea.Right - w.ActualWidth;
                w.Top = SystemParameters.WorkArea.Bottom - below - w.ActualHeight;
            };
            w.Closed += (s, e) => windows.Remove(w);
            notification.Closed += (s, e) => w.Dispatcher.Invoke(() => { if (windows.Contains(w)) w.Close(); });
            windows.Add(w);
            w.Show();
        }

        public void Dispose()
        {
            foreach (Window w in windows.ToArray()) w.Dispatcher.Invoke(w.Close);
        }
    }
}
