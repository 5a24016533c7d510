/*
 * Rebuilds the application's live tile from templates. UpdateTileAsync clears the tile's
 * notification queue, then adds one notification per template. GetTileXml and GetBindingXml build
 * each notification's XML, with a medium, a wide and a large binding. The template's type picks
 * whether the wide and large sizes show a background image or an icon. Each notification expires
 * at the template's ExpiryUtc and is tagged with its ProductId. All the work is done before
 * returning, so the returned task is already complete. UpdateCustomTileAsync hands off to
 * TileUpdateTask.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using WinStore.Instrumentation;
using WinStoreTasks;

namespace WinStore.LiveTile
{
    public static class LiveTileUpdate
    {
        /// <summary>
        /// Puts one tile notification a template in the tile's queue, in place of those it held. Null leaves the
        /// tile as it is.
        /// </summary>
        public static Task UpdateTileAsync(IEnumerable<LiveTileTemplate> templates)
        {
            if (templates == null)
            {
                Log.LogWarning("LiveTile: No tile templates, the tile is left as it is");
                return Task.CompletedTask;
            }

            TileUpdater updater = TileUpdateManager.CreateTileUpdaterForApplication();
            // Without the queue, each Update would replace the previous one, leaving only the last
            // template shown.
            updater.EnableNotificationQueue(true);
            // Clearing first drops notifications from earlier calls, so only this call's templates
            // remain; an empty sequence leaves nothing queued.
            updater.Clear();
            foreach (LiveTileTemplate template in templates)
            {
                XmlDocument content = new XmlDocument();
                content.LoadXml(GetTileXml(template));
                updater.Update(new TileNotification(content)
                {
                    ExpirationTime = new DateTimeOffset(DateTime.SpecifyKind(template.ExpiryUtc, DateTimeKind.Utc)),
                    Tag = template.ProductId,
                });
            }
            return Task.CompletedTask;
        }

        public static Task UpdateCustomTileAsync()
        {
            return new TileUpdateTask().UpdateCustomTileAsync();
        }

        private static string GetTileXml(LiveTileTemplate template)
        {
            // WideImage gives the wide and large bindings a background and no icon.
            // WideCustomBackground gives them the icon and no background. The medium binding
            // always gets its background.
            bool wideImage = template.TileType == TileTemplateType.WideImage;
            return "<tile><visual>"
                + GetBindingXml("TileMedium", template.MediumBackgroundImage, null, template.MediumTitle, template.MediumSubText)
                + GetBindingXml("TileWide", wideImage ? template.WideBackgroundImage : null, wideImage ? null : template.WideIcon,
                                template.WideTitle, template.WideSubText)
                + GetBindingXml("TileLarge", wideImage ? template.LargeBackgroundImage : null, wideImage ? null : template.LargeIcon,
                                template.LargeTitle, template.LargeSubText, template.LargeDescription)
                + "</visual></tile>";
        }

        private static string GetBindingXml(string size, string background, string icon, params string[] texts)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendFormat("<binding template=\"{0}\">", size);
            // Values are inserted as they come, relying on the template's URLs being escaped and
            // its texts wrapped in CDATA.
            if (!string.IsNullOrEmpty(background))
            {
                xml.AppendFormat("<image placement=\"background\" src=\"{0}\"/>", background);
            }
            if (!string.IsNullOrEmpty(icon))
            {
                xml.AppendFormat("<image src=\"{0}\"/>", icon);
            }
            // Every text, even a null or empty one, becomes a text element: medium and wide get
            // two each, large gets three.
            foreach (string text in texts)
            {
                xml.AppendFormat("<text>{0}</text>", text);
            }
            return xml.Append("</binding>").ToString();
        }
    }
}
