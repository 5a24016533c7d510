/*
 * Builds the data for the app's live tile from one network response and hands it to the tile
 * updater. A background task run resolves the live tile endpoint, fetches its body, and expects a
 * JSON array of response items. From that array it picks a spotlight item and a manifest item by
 * their paths. The spotlight entries become tile templates, capped at the count the manifest
 * gives, and each template carries the manifest item's expiry. Network and parse failures are
 * logged, and nothing is rethrown past the task's own catch in OnRun.
 */
using Microsoft.Marketplace.Storefront.Contracts.V2;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Background;
using WinStore.Helpers;
using WinStore.LiveTile;
using WinStore.Instrumentation;
using System.Threading.Tasks;
using System.Linq;
using System.Net;
using WinStore.Identity;
using WinStore.Network;
using Microsoft.Marketplace.Storefront.Contracts.V1;
using Microsoft.Marketplace.Storefront.Contracts.V3;

namespace WinStoreTasks
{
    /// <summary>
    /// LiveTile data from the homespotlight live tile API is a spotlight list enriched with the manifest's properties
    /// in a response item list.
    /// </summary>
    public sealed class TileUpdateTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            // Run does not await OnRun, so Run returns at once. The deferral taken inside OnRun is
            // what keeps the background task alive until the async work finishes.
            OnRun(taskInstance);
        }

        private async void OnRun(IBackgroundTaskInstance taskInstance)
        {
            // The deferral has to be taken before the first await, because Run has already
            // returned by the time the work resumes. Both exit paths below call Complete.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();

            Log.LogInformation("LiveTile: TileUpdateTask fired");
            try
            {
                // UpdateCustomTileAsync can throw up to here. This happens when the endpoint
                // answers 204 No Content, since GenerateLiveTileData then throws
                // ArgumentNullException for the empty body.
                await UpdateCustomTileAsync();
                UpdateBadge();
            }
            catch(Exception ex)
            {
                Log.LogExceptionCatch(ex, "LiveTile: Failed to run TileUpdateTask. ");
                deferral.Complete();
                return;
            }
            Log.LogInformation("LiveTile: TileUpdateTask completed");
            deferral.Complete();
        }

        #region Private Methods

        private void UpdateBadge()
        {
        }

        internal async Task UpdateCustomTileAsync()
        {
            var homeSpotlightUrl = await Nexus
                .CompleteUrlFromEndpoint(Nexus.Endpoint.StorefrontLiveTilesV4Live);

            Log.LogInformation("LiveTile: endpoint: {0}", homeSpotlightUrl);

            // tileItems is null when the request throws or the JSON cannot be turned into
            // templates. It is passed on to UpdateTileAsync unchanged.
            IEnumerable<LiveTileTemplate> tileItems = await GetSpotlightItems(homeSpotlightUrl);
            await LiveTileUpdate.UpdateTileAsync(tileItems);
        }

        private async Task<IEnumerable<LiveTileTemplate>> GetSpotlightItems(string endpointUrl)
        {
            string data = string.Empty;
            
            Exception exception = null;
            HttpResponse response = null;
            // The request uses the offline token with no authentication prompt, because a
            // background task cannot show UI.
            try
            {
                response = await HttpRequest.GetUrlAsync(endpointUrl,
                                                             "LiveTileUpdate",
                                                             HttpRequest.AuthenticationBehavior.OfflineToken,
                                                             AuthenticationPrompt.None,
                                                             AuthenticationPolicy.Normal,
                                                             AuthenticationDomain.Other);
            }
            catch (Exception ex)
            {
                // The exception is held rather than handled in the catch, so that it is logged
                // together with the endpoint URL below.
                exception = ex;
            }
            
            if (exception == null)
            {
                Log.LogInformation("LiveTile: Get response for live tile endpoint: {0}", response.StatusCode);

                // A 204 response leaves data empty. Any other status code, including error codes,
                // passes its body on to be parsed.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    data = response.Body;
                }
            }

            if (exception != null)
            {
                Log.LogExceptionCatch(exception, "LiveTile: Failed to get data from network: {0}", endpointUrl);
                return null;
            }
    
            return await GenerateLiveTileData(data);
        }

        private async Task<IEnumerable<LiveTileTemplate>> GenerateLiveTileData(string data)
        {
            // This check sits outside the try block, so an empty body escapes as an exception
            // instead of returning null.
            if (string.IsNullOrEmpty(data))
            {
                throw Log.LogExceptionThrow(new ArgumentNullException("data"));
            }

            try
            {
                var responseItemList = await JsonHelper.DeserializeObjectAsync<List<ResponseItem>>(data);

                ResponseItem spotlightResponseItem = null;
                ResponseItem manifestResponseItem = null;

                DateTime expiryUtc = default(DateTime);

                Log.LogInformation("LiveTile: Response item count {0}", responseItemList?.Count);

                // Paths are matched by case-insensitive substring, and the last matching item
                // wins. One item whose path contains both "HomeSpotlight" and "livetile" fills
                // both roles. If either role is never filled, the Payload access below throws, and
                // the catch returns null.
                foreach (var item in responseItemList)
                {
                    //HomeSpotlightTemplate
                    if (item.Path.IndexOf("HomeSpotlight", StringComparison.OrdinalIgnoreCase) >= 0 ) 
                    {
                        spotlightResponseItem = item;
                    }

                    //Manifest
                    if (item.Path.IndexOf("livetile", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        manifestResponseItem = item;
                        // The expiry comes only from the manifest item and is later copied onto
                        // every generated template.
                        expiryUtc = item.ExpiryUtc;
                    }
                }

                SpotlightList spotlightList = await JsonHelper.DeserializeObjectAsync<SpotlightList>(spotlightResponseItem.Payload.ToString());
                Manifest manifest = await JsonHelper.DeserializeObjectAsync<Manifest>(manifestResponseItem.Payload.ToString());

                int totalCount = 0;
                if (spotlightList.Items != null)
                {
                    totalCount = spotlightList.Items.Count;
                }

                int count = 0;
                // Example: with 5 spotlight items, a value of "3" gives 3, while "10" and "abc"
                // both give 5. A negative value passes both tests and yields zero templates,
                // because the loop breaks on its first check.
                if (!Int32.TryParse(manifest.Properties["NumberOfProductsToShowOnLiveTile"].ToString(), out count) || count > totalCount)
                {
                    count = totalCount;
                }

                return GenerateTileTemplates(spotlightList, count, expiryUtc);
            }
            catch (Exception ex)
            {
                Log.LogExceptionCatch(ex, "LiveTile: Failed to deserialize json for Homespotlight");
            }

            return null;
        }

        private IEnumerable<LiveTileTemplate> GenerateTileTemplates(
            SpotlightList spotlightList, int NumberOfProductsToShowOnLiveTile, DateTime expiryUtc)
        {
            Log.LogInformation("LiveTile: Generate tile template for {0} products", NumberOfProductsToShowOnLiveTile);

            List<LiveTileTemplate> templates = new List<LiveTileTemplate>();

            int i = 0;
            // Items keep their response order. Only the first NumberOfProductsToShowOnLiveTile of
            // them become templates.
            foreach (var spotlight in spotlightList.Items)
            {
                if(i >= NumberOfProductsToShowOnLiveTile)
                {
                    break;
                }

                LiveTileTemplate tileTemplate = new LiveTileTemplate();
                // The square logo is used as the icon on the wide and large sizes, whatever
                // background type is chosen below.
                var imageUrl = GetLargeSquareLogoImage(spotlight.Images);
                var title = GenerateXmlString(spotlight.Title);
                var subTitle = GenerateXmlString(spotlight.DisplayPrice);
                var description = GenerateXmlString(spotlight.SpotlightDescription);

                // When there is a spotlight image, its URL is the background for all three sizes.
                // Otherwise only the medium size gets a background, taken from the largest square
                // tile image.
                if (spotlight.SpotlightImage != null)
                {
                    tileTemplate.TileType = TileTemplateType.WideImage;
                    tileTemplate.MediumBackgroundImage = spotlight.SpotlightImage.Url.ToString();
                    tileTemplate.WideBackgroundImage = spotlight.SpotlightImage.Url.ToString();
                    tileTemplate.LargeBackgroundImage = spotlight.SpotlightImage.Url.ToString();
                }
                else
                {
                    tileTemplate.TileType = TileTemplateType.WideCustomBackground;
                    tileTemplate.MediumBackgroundImage = GetLargeSquareTileImage(spotlight.Images);
                }

                tileTemplate.MediumTitle = title;
                tileTemplate.MediumSubText = subTitle;

                tileTemplate.WideIcon = imageUrl;
                tileTemplate.WideTitle = title;
                tileTemplate.WideSubText = subTitle;

                tileTemplate.LargeIcon = imageUrl;
                tileTemplate.LargeTitle = title;
                tileTemplate.LargeSubText = subTitle;
                tileTemplate.LargeDescription = description;

                tileTemplate.ExpiryUtc = expiryUtc;
                tileTemplate.ProductId = spotlight.ProductId;

                templates.Add(tileTemplate);
                i++;
            }

            Log.LogInformation("LiveTile: Generated {0} tile templates", templates.Count);

            return templates;
        }

        private string CorrectLiveTileImageUrl(string imageUrl, string backgroundColor, int width, int height)
        {
            // An empty URL here means no matching image was found. The empty string is passed on
            // as the image value.
            if (string.IsNullOrEmpty(imageUrl))
            {
                return string.Empty;
            }

            // Without a background color, no letterbox query is appended and the URL is returned
            // as given.
            if (string.IsNullOrEmpty(backgroundColor))
            {
                return imageUrl;
            }

            // Example: color "#FFFFFF" with size 300 gives url +
            // "?background=%23FFFFFF&amp;mode=letterbox&amp;w=300&amp;h=300". This assumes
            // imageUrl has no query string of its own.
            var encodedColor = WebUtility.UrlEncode(backgroundColor);
            
            // The right way to encode the URL is: imageUrl+"?background=" + encodedColor + "&mode=letterbox&w=" + width + "&h=" + height;
            // '&amp;' is used instead of '&' here.
            return imageUrl + string.Format("?background={0}&amp;mode=letterbox&amp;w={1}&amp;h={2}", encodedColor, width, height);
        }

        private string GenerateXmlString(string str)
        {
            // Wrapping the text in a CDATA section makes an XML parser take characters such as "&"
            // or "<" in a title or price literally.
            return string.Format("<![CDATA[{0}]]>", str);
        }

        private string GetLargeSquareTileImage(IList<ImageItem> images)
        {
            string bestMatchedImageUrl = string.Empty;
            int bestMatchedImageHeight = 0;
            string backgroundColor = string.Empty;
            foreach (var image in images)
            {
                // The test uses strictly greater height, so among equal heights the first image
                // found is kept. Example: square tile images of heights 150, 300 and 300 select
                // the first 300 one. The background color always comes from the same image as the
                // URL.
                if (image.ImageType.Equals("tile", StringComparison.OrdinalIgnoreCase) && image.Width == image.Height && bestMatchedImageHeight < image.Height)
                {
                    bestMatchedImageUrl = image.Url.ToString();
                    bestMatchedImageHeight = image.Height;
                    backgroundColor = image.BackgroundColor;
                }
            }

            // The chosen height is used for both w and h, which works because only square images
            // are accepted. When no image matches, both are 0 and the empty URL comes back
            // unchanged.
            return CorrectLiveTileImageUrl(bestMatchedImageUrl, backgroundColor, bestMatchedImageHeight, bestMatchedImageHeight);
        }
        
        // This method picks up image from the list whose type is Logo and is of square dimensions.
        // If there are more than one such image we pick the one with highest height.
        private string GetLargeSquareLogoImage(IList<ImageItem> images)
        {
            string bestMatchedImageUrl = string.Empty;
            int bestMatchedImageHeight = 0;
            string backgroundColor = string.Empty;
            foreach (var image in images)
            {
                if (image.ImageType.Equals("Logo", StringComparison.OrdinalIgnoreCase) && image.Width == image.Height && bestMatchedImageHeight < image.Height)
                {
                    bestMatchedImageUrl = image.Url.ToString();
                    bestMatchedImageHeight = image.Height;
                    backgroundColor = image.BackgroundColor;
                }
            }

            // The selection works like GetLargeSquareTileImage, differing only in the image type
            // it matches, so both must be changed together if the URL rules change.
            return CorrectLiveTileImageUrl(bestMatchedImageUrl, backgroundColor, bestMatchedImageHeight, bestMatchedImageHeight);
        }

        #endregion
    }
}
