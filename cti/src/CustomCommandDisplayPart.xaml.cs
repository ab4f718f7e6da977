/*
 * Code-behind for the toast body that shows a CustomCommandNotification. The notification becomes
 * the DataContext so the XAML can read its properties. The accept, refuse and ignore buttons
 * switch between two background shades as the mouse enters and leaves them.
 */
using System.Windows.Input;
using ToastNotifications.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cti
{
    public partial class CustomCommandDisplayPart : NotificationDisplayPart
    {
        private readonly CustomCommandNotification _notification;
        
        
        /// <summary>
        /// DataContext is set after InitializeComponent so that bindings declared in XAML resolve
        /// against the notification. The reference is also kept in _notification.
        /// </summary>
        public CustomCommandDisplayPart(CustomCommandNotification notification)
        {
            InitializeComponent();
            _notification = notification;
            DataContext = notification;
        }
        
        /// <summary>
        /// Each enter handler parses the ARGB string into a new brush and gives its own button the
        /// darker shade. The matching leave handler restores the lighter shade, so each pair of
        /// strings has to change together.
        /// </summary>
        private void buttonAccept_MouseEnter(object sender, MouseEventArgs e)
        {
            this.buttonAccept.Background =  (Brush)new BrushConverter().ConvertFrom("#FF0C0C0C");
        }

        private void buttonRefuse_MouseEnter(object sender, MouseEventArgs e)
        {
            this.buttonRefuse.Background =  (Brush)new BrushConverter().ConvertFrom("#FF0C0C0C");
        }
        
        private void buttonIgnore_MouseEnter(object sender, MouseEventArgs e)
        {
            this.buttonIgnore.Background =  (Brush)new BrushConverter().ConvertFrom("#FF0C0C0C");
        }

        private void buttonAccept_MouseLeave(object sender, MouseEventArgs e)
        {
            this.buttonAccept.Background =  (Brush)new BrushConverter().ConvertFrom("#FF383839");
        }

        private void buttonRefuse_MouseLeave(object sender, MouseEventArgs e)
        {
            this.buttonRefuse.Background =  (Brush)new BrushConverter().ConvertFrom("#FF383839");
        }
        
        private void buttonIgnore_MouseLeave(object sender, MouseEventArgs e)
        {
            this.buttonIgnore.Background =  (Brush)new BrushConverter().ConvertFrom("#FF383839");
        }

        private void hang_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
            }));
        }
    }
}
