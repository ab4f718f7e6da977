/*
 * Adds ShowCustomCommand to a Notifier. It hands the library a factory, so the notifier itself
 * creates the CustomCommandNotification from the title, the message, the active-call flag and the
 * confirm, decline and ignore callbacks.
 */
using System;
using ToastNotifications;

namespace cti
{
    public static class CustomCommandExtensions
    {
        public static void ShowCustomCommand(
            this Notifier notifier,
            string title,
            string message,
            bool activCall,
            Action<CustomCommandNotification> confirmAction,
            Action<CustomCommandNotification> declineAction,
            Action<CustomCommandNotification> ignoreAction
        )
        {
            notifier.Notify<CustomCommandNotification>(() => new CustomCommandNotification(title, message, activCall, confirmAction, declineAction, ignoreAction));
        }
    }
}
