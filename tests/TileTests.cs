/*
 * Tests the live tile task against a served livetiles response with a spotlight entry and a
 * manifest entry. The manifest's product count decides how many products are shown, each as a tile
 * notification tagged with its ProductId. The spotlight and custom templates, the choice of images
 * and the expiry are all checked. Counts that are too large or unparsable, paths found by their
 * keyword, and failed runs that leave the tile unchanged are covered too.
 */
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Notifications;
using Xunit;

namespace WinStoreTasks.Tests
{
    public class TileTests : HostTest
    {
        /// <summary>
        /// Product a has only a spotlight image, b has no spotlight image but has logos and tiles
        /// in two sizes, with one type spelled "logo" in lower case, and c has no images.
        /// </summary>
        private const string Products = """
            {"ProductId":"a","Title":"A","DisplayPrice":"Free","SpotlightDescription":"About A","SpotlightImage":{"Url":"http://img/a-spot.png"},"Images":[]},
            {"ProductId":"b","Title":"B","DisplayPrice":"$1","SpotlightDescription":"About B","Images":[
                {"ImageType":"Logo","Width":150,"Height":150,"Url":"http://img/b-logo150.png"},
                {"ImageType":"logo","Width":300,"Height":300,"Url":"http://img/b-logo300.png","BackgroundColor":"#FFF"},
                {"ImageType":"Tile","Width":620,"Height":300,"Url":"http://img/b-wide.png"},
                {"ImageType":"Tile","Width":300,"Height":300,"Url":"http://img/b-tile300.png"}]},
            {"ProductId":"c","Title":"C","DisplayPrice":"$2","SpotlightDescription":"About C","Images":[]}
            """;

        private void ServeLiveTiles(string count, string spotlightPath = "/pages/HomeSpotlight", string manifestPath = "/manifests/livetile")
        {
            // The placeholders are filled in with the products, the count and the two paths; the
            // ExpiryUtc in 2030 becomes each notification's expiration.
            Serve("livetiles", """
                [{"Path":"SPOTLIGHT","ExpiryUtc":"2030-01-01T00:00:00Z","Payload":{"Items":[PRODUCTS]}},
                 {"Path":"MANIFEST","ExpiryUtc":"2030-01-01T00:00:00Z","Payload":{"Properties":{"NumberOfProductsToShowOnLiveTile":"COUNT"}}}]
                """.Replace("PRODUCTS", Products).Replace("COUNT", count).Replace("SPOTLIGHT", spotlightPath).Replace("MANIFEST", manifestPath));
        }

        /// <summary>
        /// A snapshot array of the application tile's current notifications.
        /// </summary>
        private static TileNotification[] Tile => TileUpdateManager.CreateTileUpdaterForApplication().Notifications.ToArray();

        [Theory]
        [InlineData("WinStoreTasks.TileUpdateTask")]
        [InlineData("WinStoreTasks.TileUpdateRunner")]
        public async Task TileShowsTheManifestsNumberOfProducts(string entryPoint)
        {
            ServeLiveTiles("2");

            await RunAsync(entryPoint);

            // A count of "2" takes the first two products in order, and each notification's tag is
            // its ProductId.
            Assert.Equal(new[] { "a", "b" }, Tile.Select(n => n.Tag));
            string spotlight = Tile[0].Content.GetXml();
            // Splitting on the image element and subtracting one counts its occurrences: a's
            // spotlight image appears as a background exactly three times.
            Assert.Equal(3, spotlight.Split("<image placement=\"background\" src=\"http://img/a-spot.png\" />").Length - 1);
            Assert.Contains("<text><![CDATA[About A]]></text>", spotlight);
            string custom = Tile[1].Content.GetXml();
            // Product b has no spotlight image, so its medium binding uses the 300x300 Tile image
            // and not the 620x300 one, followed by the title and price as text.
            Assert.Contains("<binding template=\"TileMedium\"><image placement=\"background\" src=\"http://img/b-tile300.png\" /><text><![CDATA[B]]></text><text><![CDATA[$1]]></text>", custom);
            // The chosen logo is the 300-pixel one whose type is spelled "logo"; its #FFF colour
            // is escaped to %23FFF and its size goes into the query, with &amp; as XML's escaped
            // ampersand.
            Assert.Contains("<image src=\"http://img/b-logo300.png?background=%23FFF&amp;mode=letterbox&amp;w=300&amp;h=300\" />", custom);
            Assert.Equal(2030, Tile[1].ExpirationTime.Value.Year);
            Assert.Contains("LiveTile: TileUpdateTask completed", Output);
        }

        [Theory]
        [InlineData("5")]
        [InlineData("abc")]
        public async Task CountPastTheProductsOrUnparsableShowsThemAll(string count)
        {
            // A count of 5 is more than the three products, and "abc" cannot be parsed; both show
            // every product.
            ServeLiveTiles(count);

            await RunAsync("WinStoreTasks.TileUpdateTask");

            Assert.Equal(new[] { "a", "b", "c" }, Tile.Select(n => n.Tag));
        }

        [Fact]
        public async Task PathsThatStartWithTheirKeywordAreFound()
        {
            // The default paths end with their keywords, and these start with them; both forms
            // must be found, as the count of 1 keeping only a shows.
            ServeLiveTiles("1", "HomeSpotlight/pages", "livetile/manifest");

            await RunAsync("WinStoreTasks.TileUpdateTask");

            Assert.Equal(new[] { "a" }, Tile.Select(n => n.Tag));
        }

        [Theory]
        [InlineData("WinStoreTasks.TileUpdateTask", true)]
        [InlineData("WinStoreTasks.TileUpdateTask", false)]
        [InlineData("WinStoreTasks.TileUpdateRunner", false)]
        public async Task EmptyBodyOrFailedRequestLeavesTheTile(string entryPoint, bool serverStopped)
        {
            ServeLiveTiles("1");
            // The first run fills the tile so the second run has something to leave alone.
            await RunAsync(entryPoint);
            TileNotification[] before = Tile;

            if (serverStopped)
            {
                UseStoppedServer();
            }
            else
            {
                Serve("livetiles", string.Empty);
            }
            await RunAsync(entryPoint);

            // TileNotification has no equality of its own, so this compares the same notification
            // objects, which shows that no new notification was added.
            Assert.Equal(before, Tile);
            // A failed run (the empty body throws) is not logged as completed.
            Assert.Equal(serverStopped ? 2 : 1, Output.Split('\n').Count(line => line.Contains("TileUpdateTask completed")));
        }
    }
}
