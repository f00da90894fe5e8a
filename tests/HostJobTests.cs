/*
 * Checks the plug-in's read-only queries over stores built with NewStore and started with
 * StartAsync. Entries are dated as day offsets from Today, so each test pins a boundary or
 * ordering rule with concrete numbers. Several tests then load, edit and save the store and query
 * again, which shows that each call reads the saved store. Queries given an explicit record or
 * list use that argument instead of the store.
 */
using Torritix.Client.Framework.Common.Enumerations;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Utilities;
using static Torritix.SupportAssist.Client.Tests.TestHost;

namespace Torritix.SupportAssist.Client.Tests
{
    /// <summary>
    /// The jobs that read the data store only, run through the plug-in as the host starts it.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public class HostJobTests
    {
        /// <summary>
        /// Read once, and every expiry below is an offset from this midnight value, so the tests
        /// hold on any run date.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        [Fact]
        public async Task LoadAndStart_RegistersRetryWarrantyOnlyWithoutAnActualWarranty()
        {
            // With no current record in the store, starting registers both the RetryWarranty job
            // and the WarrantyChange job.
            var (agent, plugin) = await StartAsync(NewStore());
            var info = plugin.GetAgentPluginInfo();

            Assert.Equal("Warranty Plugin", info.PluginName);
            Assert.Equal(new Guid("fbe3f4b8-4ca0-45ee-bfc4-042defafa9cc"), info.PluginGuid);
            Assert.Equal(EServiceType.WarrantyPlugIn, await plugin.GetServiceTypeAsync());
            Assert.True(agent.Scheduler.IsRegistered("RetryWarranty"));
            Assert.True(agent.Scheduler.IsRegistered("WarrantyChange"));

            // A fresh agent whose store holds a BasicWarranty record 100 days from expiry; with
            // that record present, RetryWarranty must not be registered.
            var (stored, _) = await StartAsync(NewStore(Record(EWarrantyStatus.BasicWarranty, Today.AddDays(100))));
            Assert.False(stored.Scheduler.IsRegistered("RetryWarranty"));
        }

        [Fact]
        public async Task LongestExpiry_LeavesOutExclusiveAndUnknownEntriesAndPrefersTheRecordOnATie()
        {
            var record = Record(EWarrantyStatus.BasicWarranty, Today.AddDays(100));
            // Worked case: the Premium entry at +900 carries the exclusive-type DSS code and the
            // UnknownWarranty entry at +1000 is skipped. That makes ProSupport's +400 the longest
            // expiry, not +1000. The record is also the list's first entry.
            var (_, plugin) = await StartAsync(NewStore(record,
                record,
                Record(EWarrantyStatus.ProSupport, Today.AddDays(400), "PS"),
                Record(EWarrantyStatus.Premium, Today.AddDays(900), "DSS"),
                Record(EWarrantyStatus.UnknownWarranty, Today.AddDays(1000), "XX")));

            Assert.Equal(Today.AddDays(400), await plugin.GetLongestWarrantyExpiryDateAsync());
            // The list entry ends five hours after the record on the same day, yet the record's
            // +100 comes back, so a same-day expiry counts as a tie and the record wins it.
            Assert.Equal(Today.AddDays(100), await plugin.GetLongestWarrantyExpiryDateAsync(record, new() { Record(EWarrantyStatus.ProSupport, Today.AddDays(100).AddHours(5), "PS") }));
            // With an UnknownWarranty record passed in, its own expiry five days ago is returned
            // even though the list has a ProSupport entry 400 days out.
            Assert.Equal(Today.AddDays(-5), await plugin.GetLongestWarrantyExpiryDateAsync(Record(EWarrantyStatus.UnknownWarranty, Today.AddDays(-5)), new() { Record(EWarrantyStatus.ProSupport, Today.AddDays(400), "PS") }));
        }

        [Fact]
        public async Task ActiveDss_IsTheActiveUnexpiredDssEntry()
        {
            // The code is all lower case and this entry is still the one returned, so the DSS
            // match does not depend on case.
            var dss = Record(EWarrantyStatus.Premium, Today.AddDays(300), "dss");
            var (_, plugin) = await StartAsync(NewStore(null, Record(EWarrantyStatus.BasicWarranty, Today.AddDays(50)), dss));

            var subscription = await plugin.GetActiveDSSSubscriptionAsync();

            Assert.NotNull(subscription);
            Assert.Equal(Today.AddDays(300), subscription.EndDate);
            Assert.Equal("Premium", subscription.Status);
            Assert.Null(await plugin.GetActiveDSSSubscriptionAsync(new() { Record(EWarrantyStatus.Premium, Today.AddDays(-1), "Dss") }));
            // StartAsync already serialized the store, so this edits only the object. Passed as
            // the list below, an unexpired entry that is no longer Active yields no subscription.
            dss.StatusDescription = "Cancelled";
            Assert.Null(await plugin.GetActiveDSSSubscriptionAsync(new() { dss }));
        }

        [Fact]
        public async Task Cdm_IsTheCoverageEntryActiveToday()
        {
            // Both entries share the coverage code, but only the second spans today (it started
            // five days ago and ends in 200). Its dates come back, not those of the entry that
            // ended ten days ago.
            var (_, plugin) = await StartAsync(NewStore(null,
                Record(EWarrantyStatus.Premium, Today.AddDays(-10), "AddInBasicHardwareCoverage"),
                Record(EWarrantyStatus.Premium, Today.AddDays(200), "AddInBasicHardwareCoverage", Today.AddDays(-5))));

            var cdm = await plugin.GetCDMSubscriptionDetailsAsync();

            Assert.Equal(Today.AddDays(200), cdm.EndDate);
            Assert.Equal(Today.AddDays(-5), cdm.StartDate);
            Assert.Equal("Premium", cdm.Status);
        }

        [Fact]
        public async Task BeforeExpiry_TakesTheLatestExpiredEntryAndOnATieExpiredBeforeParts()
        {
            // Worked case: None at −3 and the DSS entry at −5 are later but are not chosen,
            // BasicWarranty at −50 is older, and ProSupport at +30 has not expired. That leaves
            // Parts and Expired tied at −10, and Expired is expected.
            var (agent, plugin) = await StartAsync(NewStore(null,
                Record(EWarrantyStatus.Parts, Today.AddDays(-10), "PRT"),
                Record(EWarrantyStatus.Expired, Today.AddDays(-10), "EXP"),
                Record(EWarrantyStatus.BasicWarranty, Today.AddDays(-50)),
                Record(EWarrantyStatus.Premium, Today.AddDays(-5), "Dss"),
                Record(EWarrantyStatus.None, Today.AddDays(-3), "NON"),
                Record(EWarrantyStatus.ProSupport, Today.AddDays(30), "PS")));

            var warranty = await plugin.GetWarrantyDetailsBeforeExpiryAsync();

            Assert.Equal(EWarrantyStatus.Expired, warranty.Status);
            Assert.Equal(Today.AddDays(-10), warranty.ExpiryDate);
            var store = agent.DataStore.Load();
            store.WarrantyList!.RemoveAll(w => w.Status == EWarrantyStatus.Expired);
            agent.DataStore.Save(store);
            Assert.Equal(EWarrantyStatus.Parts, (await plugin.GetWarrantyDetailsBeforeExpiryAsync()).Status);
        }

        [Fact]
        public async Task ValidStatus_IsFalseForUnknownAndPendingRecords()
        {
            // A Pending record is invalid, an Expired one that ended 100 days ago is valid, and a
            // missing record is invalid, so validity follows the status rather than the date.
            var (agent, plugin) = await StartAsync(NewStore(Record(EWarrantyStatus.Pending, Today.AddDays(100))));

            Assert.False(await plugin.IsWarrantyStatusValidAsync());
            var store = agent.DataStore.Load();
            store.Warranty = Record(EWarrantyStatus.Expired, Today.AddDays(-100));
            agent.DataStore.Save(store);
            Assert.True(await plugin.IsWarrantyStatusValidAsync());
            store.Warranty = null;
            agent.DataStore.Save(store);
            Assert.False(await plugin.IsWarrantyStatusValidAsync());
        }

        [Fact]
        public async Task PremiumTile_ShowsForConsumerBasicOrARecentExpiredWarranty()
        {
            var store = NewStore(Record(EWarrantyStatus.BasicWarranty, Today.AddDays(100)), Record(EWarrantyStatus.Parts, Today.AddDays(-20), "PRT"));
            store.EndOfLifeRemainingDays = 30;
            var (agent, plugin) = await StartAsync(store);

            Assert.True(await plugin.TorritixPremiumServiceVisibilityAsync("Lumen 15 3520"));
            Assert.False(await plugin.TorritixPremiumServiceVisibilityAsync("Bastion 7440"));
            // A record passed in replaces the stored one. For the second model, a None record that
            // expired 20 days ago shows the tile; for the first model, an Expired record of the
            // same age hides it.
            Assert.True(await plugin.TorritixPremiumServiceVisibilityAsync("Bastion 7440", Record(EWarrantyStatus.None, Today.AddDays(-20))));
            Assert.False(await plugin.TorritixPremiumServiceVisibilityAsync("Lumen 15 3520", Record(EWarrantyStatus.Expired, Today.AddDays(-20))));
            // At 29 remaining days, the call that passed at 30 returns false.
            store.EndOfLifeRemainingDays = 29;
            agent.DataStore.Save(store);
            Assert.False(await plugin.TorritixPremiumServiceVisibilityAsync("Lumen 15 3520"));
        }

        [Fact]
        public async Task ProSupportPlusUpgrade_ShowsForCommercialBasicWithMoreThan30Days()
        {
            var store = NewStore(Record(EWarrantyStatus.BasicWarranty, Today.AddDays(100)), Record(EWarrantyStatus.LaborOnlyExpired, Today.AddDays(-20), "LAB"));
            // 31 days passes and the 30 saved below fails, so this check needs more than 30 days,
            // whereas the premium tile accepted 30.
            store.EndOfLifeRemainingDays = 31;
            var (agent, plugin) = await StartAsync(store);

            Assert.True(await plugin.CheckProSupportPlusUpgradeEligibleAsync("Bastion 7440"));
            Assert.False(await plugin.CheckProSupportPlusUpgradeEligibleAsync("Lumen 15 3520"));
            Assert.True(await plugin.CheckProSupportPlusUpgradeEligibleAsync("Lumen 15 3520", Record(EWarrantyStatus.Orphan, Today.AddDays(-20))));
            store.EndOfLifeRemainingDays = 30;
            agent.DataStore.Save(store);
            Assert.False(await plugin.CheckProSupportPlusUpgradeEligibleAsync("Bastion 7440"));
        }

        [Fact]
        public async Task PrivacyTile_ShowsWithinTheWindowFromTheEarliestStartWhileTheFeatureIsOn()
        {
            // Started 2890 days ago, this entry alone shows the tile, and adding one that started
            // a day earlier hides it, so the window boundary lies between those two starts.
            var recent = Record(EWarrantyStatus.BasicWarranty, Today.AddDays(100), start: Today.AddDays(-2890));
            var (agent, plugin) = await StartAsync(NewStore(null, recent));

            Assert.True(await plugin.TorritixPrivacyProtectionVisibilityAsync(agent.PolicyManager));
            Assert.False(await plugin.TorritixPrivacyProtectionVisibilityAsync(agent.PolicyManager, new() { recent, Record(EWarrantyStatus.Expired, Today, start: Today.AddDays(-2891)) }));
            Assert.False(await plugin.TorritixPrivacyProtectionVisibilityAsync(agent.PolicyManager, new()));
            var store = agent.DataStore.Load();
            // Switching the feature flag off in the saved store hides the tile for the same data.
            store.FeatureStates["TorritixPrivacyProtectionActionCenter"] = false;
            agent.DataStore.Save(store);
            Assert.False(await plugin.TorritixPrivacyProtectionVisibilityAsync(agent.PolicyManager));
        }

        [Fact]
        public async Task DssTile_ShowsNearEndOfLifeForAnExpiredWarrantyWithoutActiveDss()
        {
            var expired = Record(EWarrantyStatus.Expired, Today.AddDays(-30), start: Today.AddDays(-1000));
            var (agent, plugin) = await StartAsync(NewStore(expired, expired));
            // End of life is given as the string of a Unix timestamp ten days ahead; in the next
            // call, 100 days ahead hides the tile.
            string nearEndOfLife = DateTime.Now.AddDays(10).ToUnixTimeStamp().ToString();

            Assert.True(await plugin.DSSVisibilityAsync(agent.PolicyManager, nearEndOfLife));
            Assert.False(await plugin.DSSVisibilityAsync(agent.PolicyManager, DateTime.Now.AddDays(100).ToUnixTimeStamp().ToString()));
            Assert.False(await plugin.DSSVisibilityAsync(agent.PolicyManager, nearEndOfLife, Record(EWarrantyStatus.BasicWarranty, Today.AddDays(30))));
            // With a null record, the list passed in decides, and its active DSS entry hides the
            // tile.
            Assert.False(await plugin.DSSVisibilityAsync(agent.PolicyManager, nearEndOfLife, null!, new() { expired, Record(EWarrantyStatus.Premium, Today.AddDays(30), "Dss") }));
            // With an empty end-of-life string, the record's age past expiry decides: an Orphan
            // record 549 days expired shows the tile, and one 500 days expired does not.
            Assert.True(await plugin.DSSVisibilityAsync(agent.PolicyManager, string.Empty, Record(EWarrantyStatus.Orphan, Today.AddDays(-549))));
            Assert.False(await plugin.DSSVisibilityAsync(agent.PolicyManager, string.Empty, Record(EWarrantyStatus.Orphan, Today.AddDays(-500))));
        }
    }
}
