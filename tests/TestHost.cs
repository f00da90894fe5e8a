/*
 * Shared fixtures for the plug-in tests: builders for store data, warranty records and server
 * replies. StartAsync writes a store to a new temporary JSON file and starts the plug-in on an
 * Agent over it, and ServerTests runs the HTTP warranty server for each test. The collection
 * definition puts all classes marked with its name into one xUnit collection, which xUnit runs
 * sequentially.
 */
using System.Text.Json;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.Plugin.Entitlements;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Tests
{
    /// <summary>
    /// The plug-in keeps process-wide statics, so the tests that run it share one collection.
    /// </summary>
    [CollectionDefinition(Name)]
    public class PluginCollection
    {
        public const string Name = "Plugin";
    }

    /// <summary>
    /// Starts the plug-in in the host stand-in over a data file that the test writes.
    /// </summary>
    public static class TestHost
    {
        /// <summary>
        /// The other tests rely on these defaults: tag 7TRX4K2 matches the server's default reply,
        /// Build PROD is the build whose calls fetch, and both feature flags are on.
        /// NewStore(record) gives an empty list, and NewStore(null, …) gives no current record.
        /// </summary>
        public static StoreData NewStore(WarrantyDetails? warranty = null, params WarrantyDetails[] warrantyList) => new()
        {
            Device = new DeviceDetails { ServiceTag = "7TRX4K2" },
            Install = new InstallDetails { Version = "4.2.0", Build = "PROD" },
            SubClientType = "Consumer",
            EndOfLifeRemainingDays = 730,
            Preferences = new() { ["IsElevatedCDataStorePrefKey"] = "false" },
            Warranty = warranty,
            WarrantyList = warrantyList.ToList(),
            FeatureStates = new() { ["TorritixSoftwareSupport"] = true, ["TorritixPrivacyProtectionActionCenter"] = true }
        };

        /// <summary>
        /// Start defaults to two years before expiry, DisplayName is the enum name, and
        /// StatusDescription is Active, which the ActiveDss test changes to Cancelled.
        /// </summary>
        public static WarrantyDetails Record(EWarrantyStatus status, DateTime expiry, string serviceLevelCode = "BSC", DateTime? start = null) => new()
        {
            Status = status,
            StartDate = start ?? expiry.AddYears(-2),
            ExpiryDate = expiry,
            DisplayName = status.ToString(),
            ServiceLevelCode = serviceLevelCode,
            StatusDescription = "Active"
        };

        public static async Task<(Agent Agent, IWarranty Plugin)> StartAsync(StoreData store)
        {
            // A new file name per call keeps stores apart; the store is written with the data
            // store's own JSON options before the Agent opens it.
            string path = Path.Combine(Path.GetTempPath(), $"store-{Guid.NewGuid():N}.json");
            File.WriteAllText(path, JsonSerializer.Serialize(store, CentralDataStore.JsonOptions));
            var agent = new Agent(path);
            // A null plug-in fails the test here instead of in a later call.
            IWarranty? plugin = await Program.StartPluginAsync(agent);
            Assert.NotNull(plugin);
            return (agent, plugin);
        }

        /// <summary>
        /// Writes the server's data: a service tag to its reply, or to an error object.
        /// </summary>
        public static void WriteReplies(string dataPath, Dictionary<string, object> replies) =>
            File.WriteAllText(dataPath, JsonSerializer.Serialize(replies));

        /// <summary>
        /// Builds one DTO under tag 7TRX4K2, whatever key it is stored under. Entitlements whose
        /// code parses, ignoring case, as an EExclusiveEntitlementType are copied as Active
        /// exclusive entries, so Dss is copied and BSC is not.
        /// </summary>
        public static List<WarrantyDto> Reply(string entitlementPresent, params Entitlement[] entitlements) => new()
        {
            new WarrantyDto
            {
                serviceTag = "7TRX4K2",
                entitlementPresent = entitlementPresent,
                entitlements = entitlements.ToList(),
                exclusiveEntitlements = entitlements
                    .Where(e => Enum.TryParse<EExclusiveEntitlementType>(e.serviceLevelCode, true, out _))
                    .Select(e => new ExclusiveEntitlement { startDate = e.startDate, endDate = e.endDate, serviceLevelCode = e.serviceLevelCode, status = "Active" })
                    .ToList()
            }
        };

        /// <summary>
        /// Dates use the "s" format, a sortable date-time with no time zone; displayName repeats
        /// the type.
        /// </summary>
        public static Entitlement Entitlement(string type, DateTime start, DateTime end, string serviceLevelCode = "BSC") => new()
        {
            type = type,
            startDate = start.ToString("s"),
            endDate = end.ToString("s"),
            displayName = type,
            serviceLevelCode = serviceLevelCode,
            statusDescription = "Active"
        };
    }

    /// <summary>
    /// Runs the warranty server stand-in at the URL of endPoints.json for each test, over a data
    /// file that the test writes with WriteReplies.
    /// </summary>
    public abstract class ServerTests : IDisposable
    {
        /// <summary>
        /// Fixed, so reply dates do not depend on the run date; End is two years after Start.
        /// </summary>
        protected static readonly DateTime Start = new(2025, 3, 10);
        protected static readonly DateTime End = new(2027, 3, 10);
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own data file.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), $"warranty-{Guid.NewGuid():N}.json");
        private readonly WarrantyServer.WarrantyServer _server;

        protected ServerTests()
        {
            // The server listens on the URL the plug-in calls, read from the WarrantyRestUrl
            // setting and decrypted with the access provider key.
            string url = new EncryptionDecryption().DecryptString(WarrantyDependencyResolver.Configuration["WarrantyRestUrl"]!, TorritixServerAccessProvider.AccessProviderKey);
            _server = new WarrantyServer.WarrantyServer(url, DataPath);
        }

        /// <summary>
        /// Closing the listener after each test ends its serve loop.
        /// </summary>
        public void Dispose() => _server.Dispose();
    }
}
