// Stand-in for the storefront service's data contracts, which can't be had here: plain data classes with just
// what TileUpdateTask reads from the live tile response.
using System;
using System.Collections.Generic;
using Microsoft.Marketplace.Storefront.Contracts.V3;

namespace Microsoft.Marketplace.Storefront.Contracts.V1
{
    public class ResponseItem
    {
        public string Path { get; set; }
        public DateTime ExpiryUtc { get; set; }
        public object Payload { get; set; }
    }
}

namespace Microsoft.Marketplace.Storefront.Contracts.V2
{
    public class SpotlightList
    {
        public List<SpotlightItem> Items { get; set; }
    }

    public class SpotlightItem
    {
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string DisplayPrice { get; set; }
        public string SpotlightDescription { get; set; }
        public ImageItem SpotlightImage { get; set; }
        public List<ImageItem> Images { get; set; }
    }
}

namespace Microsoft.Marketplace.Storefront.Contracts.V3
{
    public class ImageItem
    {
        public string ImageType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Url { get; set; }
        public string BackgroundColor { get; set; }
    }

    public class Manifest
    {
        public Dictionary<string, object> Properties { get; set; }
    }
}
