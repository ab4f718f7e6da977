using System;
using ToastNotifications.Core;

namespace cti
{
    /// <summary>
    /// The incoming-call toast: Title and Message feed the display part's bindings, and its Accept,
    /// Refuse and Ignore buttons run the three actions given here with this notification.
    /// </summary>
    public class CustomCommandNotification : NotificationBase
    {
        private CustomCommandDisplayPart display_part;

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool activCall;
        private readonly Action<CustomCommandNotification> confirmAction, declineAction, ignoreAction;

        public CustomCommandNotification(string title, string message, bool activCall, Action<CustomCommandNotification> confirmAction, Action<CustomCommandNotification> declineAction, Action<CustomCommandNotification> ignoreAction)
        {
            Title = title;
            Message = message;
            this.activCall = activCall;
            this.confirmAction = confirmAction;
            this.declineAction = declineAction;
            this.ignoreAction = ignoreAction;
        }

        public override NotificationDisplayPart DisplayPart
        {
            get
            {
                if (display_part == null)
                {
                    display_part = new CustomCommandDisplayPart(this);
                    display_part.buttonAccept.Click += (s, e) => confirmAction(this);
                    display_part.buttonRefuse.Click += (s, e) => declineAction(this);
                    display_part.buttonIgnore.Click += (s, e) => ignoreAction(this);
                }
                return display_part;
            }
        }
    }
}
