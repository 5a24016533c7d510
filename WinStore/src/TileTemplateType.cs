namespace WinStore.LiveTile
{
    public enum TileTemplateType
    {
        /// <summary>
        /// One image is the background of every tile size.
        /// </summary>
        WideImage,

        /// <summary>
        /// The medium tile has a background image; the wide and large tiles show the icon.
        /// </summary>
        WideCustomBackground,
    }
}
