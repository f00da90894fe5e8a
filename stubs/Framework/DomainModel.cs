// Stand-in for the SupportAssist client framework: the domain model shared by the agent and
// its plug-ins.

namespace Torritix.SupportAssist.Client.DomainModel
{
    #region Enumerations

    public enum EWarrantyStatus
    {
        UnknownWarranty,
        BasicWarranty,
        Premium,
        PremiumPlus,
        ProSupport,
        ProSupportPlus,
        ProManage,
        Expired,
        ExpiredPlus,
        LaborOnlyExpired,
        Parts,
        ROEnterprise,
        None,
        Orphan,
        DeviceInfoNotAvailable,
        Duplicate,
        OniDevice,
        Pending,
        ProductOutOfScope,
        Rejected,
        UnregisteredSystem
    }

    public enum EExclusiveEntitlementType
    {
        Dss,
        AddInBasicHardwareCoverage
    }

    /// <summary>
    /// The install's environment; only SIT, UAT and PROD have server keys.
    /// </summary>
    public enum EEnvironmentType
    {
        DEV,
        SIT,
        UAT,
        PROD
    }

    public enum EAppSetting
    {
        WarrantyCallTimeStamp
    }

    public enum EPreference
    {
        IsElevatedCDataStorePrefKey
    }

    public enum ECentralDataStoreEvents
    {
        WarrantyChange
    }

    public enum ENotificationName
    {
        TorritixPremiumPMN,
        TorritixSoftwareSupportPMN,
        CriticalDefenceCloudWarrantyRenewal
    }

    public enum EFeatureName
    {
        TorritixSoftwareSupport,
        TorritixPrivacyProtectionActionCenter
    }

    public enum ELaunchContext
    {
        Tray
    }

    public enum PrimaryTriggerCondition
    {
        EveryDay,
        OnEventLog
    }

    #endregion

    #region Models

    public class WarrantyDetails
    {
        public EWarrantyStatus Status { get; set; }
        public string? StatusCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string? DisplayName { get; set; }
        public bool SubscriptionEnabled { get; set; }
        public string? BUId { get; set; }
        public string? RegionId { get; set; }
        public string? ServiceLevelCode { get; set; }
        public string? StatusDescription { get; set; }
        public string? ServiceDescription { get; set; }
        public bool IsElevated { get; set; }
        public List<ExclusiveEntitlementDetails>? ExclusiveEntitlements { get; set; }
    }

    public class ExclusiveEntitlementDetails
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string? DisplayName { get; set; }
        public string? ServiceLevelCode { get; set; }
        public string? Status { get; set; }
        public string? serviceDescription { get; set; }
    }

    public class DeviceDetails
    {
        public string? ServiceTag { get; set; }
    }

    public class InstallDetails
    {
        public string? Version { get; set; }

        /// <summary>
        /// The environment name: SIT, UAT or PROD.
        /// </summary>
        public string? Build { get; set; }
    }

    public class CdmSubcription
    {
        public string? DisplayName { get; set; }
        public string? ServiceLevelCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string? Status { get; set; }
    }

    public class DssSubscription
    {
        public string? DisplayName { get; set; }
        public string? ServiceLevelCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>
    /// The tag of the WarrantyChange event: either the exclusive entitlements changed, with the
    /// new list, or the record's status changed, with the old status's name and the new record.
    /// </summary>
    public class WarrantyChangeDetails
    {
        public bool IsExclusiveEntitlementChanged { get; set; }
        public List<WarrantyDetails>? NewWarrantyList { get; set; }
        public string? ExistingWarrantyStatus { get; set; }
        public WarrantyDetails? NewWarranty { get; set; }
    }

    public class SchedulerConfiguration
    {
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }
        public int TimeIntervalInMinutes { get; set; }
        public int EventId { get; set; }
        public string? EventSource { get; set; }
    }

    public static class ApplicationConstants
    {
        /// <summary>
        /// The day the privacy protection offer started.
        /// </summary>
        public static readonly DateTime TorritixPrivacyProtectOfferLaunchDate = new(2018, 1, 15);
    }

    #endregion
}
