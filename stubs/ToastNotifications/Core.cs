// Stand-in for the ToastNotifications library (not served here): the Core types that the
// program's CustomCommandNotification and CustomCommandDisplayPart build on. Written from the callers.
using System;
using System.Windows.Controls;

namespace ToastNotifications.Core
{
    /// <summary>What the notification shows: a WPF control the Notifier puts in its toast window.</summary>
    public class NotificationDisplayPart : UserControl
    {
    }

    public interface INotification
    {
        NotificationDisplayPart DisplayPart { get; }
        event EventHandler Closed;
        void Close();
    }

    /// <summary>A notification gives its display part; Close raises Closed once.</summary>
    public abstract class NotificationBase : INotification
    {
        private bool closed;
        public abstract NotificationDisplayPart DisplayPart { get; }
        public event EventHandler Closed;

        public void Close()
        {
            if (closed) return;
            closed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
