/*
 * Starts the plug-in over a stored BasicWarranty record and rewrites the server's reply between
 * forced fetches. It then checks which notices the agent's notification manager recorded and
 * whether the WarrantyChange job is still registered. The HTTP server and its data file come from
 * ServerTests, one per test.
 */
using Torritix.SupportAssist.Client.DomainModel;
using static Torritix.SupportAssist.Client.Tests.TestHost;

namespace Torritix.SupportAssist.Client.Tests
{
    /// <summary>
    /// The WarrantyChange event that the data store raises when a forced fetch changes the
    /// record's status or the list's exclusive entitlements.
    /// </summary>
    [Collection(PluginCollection.Name)]
    public sealed class NotificationTests : ServerTests
    {
        [Fact]
        public async Task BasicWarrantyNowExpired_SendsThePremiumNoticeOnce()
        {
            var basic = Record(EWarrantyStatus.BasicWarranty, End, start: Start);
            var store = NewStore(basic, basic);
            store.EndOfLifeRemainingDays = 90;
            var (agent, plugin) = await StartAsync(store);
            // The reply's only entitlement ended yesterday, so the forced fetch below turns the
            // stored Basic record into Expired, with 90 days left to end of life.
            WriteReplies(DataPath, new() { ["7TRX4K2"] = Reply("true", Entitlement("Expired", Start, DateTime.Today.AddDays(-1))) });

            Assert.Equal(EWarrantyStatus.Expired, (await plugin.GetWarrantyAsync(true)).Status);
            // Going back to Basic is a second status change, but Sent still holds the single
            // premium notice, and WarrantyChange is gone afterwards.
            WriteReplies(DataPath, new() { ["7TRX4K2"] = Reply("true", Entitlement("Basic", Start, End)) });
            await plugin.GetWarrantyAsync(true);

            Assert.Equal(new[] { ENotificationName.TorritixPremiumPMN }, agent.NotificationManager.Sent);
            Assert.False(agent.Scheduler.IsRegistered("WarrantyChange"));
        }

        [Theory]
        [InlineData("Dss", ENotificationName.TorritixSoftwareSupportPMN)]
        [InlineData("AddInBasicHardwareCoverage", ENotificationName.CriticalDefenceCloudWarrantyRenewal)]
        public async Task NewExclusiveEntitlementOnAnUnchangedRecord_RunsTheListCallAndSendsItsNotice(string serviceLevelCode, ENotificationName notice)
        {
            var basic = Record(EWarrantyStatus.BasicWarranty, End, start: Start);
            var (agent, plugin) = await StartAsync(NewStore(basic, basic));
            // The record stays Basic while a Premium entitlement with the theory's exclusive code
            // is added. The list grows from one entry to two, and only that code's notice is sent.
            WriteReplies(DataPath, new() { ["7TRX4K2"] = Reply("true", Entitlement("Basic", Start, End), Entitlement("Premium", Start, End.AddYears(1), serviceLevelCode)) });

            await plugin.GetWarrantyAsync(true);

            Assert.Equal(2, agent.DataStore.Load().WarrantyList!.Count);
            Assert.Equal(new[] { notice }, agent.NotificationManager.Sent);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task WithTheUIConnected_NoNoticeIsSent(bool withNewDss)
        {
            var basic = Record(EWarrantyStatus.BasicWarranty, End, start: Start);
            var store = NewStore(basic, basic);
            store.EndOfLifeRemainingDays = 90;
            // With the UI connected, the record is still saved as Expired but nothing is sent,
            // with or without a new DSS entry.
            store.IsUIConnected = true;
            var (agent, plugin) = await StartAsync(store);
            var expired = Entitlement("Expired", Start, DateTime.Today.AddDays(-1));
            WriteReplies(DataPath, new() { ["7TRX4K2"] = withNewDss ? Reply("true", expired, Entitlement("Premium", Start, End, "Dss")) : Reply("true", expired) });

            await plugin.GetWarrantyAsync(true);

            Assert.Equal(EWarrantyStatus.Expired, agent.DataStore.Load().Warranty!.Status);
            Assert.Empty(agent.NotificationManager.Sent);
            Assert.False(agent.Scheduler.IsRegistered("WarrantyChange"));
        }
    }
}
