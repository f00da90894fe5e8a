// Stand-in for the SupportAssist agent's central data store, kept in one JSON file: each call
// reads the file and each save writes it back.
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Host
{
    /// <summary>
    /// The content of the data file; enums are written by name.
    /// </summary>
    public class StoreData
    {
        public DeviceDetails Device { get; set; } = new();
        public InstallDetails Install { get; set; } = new();
        public string SubClientType { get; set; } = string.Empty;
        public int EndOfLifeRemainingDays { get; set; }
        public bool IsUIConnected { get; set; }
        public Dictionary<string, string> Preferences { get; set; } = new();
        public Dictionary<string, string> AppSettings { get; set; } = new();
        public WarrantyDetails? Warranty { get; set; }
        public List<WarrantyDetails>? WarrantyList { get; set; }
        public Dictionary<string, bool> FeatureStates { get; set; } = new();
    }

    public class CentralDataStore(string path, Scheduler scheduler) : ICentralDataStore
    {
        #region Members

        public static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        private static readonly string WarrantyChange = ECentralDataStoreEvents.WarrantyChange.ToString();

        #endregion

        #region Public Methods

        public StoreData Load() => JsonSerializer.Deserialize<StoreData>(File.ReadAllText(path), JsonOptions)!;

        public void Save(StoreData data) => File.WriteAllText(path, JsonSerializer.Serialize(data, JsonOptions));

        /// <summary>
        /// The stored record, or a new one (UnknownWarranty) when none is stored.
        /// </summary>
        public Task<WarrantyDetails> GetWarrantyAsync() => Task.FromResult(Load().Warranty ?? new WarrantyDetails());

        public Task<WarrantyDetails?> GetActualWarrantyAsync() => Task.FromResult(Load().Warranty);

        /// <summary>
        /// Stores the record stamped with the time of saving; a stored record of another status
        /// fires WarrantyChange with the old status's name.
        /// </summary>
        public Task SaveWarrantyAsync(WarrantyDetails warrantyDetails, bool isElevatedFlagUpdateRequired)
        {
            StoreData data = Load();
            WarrantyDetails? existing = data.Warranty;
            warrantyDetails.ModifiedDate = DateTime.Now;
            data.Warranty = warrantyDetails;
            Save(data);
            if (existing != null && existing.Status != warrantyDetails.Status)
            {
                scheduler.Fire(WarrantyChange, new WarrantyChangeDetails { ExistingWarrantyStatus = existing.Status.ToString(), NewWarranty = warrantyDetails });
            }
            return Task.CompletedTask;
        }

        public Task<List<WarrantyDetails>> GetWarrantyListAsync() => Task.FromResult(Load().WarrantyList ?? new List<WarrantyDetails>());

        /// <summary>
        /// Stores the list; a change of its exclusive entries fires WarrantyChange with the new
        /// list.
        /// </summary>
        public Task SaveWarrantyListAsync(List<WarrantyDetails> warrantyList)
        {
            StoreData data = Load();
            bool isExclusiveEntitlementChanged = !ExclusiveEntries(data.WarrantyList).SetEquals(ExclusiveEntries(warrantyList));
            data.WarrantyList = warrantyList;
            Save(data);
            if (isExclusiveEntitlementChanged)
            {
                scheduler.Fire(WarrantyChange, new WarrantyChangeDetails { IsExclusiveEntitlementChanged = true, NewWarrantyList = warrantyList });
            }
            return Task.CompletedTask;
        }

        public Task<DeviceDetails> GetDeviceDetailsAsync() => Task.FromResult(Load().Device);

        public Task<InstallDetails> GetInstallDetailsAsync() => Task.FromResult(Load().Install);

        public Task<string> GetSubClientTypeAsync() => Task.FromResult(Load().SubClientType);

        public Task<int> GetSystemEndOfLifeRemainingDaysAsync() => Task.FromResult(Load().EndOfLifeRemainingDays);

        public Task<bool> IsUIConnectedAsync() => Task.FromResult(Load().IsUIConnected);

        public Task<string> GetAppSettingsValueAsync(EAppSetting appSetting) =>
            Task.FromResult(Load().AppSettings.GetValueOrDefault(appSetting.ToString(), string.Empty));

        public Task SaveAppSettingValueAsync(EAppSetting appSetting, string value)
        {
            StoreData data = Load();
            data.AppSettings[appSetting.ToString()] = value;
            Save(data);
            return Task.CompletedTask;
        }

        public Task<string> GetPreferenceValueAsync(EPreference preference) =>
            Task.FromResult(Load().Preferences.GetValueOrDefault(preference.ToString(), string.Empty));

        #endregion

        #region Private Methods

        /// <summary>
        /// The entries whose service level code names an exclusive entitlement type, with their
        /// dates.
        /// </summary>
        private static HashSet<string> ExclusiveEntries(List<WarrantyDetails>? warrantyList) =>
            (warrantyList ?? new List<WarrantyDetails>())
                .Where(w => Enum.GetNames<EExclusiveEntitlementType>().Contains(w.ServiceLevelCode, StringComparer.OrdinalIgnoreCase))
                .Select(w => $"{w.ServiceLevelCode!.ToLowerInvariant()}|{w.StartDate:O}|{w.ExpiryDate:O}")
                .ToHashSet();

        #endregion
    }
}
