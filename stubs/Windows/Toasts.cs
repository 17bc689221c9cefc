// Stand-in for the Windows Runtime toast API (Windows.Data.Xml.Dom, Windows.UI.Notifications), a part of
// the Windows shell that cannot be had off Windows. Only the members DSATray calls; a toast that is shown
// is traced.
using System.Diagnostics;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            _document.LoadXml(xml);
        }

        public string GetXml()
        {
            return _document.OuterXml;
        }
    }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(Windows.Data.Xml.Dom.XmlDocument content)
        {
            Content = content;
        }

        public Windows.Data.Xml.Dom.XmlDocument Content { get; }
    }

    public class ToastNotifier
    {
        internal ToastNotifier(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; }

        public void Show(ToastNotification notification)
        {
            Trace.WriteLine($"Toast for {ApplicationId}: {notification.Content.GetXml()}");
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }
}
