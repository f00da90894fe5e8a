// Stand-in for the SupportAssist client framework: the contracts of the warranty plug-in and
// of the agent's internal plug-ins.
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Enumerations;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// The warranty plug-in as the agent calls it.
    /// </summary>
    public interface IWarranty
    {
        AgentPluginInfo GetAgentPluginInfo();
        void OnStartPlugin();
        void OnStopPlugin();
        Task<EServiceType> GetServiceTypeAsync();
        Task<WarrantyDetails> GetWarrantyAsync(bool isForce = false);
        Task<List<WarrantyDetails>> GetWarrantyListAsync(bool isForce = false);
        Task<CdmSubcription> GetCDMSubscriptionDetailsAsync();
        Task<DateTime> GetLongestWarrantyExpiryDateAsync(WarrantyDetails warrantyDetails = null!, List<WarrantyDetails> warrantyList = null!);
        Task<DssSubscription> GetActiveDSSSubscriptionAsync(List<WarrantyDetails> warrantylist = null!);
        Task<bool> TorritixPremiumServiceVisibilityAsync(string deviceModel, WarrantyDetails warranty = null!);
        Task<bool> TorritixPrivacyProtectionVisibilityAsync(IPolicyManager policyProcessor, List<WarrantyDetails> warrantyList = null!);
        Task<bool> CheckProSupportPlusUpgradeEligibleAsync(string deviceModel, WarrantyDetails warrantyDetails = null!);
        Task<bool> DSSVisibilityAsync(IPolicyManager policyManager, string systemEOL, WarrantyDetails warranty = null!, List<WarrantyDetails> warrantyLst = null!);
        Task<WarrantyDetails> GetWarrantyDetailsBeforeExpiryAsync();
        Task<bool> IsWarrantyStatusValidAsync();
    }

    /// <summary>
    /// The agent's store of device, install, settings and warranty data.
    /// </summary>
    public interface ICentralDataStore
    {
        Task<WarrantyDetails> GetWarrantyAsync();

        /// <summary>
        /// The stored warranty record, or null when none is stored.
        /// </summary>
        Task<WarrantyDetails?> GetActualWarrantyAsync();

        Task SaveWarrantyAsync(WarrantyDetails warrantyDetails, bool isElevatedFlagUpdateRequired);
        Task<List<WarrantyDetails>> GetWarrantyListAsync();
        Task SaveWarrantyListAsync(List<WarrantyDetails> warrantyList);
        Task<DeviceDetails> GetDeviceDetailsAsync();
        Task<InstallDetails> GetInstallDetailsAsync();
        Task<string> GetSubClientTypeAsync();
        Task<int> GetSystemEndOfLifeRemainingDaysAsync();
        Task<bool> IsUIConnectedAsync();
        Task<string> GetAppSettingsValueAsync(EAppSetting appSetting);
        Task SaveAppSettingValueAsync(EAppSetting appSetting, string value);
        Task<string> GetPreferenceValueAsync(EPreference preference);
    }

    public interface IScheduler
    {
        Task RegisterOrUpdateAsync(SchedulerConfiguration configuration, string jobName, decimal delay, bool runNow = false);
        Task UnRegisterAsync(string jobName);
    }

    public interface INotificationManager
    {
        Task ProcessNotificationAsync(ENotificationName notificationName, string payload);
    }

    public interface IPolicyManager
    {
        Task<bool> GetFeatureStateAsync(EFeatureName featureName, ELaunchContext launchContext);
    }
}
