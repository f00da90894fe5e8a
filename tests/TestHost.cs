using System.Text.Json;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Host;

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
            string path = Path.Combine(Path.GetTempPath(), $"store-{Guid.NewGuid():N}.json");
            File.WriteAllText(path, JsonSerializer.Serialize(store, CentralDataStore.JsonOptions));
            var agent = new Agent(path);
            IWarranty? plugin = await Program.StartPluginAsync(agent);
            Assert.NotNull(plugin);
            return (agent, plugin);
        }
    }
}
