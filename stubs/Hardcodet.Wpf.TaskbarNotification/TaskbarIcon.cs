// Stand-in for Hardcodet.Wpf.TaskbarNotification (the WPF NotifyIcon package, not served by a registry here):
// the notification-area icon of the Windows shell, which cannot be had off Windows. It keeps the members
// DSATray calls: the tooltip, the context menu and data context it inherits, balloon tips, disposal.
using System;
using System.Diagnostics;
using System.Windows;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error,
    }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public string ToolTipText { get; set; }

        /// <summary>
        /// Shows a balloon tip by the icon; here it is traced.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            Trace.WriteLine($"Balloon tip ({symbol}): {title}: {message}");
        }

        /// <summary>
        /// Removes the icon from the notification area; here there is none to remove.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
