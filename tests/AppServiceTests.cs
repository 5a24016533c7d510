/*
 * Tests the two app-service entry points, which answer ValueSet messages. The discovery commands
 * answer with an empty set, and GetConfiguration then reports the stored values under a fixed list
 * of keys in a fixed order. An unknown, missing or non-string command comes back under
 * UnknownCommand. Purchase keeps one billing token for each PIID, and the host cancels a service
 * that is left waiting.
 */
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Xunit;

namespace WinStoreTasks.Tests
{
    public class AppServiceTests : HostTest
    {
        /// <summary>
        /// Pairs come as key, value, key, value, so Message("Command", "Purchase", "PIID", "p1")
        /// gives two entries; an odd count reads past the end of the array, and a non-string key
        /// fails the cast.
        /// </summary>
        private static ValueSet Message(params object[] pairs)
        {
            var message = new ValueSet();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                message.Add((string)pairs[i], pairs[i + 1]);
            }
            return message;
        }

        [Theory]
        [InlineData("WinStoreTasks.StoreConfigurationBackgroundTask")]
        [InlineData("WinStoreTasks.StoreConfigurationTask2")]
        public async Task ServiceRefreshesAndAnswersTheConfiguration(string entryPoint)
        {
            // Both discovery endpoints are served so the two discovery commands have values that
            // GetConfiguration can report later.
            Serve("oemdiscovery", "{\"OEMID\": \"oem\"}");
            Serve("modiscovery", "{\"MOID\": \"mo\"}");

            // The discovery commands answer with nothing; their effect shows only in the
            // configuration asked for next.
            Assert.Empty(await AskAsync(entryPoint, Message("Command", "OEMDiscovery")));
            Assert.Empty(await AskAsync(entryPoint, Message("Command", "MODiscovery")));
            ValueSet configuration = await AskAsync(entryPoint, Message("Command", "GetConfiguration"));

            // Joining the keys checks both which keys come back and their order, so a reordered or
            // added key fails here.
            Assert.Equal("MOID OEMID SCMID DeviceFamily DeviceFamilyVersion Architecture Hardware UpdateDownloadLimit AppDownloadLimit",
                         string.Join(" ", configuration.Keys));
            Assert.Equal("mo", configuration["MOID"]);
            Assert.Equal("oem", configuration["OEMID"]);
            // Architecture depends on the machine running the test, so only its presence is
            // checked.
            Assert.NotNull(configuration["Architecture"]);
            // An unknown string command is echoed back as the value of UnknownCommand.
            Assert.Equal("Nope", (await AskAsync(entryPoint, Message("Command", "Nope")))["UnknownCommand"]);
        }

        [Theory]
        [InlineData("WinStoreTasks.StoreConfigurationBackgroundTask", null)]
        [InlineData("WinStoreTasks.StoreConfigurationBackgroundTask", 5)]
        [InlineData("WinStoreTasks.StoreConfigurationTask2", null)]
        [InlineData("WinStoreTasks.StoreConfigurationTask2", 5)]
        public async Task MissingOrNonStringCommandIsUnknown(string entryPoint, object command)
        {
            // A null command sends a message with no Command key at all, and 5 sends a non-string
            // one; unlike the echo above, both must give exactly one UnknownCommand pair whose
            // value is null.
            ValueSet answer = await AskAsync(entryPoint, command == null ? Message() : Message("Command", command));

            Assert.Null(Assert.Single(answer, pair => pair.Key == "UnknownCommand").Value);
        }

        [Fact]
        public async Task PurchaseKeepsOneTokenAPaymentInstrument()
        {
            const string Service = "WinStoreTasks.StoreConfigurationBackgroundTask";
            Serve("mobilling", "token-1");

            // A Purchase with no PIID must make no billing request at all.
            await AskAsync(Service, Message("Command", "Purchase"));
            Assert.DoesNotContain("MOBilling: GET", Output);

            await AskAsync(Service, Message("Command", "Purchase", "PIID", "p1"));
            // The served token changes before the second purchase for p1, so keeping token-1
            // together with a single logged GET shows that the stored token was reused without a
            // second request.
            Serve("mobilling", "token-2");
            await AskAsync(Service, Message("Command", "Purchase", "PIID", "p1"));

            Assert.Equal("token-1", Container("MOBilling").Values["p1"]);
            Assert.Single(Output.Split('\n'), line => line.Contains("MOBilling: GET") && line.Contains("piid=p1"));
        }

        [Fact]
        public async Task HostCancelsAServiceThatGetsNoRequest()
        {
            // No message is sent, so the service keeps its deferral open; after 200 ms TaskHost
            // cancels it with ExecutionTimeExceeded and returns false.
            Assert.False(await TaskHost.RunAsync("WinStoreTasks.StoreConfigurationTask2", null, System.TimeSpan.FromMilliseconds(200)));

            Assert.Contains("Asked to cancel. Reason=ExecutionTimeExceeded", Output);
        }
    }
}
