using System;

namespace WinStore.LiveTile
{
    /// <summary>
    /// The content of one live tile notification, for the medium, wide and large tile sizes. Texts come wrapped
    /// in CDATA and image URLs XML-escaped, ready to stand in the tile XML.
    /// </summary>
    public sealed class LiveTileTemplate
    {
        public TileTemplateType TileType { get; set; }

        public string MediumBackgroundImage { get; set; }
        public string MediumTitle { get; set; }
        public string MediumSubText { get; set; }

        public string WideBackgroundImage { get; set; }
        public string WideIcon { get; set; }
        public string WideTitle { get; set; }
        public string WideSubText { get; set; }

        public string LargeBackgroundImage { get; set; }
        public string LargeIcon { get; set; }
        public string LargeTitle { get; set; }
        public string LargeSubText { get; set; }
        public string LargeDescription { get; set; }

        public DateTime ExpiryUtc { get; set; }
        public string ProductId { get; set; }
    }
}
