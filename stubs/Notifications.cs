// Stand-in for the app's live tile (Windows.UI.Notifications) and Windows.Data.Xml.Dom.XmlDocument: the tile
// updater holds the notifications that Windows would show, and the example prints them.
using System;
using System.Collections.Generic;
using Windows.Data.Xml.Dom;

namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        private readonly global::System.Xml.XmlDocument _document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml) => _document.LoadXml(xml);

        public string GetXml() => _document.OuterXml;
    }
}

namespace Windows.UI.Notifications
{
    public sealed class TileNotification
    {
        public TileNotification(XmlDocument content) => Content = content;

        public XmlDocument Content { get; }
        public DateTimeOffset? ExpirationTime { get; set; }
        public string Tag { get; set; }
    }

    public static class TileUpdateManager
    {
        private static readonly TileUpdater Updater = new TileUpdater();

        public static TileUpdater CreateTileUpdaterForApplication() => Updater;
    }

    public sealed class TileUpdater
    {
        // A tile's queue cycles through at most five notifications.
        private const int QueueLength = 5;
        private readonly List<TileNotification> _notifications = new List<TileNotification>();
        private bool _queue;

        public IReadOnlyList<TileNotification> Notifications
        {
            get { lock (_notifications) return _notifications.ToArray(); }
        }

        public void EnableNotificationQueue(bool enable) => _queue = enable;

        public void Clear()
        {
            lock (_notifications) _notifications.Clear();
        }

        // With the queue on, a notification replaces the one of the same tag and the oldest falls out past five;
        // with it off, the tile shows only the last one.
        public void Update(TileNotification notification)
        {
            lock (_notifications)
            {
                _notifications.RemoveAll(n => !_queue || (n.Tag != null && n.Tag == notification.Tag));
                _notifications.Add(notification);
                if (_notifications.Count > QueueLength)
                {
                    _notifications.RemoveAt(0);
                }
            }
        }
    }
}
