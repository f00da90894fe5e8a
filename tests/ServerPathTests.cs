/*
 * Runs the plug-in's fetch paths against the HTTP server from ServerTests, with one reply per
 * service tag written by the constructor. Each test picks a reply by changing Device.ServiceTag in
 * the saved store. It then checks what the call returns and what was saved, including the
 * WarrantyCallTimeStamp app setting that holds the last call time.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Utilities;
using static Torritix.SupportAssist.Client.Tests.TestHost;

namespace Torritix.SupportAssist.Client.Tests
{
    /// <summary>
    /// GetWarrantyAsync, GetWarrantyListAsync and the retry job against the warranty server
    /// stand-in.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public sealed class ServerPathTests : ServerTests
    {
        public ServerPathTests()
        {
            // The server answers arrays with 200 and the ERR5003X object as a 500 with
            // {"Code":"5003"}. The DOWN503X string comes back as a 503 plain-text body, and any
            // tag not listed, such as UNKNOWN1, as a 404 with code "404".
            WriteReplies(DataPath, new()
            {
                ["7TRX4K2"] = Reply("true", Entitlement("Basic", Start, End), Entitlement("Premium", Start, End.AddYears(1), "Dss")),
                ["5BQM9J3"] = Reply("true", Entitlement("Expired", Start.AddYears(-5), Start.AddYears(-2))),
                ["ERR5003X"] = new { Code = "5003" },
                ["NOENT12"] = Reply("false"),
                ["EMPTY000"] = Array.Empty<object>(),
                ["DOWN503X"] = "Service Unavailable"
            });
        }

        [Fact]
        public async Task WarrantyForce_FetchesMapsAndSavesTheRecordTheListAndTheCallTime()
        {
            var (agent, plugin) = await StartAsync(NewStore());

            var warranty = await plugin.GetWarrantyAsync(true);

            Assert.Equal(EWarrantyStatus.BasicWarranty, warranty.Status);
            Assert.Equal(End, warranty.ExpiryDate);
            // Of the two entitlements, only the Dss one parses as an exclusive type in Reply, so
            // it is the single exclusive entry; the list keeps the reply's order, BSC then Dss.
            Assert.Equal("Dss", Assert.Single(warranty.ExclusiveEntitlements!).ServiceLevelCode);
            var store = agent.DataStore.Load();
            Assert.Equal(EWarrantyStatus.BasicWarranty, store.Warranty!.Status);
            Assert.Equal(new[] { "BSC", "Dss" }, store.WarrantyList!.Select(w => w.ServiceLevelCode));
            long callTime = long.Parse(store.AppSettings["WarrantyCallTimeStamp"]);
            Assert.InRange(callTime, DateTime.Now.AddMinutes(-1).ToUnixTimeStamp(), DateTime.Now.ToUnixTimeStamp());
        }

        [Fact]
        public async Task Warranty_AsksTheServerOnlyForAStaleRecordAndNoCallInTheLast24Hours()
        {
            var stored = Record(EWarrantyStatus.ProSupport, End, "PS", Start);
            var store = NewStore(stored, stored);
            store.Device.ServiceTag = "5BQM9J3";
            var (agent, plugin) = await StartAsync(store);
            // The first unforced call returns the stored ProSupport record rather than the Expired
            // entitlement this tag's reply would give.
            await agent.DataStore.SaveWarrantyAsync(stored, false);

            Assert.Equal(EWarrantyStatus.ProSupport, (await plugin.GetWarrantyAsync()).Status);

            store = agent.DataStore.Load();
            // A record 25 hours old is not enough on its own: with the last call 23 hours ago, the
            // stored record still comes back.
            store.Warranty!.ModifiedDate = DateTime.Now.AddHours(-25);
            store.AppSettings["WarrantyCallTimeStamp"] = DateTime.Now.AddHours(-23).ToUnixTimeStamp().ToString();
            agent.DataStore.Save(store);
            Assert.Equal(EWarrantyStatus.ProSupport, (await plugin.GetWarrantyAsync()).Status);

            store = agent.DataStore.Load();
            // Once both the record and the last call are 25 hours old, the server is asked and its
            // Expired status is saved.
            store.Warranty!.ModifiedDate = DateTime.Now.AddHours(-25);
            store.AppSettings["WarrantyCallTimeStamp"] = DateTime.Now.AddHours(-25).ToUnixTimeStamp().ToString();
            agent.DataStore.Save(store);
            Assert.Equal(EWarrantyStatus.Expired, (await plugin.GetWarrantyAsync()).Status);
            Assert.Equal(EWarrantyStatus.Expired, agent.DataStore.Load().Warranty!.Status);
        }

        [Fact]
        public async Task Warranty_ServerErrorsReturnTheStoredRecordWith5003Only()
        {
            var store = NewStore(Record(EWarrantyStatus.BasicWarranty, End));
            store.Device.ServiceTag = "ERR5003X";
            var (agent, plugin) = await StartAsync(store);

            // The 500 body's code 5003 is copied onto the returned stored record. The 404 for
            // UNKNOWN1 carries code "404" and leaves StatusCode null, so only 5003 is passed on.
            var warranty = await plugin.GetWarrantyAsync(true);

            Assert.Equal(EWarrantyStatus.BasicWarranty, warranty.Status);
            Assert.Equal("5003", warranty.StatusCode);
            store.Device.ServiceTag = "UNKNOWN1";
            agent.DataStore.Save(store);
            Assert.Null((await plugin.GetWarrantyAsync(true)).StatusCode);

            // A plain-text error body carries no code.
            store.Device.ServiceTag = "DOWN503X";
            agent.DataStore.Save(store);
            Assert.Equal(EWarrantyStatus.BasicWarranty, (await plugin.GetWarrantyAsync(true)).Status);
        }

        [Fact]
        public async Task Warranty_WithoutKeysOrServiceTagIsNotFetched()
        {
            var store = NewStore(Record(EWarrantyStatus.ProSupport, End, "PS"));
            store.Install.Build = "DEV";
            // With Build set to DEV, and later with a blank service tag, the forced call returns
            // and keeps the stored ProSupport record, and no call time is written to AppSettings.
            var (agent, plugin) = await StartAsync(store);

            Assert.Equal(EWarrantyStatus.ProSupport, (await plugin.GetWarrantyAsync(true)).Status);
            store.Install.Build = "PROD";
            store.Device.ServiceTag = " ";
            agent.DataStore.Save(store);
            Assert.Equal(EWarrantyStatus.ProSupport, (await plugin.GetWarrantyAsync(true)).Status);
            Assert.Equal(EWarrantyStatus.ProSupport, agent.DataStore.Load().Warranty!.Status);
            Assert.Empty(agent.DataStore.Load().AppSettings);
        }

        [Fact]
        public async Task ListForce_SavesTheListAndAReplyWithoutEntitlementsLeavesIt()
        {
            var (agent, plugin) = await StartAsync(NewStore());

            // The default tag's reply saves both entitlements. For NOENT12, flagged "false", the
            // unforced call still returns the stored two, and the forced call returns none yet
            // leaves the saved list alone.
            Assert.Equal(2, (await plugin.GetWarrantyListAsync(true)).Count);
            Assert.Equal(2, agent.DataStore.Load().WarrantyList!.Count);

            var store = agent.DataStore.Load();
            store.Device.ServiceTag = "NOENT12";
            agent.DataStore.Save(store);
            Assert.Equal(2, (await plugin.GetWarrantyListAsync()).Count);
            Assert.Empty(await plugin.GetWarrantyListAsync(true));
            Assert.Equal(2, agent.DataStore.Load().WarrantyList!.Count);

            // An empty reply is no error: the call time stamp is saved.
            store.Device.ServiceTag = "EMPTY000";
            // Cleared first, so that the key found afterwards can only come from this call.
            store.AppSettings.Clear();
            agent.DataStore.Save(store);
            Assert.Empty(await plugin.GetWarrantyListAsync(true));
            Assert.True(agent.DataStore.Load().AppSettings.ContainsKey("WarrantyCallTimeStamp"));
        }

        [Fact]
        public async Task RetryJob_UnregistersItselfAndFetchesTheWarranty()
        {
            var (agent, _) = await StartAsync(NewStore());

            // Fire returns true because starting on an empty store registered the job; after the
            // event, the job is unregistered and the default tag's Basic record is saved.
            Assert.True(agent.Scheduler.Fire("RetryWarranty"));

            Assert.False(agent.Scheduler.IsRegistered("RetryWarranty"));
            Assert.Equal(EWarrantyStatus.BasicWarranty, agent.DataStore.Load().Warranty!.Status);
        }
    }
}
