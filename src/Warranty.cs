/*
 * Fetches the device's warranty records from a REST endpoint, keeps them in the central data
 * store, and derives subscription details and tile visibility flags from the stored data.
 * OnStartPlugin runs OnWarrantyPluginStart on a background task. That method fills the service
 * fields, decrypts the endpoint URL and registers a daily retry job and a handler for event-log
 * changes; until it finishes, those fields are null. GetWarrantyAsync refreshes the main record.
 * It may then force GetWarrantyListAsync to refresh the list, and the two are guarded by separate
 * static semaphores. A shared app-setting timestamp limits unforced server calls to one per 24
 * hours.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Enumerations;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Microsoft.Extensions.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Torritix.SupportAssist.Client.RestFramework;
using System.Runtime.Versioning;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    /// <summary>
    /// The attributes register the class as a plugin that publishes IWarranty, runs only on Windows
    /// and requires two other plugins by id at version 1.0.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(IWarranty))]
    [SupportedOSPlatform("windows")]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = "1.0")]
    [PluginRequires(Id = "{07102f67-1231-47ea-81d1-e954ae73a8f9}", Version = "1.0")]
    public class Warranty : IWarranty
    {

        #region Private Fields

        /// <summary>
        /// Set once in OnWarrantyPluginStart from a decrypted configuration value. Both REST calls
        /// build on it by appending "?serviceTag=", and CanProceedWarranty checks its domain before
        /// any call.
        /// </summary>
        private string _warrantyRestUrl;
        /// <summary>
        /// Supplies the API keys used by GetHeaderDetails and the key used to decrypt the URL; null
        /// until startup finishes.
        /// </summary>
        private IWarrantyKeyProvider _warrantyKeyProvider;
        /// <summary>
        /// Resolved from the dependency container at startup; GetWarrantyResponse and
        /// GetWarrantyListAsync both use it synchronously.
        /// </summary>
        private IRestClient _restClient;
        /// <summary>
        /// Every DataStore, Schedular and NotificationManager access goes through this resolver, so
        /// none of them work before OnWarrantyPluginStart assigns it.
        /// </summary>
        private IPluginResolver _pluginResolver;
        private ICertificateUtility _certificateUtility;
        /// <summary>
        /// Static with a count of 1, so all instances share one list refresh at a time; a separate
        /// semaphore lets GetWarrantyAsync, which holds the details lock, call GetWarrantyListAsync
        /// without waiting on itself.
        /// </summary>
        private static readonly SemaphoreSlim _warrantyListLocker = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes whole calls to GetWarrantyAsync across every instance, including the store
        /// reads, the server call and the save.
        /// </summary>
        private static readonly SemaphoreSlim _warrantyDetailsLocker = new SemaphoreSlim(1, 1);
        private readonly ILogger _logger = LogManager.GetLogger(typeof(Warranty));
        /// <summary>
        /// Passed to the plugin resolver for each service lookup and used to register the scheduler
        /// event handlers.
        /// </summary>
        private readonly IAgent _agent;
        private const string PluginName = "Warranty Plugin";
        private const string PluginVersion = "1.0";
        /// <summary>
        /// Must parse as a Guid, because GetAgentPluginInfo calls new Guid on it and a bad value
        /// would throw there.
        /// </summary>
        private const string PluginId = "{fbe3f4b8-4ca0-45ee-bfc4-042defafa9cc}";
        private const string PluginDesc = "SupportAssistWarranty Plugin to get warranty Details";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://torritix.example";
        private const string PublisherSupport = "SupportAssist Client";

        #endregion Private Fields

        #region public Properties

        /// <summary>
        /// Each access runs a new resolver lookup rather than caching, and the as-cast yields null
        /// if the resolver returns an object of another type.
        /// </summary>
        public ICentralDataStore DataStore => _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
        public IScheduler Schedular => _pluginResolver.GetInternalPlugin(_agent, typeof(IScheduler)) as IScheduler;
        public INotificationManager NotificationManager => _pluginResolver.GetInternalPlugin(_agent, typeof(INotificationManager)) as INotificationManager;

        #endregion public Properties

        #region "Constructor"
        /// <summary>
        /// Stores only the agent; every other dependency is wired later in OnWarrantyPluginStart.
        /// </summary>
        public Warranty(IAgent agent)
        {
            _agent = agent;
        }


        #endregion "Constructor"

        #region "PluginDetails"

        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Built from the constants on each call; PluginApiVersion reuses PluginVersion and the
            // plugin is always reported as enabled.
            AgentPluginInfo pluginInfo = new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true,
            };
            return pluginInfo;
        }

        #endregion "PluginDetails"


        #region "PluginRelatedOperations"
        /// <summary>
        /// Returns at once and does not await the task; OnWarrantyPluginStart catches its own
        /// exceptions, so a failed start shows up only in the log.
        /// </summary>
        public void OnStartPlugin() => Task.Run(() => OnWarrantyPluginStart());
        public void OnStopPlugin() => _logger.Info("Warranty Plugin Stopped");
        #endregion "PluginRelatedOperations"

        #region "PluginExecutionRelatedOperations"
        public Task<EServiceType> GetServiceTypeAsync()
        {
            // A fixed value, wrapped in a thread-pool task to fit the asynchronous interface.
            return Task.Run(() => EServiceType.WarrantyPlugIn);
        }

        #endregion PluginExecutionRelatedOperations

        #region "WarrantyDataUpdate"

        /// <summary>
        /// To Get Warranty details of System
        /// </summary>
        /// <param name="isForce"></param>
        /// <returns></returns>

        public async Task<WarrantyDetails> GetWarrantyAsync(bool isForce = false)
        {
            // Starts as an empty object so that a failure before the store read still returns a
            // non-null record.
            WarrantyDetails existingWarranty = new WarrantyDetails();
            try
            {
                // Taken inside the try so that the finally block releases it on every exit,
                // including the early returns below.
                await _warrantyDetailsLocker.WaitAsync();
                // The cached record is read first because it is the result whenever the
                // preconditions fail, the call is throttled or an error occurs.
                existingWarranty = await DataStore.GetWarrantyAsync();
                DeviceDetails deviceDetails = await DataStore.GetDeviceDetailsAsync();
                // CanProceedWarranty rejects an unapproved URL domain or a missing service tag;
                // either way no server call is made and the cached record is returned.
                if (!CanProceedWarranty(deviceDetails))
                {
                    return existingWarranty;
                }
                List<WarrantyDetails> response;
                WarrantyDetails warrantyDetails;
                // A forced call skips both IsWarrantyVerificationRequired and the 24-hour
                // throttle.
                if (isForce)
                {
                    // Only the first returned record is used here; GetWarrantyResponse has already
                    // attached the exclusive entitlements to it.
                    response = GetWarrantyResponse(deviceDetails);
                    _logger.Info("Warranty call from server completed with status : " + response?.FirstOrDefault()?.Status);
                    warrantyDetails = response?.FirstOrDefault();
                    // Saved even when the server returned nothing usable, so an empty reply still
                    // starts a new 24-hour window; an exception from the call skips this save.
                    await DataStore.SaveAppSettingValueAsync(EAppSetting.WarrantyCallTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString());
                }
                else
                {
                    // A recheck is needed when the cached record is null or unknown, expired with
                    // a past expiry date, or last modified more than 24 hours ago.
                    if (IsWarrantyVerificationRequired(existingWarranty))
                    {
                        // The stored value is a Unix timestamp written by either fetch method, so
                        // a list fetch also resets this throttle.
                        var warrantyLastCallTime = await DataStore.GetAppSettingsValueAsync(EAppSetting.WarrantyCallTimeStamp);
                        if (!string.IsNullOrWhiteSpace(warrantyLastCallTime))
                        {
                            // A non-numeric stored value makes Convert.ToInt64 throw, and the
                            // general catch then returns the cached record.
                            var warrantyLastCallDateTime = Convert.ToInt64(warrantyLastCallTime).ConvertToSystemDateTimeFromUnixTimeStamp();
                            // Example: last call stored at 10:00 and now 20:00 the same day; 10:00
                            // plus 24 hours is still later than now, so the cached record is
                            // returned with no server call.
                            if (warrantyLastCallDateTime.AddHours(24) > DateTime.Now)
                                return existingWarranty;
                        }

                        // Reached when there is no stored timestamp or the last call is at least
                        // 24 hours old.
                        response = GetWarrantyResponse(deviceDetails);
                        _logger.Info("Warranty call from server completed with status : " + response?.FirstOrDefault()?.Status);
                        warrantyDetails = response?.FirstOrDefault();
                        await DataStore.SaveAppSettingValueAsync(EAppSetting.WarrantyCallTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString());
                    }
                    else
                    {
                        // The cached record still passes through GetWarrantyInternalAsync, which
                        // may refresh the list, sync IsElevated and save it again.
                        warrantyDetails = existingWarranty;
                    }
                }

                // GetWarrantyInternalAsync falls back to existingWarranty when the server gave no
                // record, so a null reply does not wipe out the cached one.
                warrantyDetails = await GetWarrantyInternalAsync(warrantyDetails, existingWarranty);

                return warrantyDetails;
            }
            catch (WebException ex)
            {
                // SetWarrantyErrorStatus returns "0" unless a 500 reply carries one of two codes;
                // only those codes are written, and only onto the returned object, since no save
                // follows.
                string statusCode = SetWarrantyErrorStatus(ex);
                if (statusCode != "0")
                    existingWarranty.StatusCode = statusCode;
                _logger.Error("Web Exception occurred while getting warranty: " + ex.Message + ",  Server response: " + ex.Response + " with error code: "+statusCode);

            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while getting warranty: " + ex.Message);
            }
            finally
            {
                _warrantyDetailsLocker.Release();
            }
            // Reached after either catch; the caller gets the cached record, possibly with a
            // status code set.
            return existingWarranty;
        }

        /// <summary>
        /// To Get Warranty List
        /// </summary>
        /// <param name="isForce"></param>
        /// <returns></returns>

        public async Task<List<WarrantyDetails>> GetWarrantyListAsync(bool isForce = false)
        {
            // A non-null default, so a failure before the store read returns an empty list instead
            // of null.
            List<WarrantyDetails> response = new List<WarrantyDetails>();
            try
            {
                await _warrantyListLocker.WaitAsync();
                
                #region  // Reading Service Tag and calling Rest Client and Loading the response object with the result

                // The cached list is the result unless a refetch is forced or the cache is empty.
                response = await DataStore.GetWarrantyListAsync();
                DeviceDetails deviceDetails = await DataStore.GetDeviceDetailsAsync();
                if (!CanProceedWarranty(deviceDetails))
                {
                    return response;
                }

                // Unlike GetWarrantyResponse, this URL carries no timestamp parameter.
                string endpointURL = _warrantyRestUrl + "?serviceTag=" + deviceDetails.ServiceTag;
                Dictionary<string, string> header = GetHeaderDetails();
                // These store reads block on their tasks; a null install record would throw on
                // installDetails.Version and end in the general catch.
                var installDetails = DataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // The device id sent to the server is the service tag, read again from the store.
                var deviceId = DataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ServiceTag;
                var subClientType = DataStore.GetSubClientTypeAsync().GetAsyncResult();
                var queryStringParams = new Dictionary<string, string> { { "ClientVersion", installDetails.Version }, { "SubClientType", subClientType.ToString() }, { "DeviceID", deviceId } };

                // Example: a cached list of three entries with isForce false returns those three
                // with no server call; a null or empty cache always calls the server.
                if (isForce || response == null || response.Count == 0)
                {
                    _logger.Info("Calling server for Warranty List");
                    var warrantyResponse = _restClient.GetResponse<List<WarrantyDto>>(endpointURL, header, queryStringParams, out var errorMessage);
                    // GetWarrantyFilter gives an empty list unless the first element reports
                    // entitlementPresent as "true".
                    response = GetWarrantyFilter(warrantyResponse);

                    // Written after every server call, successful or not, and shared with
                    // GetWarrantyAsync's 24-hour throttle.
                    await DataStore.SaveAppSettingValueAsync(EAppSetting.WarrantyCallTimeStamp, DateTime.Now.ToUnixTimeStamp().ToString());

                    // An empty result is not saved, so the old list stays in the store, yet this
                    // call still returns the empty list.
                    if (response != null && response.Count > 0)
                    {
                        await DataStore.SaveWarrantyListAsync(response);
                    }
                }
                #endregion
            }
            catch (WebException ex)
            {
                string statusCode = SetWarrantyErrorStatus(ex);
                if (statusCode != "0")
                {
                    // The status code is written onto the first cached entry only; with an empty
                    // or missing list it is dropped and only logged.
                    var firstWarranty = response?.FirstOrDefault();
                    if (firstWarranty != null)
                        firstWarranty.StatusCode = statusCode;
                }
                _logger.Error($"Web Exception occurred while getting warranty: {ex.Message},  Server response: {ex.Response} with error code: {statusCode}");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while getting warranty: " + ex.Message);
            }
            finally
            {
                _warrantyListLocker.Release();
            }

            // Returning Response
            return response;
        }
        

        /// <summary>
        /// To Get CDM Subscription Details
        /// </summary>
        /// <returns></returns>
        public Task<CdmSubcription> GetCDMSubscriptionDetailsAsync()
        {
            // The synchronous helper runs on the thread pool; its result is never null, only empty
            // when no matching entitlement is found.
            return Task.Run(() => GetCdmSubscriptionDetails());
        }
        
        /// <summary>
        /// To Get Longest Warranty Expiry Data
        /// </summary>
        /// <param name="warrantyDetails"></param>
        /// <param name="warrantyList"></param>
        /// <returns></returns>
        public async Task<DateTime> GetLongestWarrantyExpiryDateAsync(
            WarrantyDetails warrantyDetails = null,
            List<WarrantyDetails> warrantyList = null
            )
        {
            try
            {
                // Arguments that are passed replace the store reads; null arguments fall back to
                // the cached data.
                var warranty = warrantyDetails ?? await DataStore.GetWarrantyAsync();
                var warrantyInfo = warrantyList ?? await DataStore.GetWarrantyListAsync();

                // The names of every EExclusiveEntitlementType member, lowercased; entries with
                // these service level codes are kept out of the expiry comparison.
                var exclusiveServiceLevel = Enum.GetNames(typeof(EExclusiveEntitlementType)).Select(x => x.ToLower()).ToList();
                if (exclusiveServiceLevel.Count > 0 && warrantyInfo != null && warrantyInfo.Count > 0)
                {
                    foreach (var exclusiveServiceLevelCode in exclusiveServiceLevel)
                    {
                        // RemoveAll edits the list in place, so a list supplied by the caller
                        // loses these entries too. Codes are matched ignoring case, and null codes
                        // are kept.
                        warrantyInfo.RemoveAll(s => s.ServiceLevelCode != null && s.ServiceLevelCode.Equals(exclusiveServiceLevelCode, StringComparison.CurrentCultureIgnoreCase));
                    }
                }

                // Entries whose status name is UnknownWarranty are also dropped before the latest
                // date is picked.
                warrantyInfo?.RemoveAll(x => x.Status.ToString().Equals("UnknownWarranty", StringComparison.CurrentCultureIgnoreCase));

                // Latest expiry among the remaining entries. When none remain, the main record's
                // expiry is taken, and a null main record then throws into the catch.
                var entitlementExpiryDate = warrantyInfo != null && warrantyInfo.Count > 0 ? warrantyInfo.OrderByDescending(x => x.ExpiryDate).Select(x => x.ExpiryDate).FirstOrDefault() : warranty.ExpiryDate;

                if (warranty != null)
                {
                    // Compared by date only. Example: list latest on day D+10 and record on day D
                    // keeps the list value; a record also on D+10 wins, time part included. An
                    // unknown record always wins.
                    if ((warranty.Status == EWarrantyStatus.UnknownWarranty) || (entitlementExpiryDate.Date <= warranty.ExpiryDate.Date))
                        entitlementExpiryDate = warranty.ExpiryDate;
                }
                else
                    entitlementExpiryDate = DateTime.MinValue;

                return entitlementExpiryDate;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception thrown while checking longest warranty expiry date.. " + ex.Message + " ");
            }
            // Same MinValue as the no-record case, so callers cannot tell an error from missing
            // data.
            return DateTime.MinValue;
        }

        /// <summary>
        /// To Get Active DSS Subscription
        /// </summary>
        /// <param name="warrantylist"></param>
        /// <returns></returns>
        public async Task<DssSubscription> GetActiveDSSSubscriptionAsync(List<WarrantyDetails> warrantylist = null)
        {
            try
            {
                var warrantylistValue = warrantylist ?? await DataStore.GetWarrantyListAsync();
                // Only the first entry whose code matches the Dss name and whose StatusDescription
                // is "Active", both ignoring case, is considered. An entry with a null code or
                // description throws, and the catch returns null.
                var activeDssWarranty = warrantylistValue?.FirstOrDefault(x => x.ServiceLevelCode.Equals(EExclusiveEntitlementType.Dss.ToString(), StringComparison.InvariantCultureIgnoreCase) && x.StatusDescription.Equals("Active", StringComparison.InvariantCultureIgnoreCase));

                // If that first match has already expired, the result is null even when a later
                // Dss entry is still valid.
                if (activeDssWarranty != null && activeDssWarranty.ExpiryDate >= DateTime.Now)
                {
                    _logger.Info("System is entitled for Torritix Software Support.");

                    return new DssSubscription
                    {
                        DisplayName = activeDssWarranty.DisplayName,
                        ServiceLevelCode = activeDssWarranty.ServiceLevelCode,
                        StartDate = activeDssWarranty.StartDate,
                        EndDate = activeDssWarranty.ExpiryDate,
                        Status = activeDssWarranty.Status.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception thrown while checking DSS Subscription.. " + ex.Message + " ");
            }
            // Null means no current, active Dss entitlement, or an error.
            return null;
        }


        /// <summary>
        /// to know the tile visibility of Premium Service tile
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <param name="warranty"></param>
        /// <returns></returns>
        public async Task<bool> TorritixPremiumServiceVisibilityAsync
            (
            string deviceModel,
            WarrantyDetails warranty = null)
        {
            bool isTorritixPremiumServiceTileVisible = false;
            try
            {
                // The most recently expired list record; for None or Orphan devices, its status
                // decides visibility in TorritixPremiumCheck.
                var warrantyData = await GetWarrantyDetailsBeforeExpiryAsync();
                var warrantyDetails = warranty ?? await DataStore.GetWarrantyAsync();
                _logger.Debug("Warranty status" + warrantyDetails.Status.ToString());
                var expiredWarranty = warrantyData?.Status;
                _logger.Debug("Warranty Details BeforeExpiry" + expiredWarranty);
                // A main record that is Expired or LaborOnlyExpired hides the tile outright; a
                // null main record throws above and returns false.
                if (warrantyDetails.Status != EWarrantyStatus.Expired && warrantyDetails.Status != EWarrantyStatus.LaborOnlyExpired)
                {
                    if (warrantyDetails.Status == EWarrantyStatus.UnknownWarranty)
                        isTorritixPremiumServiceTileVisible = false;
                    var systemEndOfLifeRemainingDays = DataStore.GetSystemEndOfLifeRemainingDaysAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    // At least 30 days of remaining end of life is needed. Example: 30 gives 0,
                    // which passes; 29 gives -1, which leaves the tile hidden.
                    // CheckProSupportPlusUpgradeEligibleAsync uses a strict > instead.
                    if ((systemEndOfLifeRemainingDays - 30) >= 0)
                        isTorritixPremiumServiceTileVisible = TorritixPremiumCheck(deviceModel, warrantyDetails.Status, expiredWarranty);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while showing Torritix Premium Service Tile in SA Home Page. Error is:  " + ex.Message);
            }
            return isTorritixPremiumServiceTileVisible;
        }

        /// <summary>
        /// Visible for a consumer device with BasicWarranty, or any device with Parts. For a None
        /// or Orphan device, the last expired record must be consumer BasicWarranty, or Parts or
        /// Expired for any device.
        /// </summary>
        private bool TorritixPremiumCheck(
            string deviceModel,
            EWarrantyStatus? warrantystatus,
            EWarrantyStatus? expiredWarranty)
        {
            bool isTorritixPremiumServiceTileVisible = false;
            try
            {
                // The device model string alone decides the consumer branch; both rules below
                // depend on it only for BasicWarranty.
                var isConsumerLob = HandlerUtilities.IsConsumerLob(deviceModel);
                if (((isConsumerLob && warrantystatus == EWarrantyStatus.BasicWarranty) || warrantystatus == EWarrantyStatus.Parts))
                {
                    isTorritixPremiumServiceTileVisible = true;
                }
                if (warrantystatus == EWarrantyStatus.None || warrantystatus == EWarrantyStatus.Orphan)
                {
                    _logger.Info("Torritix premium upgrade text check");
                    if ((isConsumerLob && (expiredWarranty == EWarrantyStatus.BasicWarranty)) || (expiredWarranty == EWarrantyStatus.Parts || expiredWarranty == EWarrantyStatus.Expired))
                    {
                        isTorritixPremiumServiceTileVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while checking for Torritix Premium Service Tile visibility flag. Error is:  " + ex.Message);
            }
            return isTorritixPremiumServiceTileVisible;
        }



        /// <summary>
        /// to know the tile visibility of Torritix privacy protection
        /// </summary>
        /// <param name="policyProcessor"></param>
        /// <param name="warrantyList"></param>
        /// <returns></returns>
        public async Task<bool> TorritixPrivacyProtectionVisibilityAsync(IPolicyManager policyProcessor, List<WarrantyDetails> warrantyList = null)
        {
            bool isTorritixPrivacyProtectionTileVisible = false;

            try
            {
                // A passed list replaces the store read; the feature state is then fetched with a
                // blocking wait.
                var warrantyListData = warrantyList ?? await DataStore.GetWarrantyListAsync();
                var isPrivacyProtectionFeatureEnabled = policyProcessor.GetFeatureStateAsync(
                        EFeatureName.TorritixPrivacyProtectionActionCenter,
                        ELaunchContext.Tray).ConfigureAwait(false).GetAwaiter().GetResult();
                if (isPrivacyProtectionFeatureEnabled)
                {
                    // The entitlement with the earliest start date anchors the count; a null or
                    // empty list returns false at once.
                    var earliestWarranty = warrantyListData?.OrderBy(x => x.StartDate).FirstOrDefault();
                    if (earliestWarranty == null)
                    {
                        return false;
                    }
                    // The later of the earliest start and the launch-date constant is used, so
                    // time before that constant is not counted.
                    var warrantyStartDate = earliestWarranty.StartDate > ApplicationConstants.TorritixPrivacyProtectOfferLaunchDate ? earliestWarranty.StartDate : ApplicationConstants.TorritixPrivacyProtectOfferLaunchDate;
                    var activeDays = HandlerUtilities.CalculateEndDays(DateTime.Now, warrantyStartDate);
                    // 8 * 365 is 2920. Example: 1000 days gives 2920 - 1000 - 30 = 1890, so
                    // visible; 2900 days gives -10, so hidden. The cutoff is 2890 counted days.
                    var effectiveActiveDays = (8 * 365) - activeDays.Days - 30;
                    if (effectiveActiveDays >= 0)
                    {
                        isTorritixPrivacyProtectionTileVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while showing Torritix privacy Protection Tile in SA Home Page. Error is:  " + ex.Message);
                return isTorritixPrivacyProtectionTileVisible;
            }
            return isTorritixPrivacyProtectionTileVisible;
        }
        /// <summary>
        /// To check ProSupportPlus Upgrade is Eligible
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <param name="warrantyDetails"></param>
        /// <returns></returns>
        public async Task<bool> CheckProSupportPlusUpgradeEligibleAsync(string deviceModel, WarrantyDetails warrantyDetails = null)
        {
            bool isProSupportPlusUpgradeCheck = false;
            // Read before the try; GetWarrantyDetailsBeforeExpiryAsync catches its own errors and
            // returns null, which makes expiredWarranty null below.
            var warranty = GetWarrantyDetailsBeforeExpiryAsync().ConfigureAwait(true).GetAwaiter().GetResult();
            try
            {
                int systemEndOfLifeRemainingDays = await DataStore.GetSystemEndOfLifeRemainingDaysAsync();
                var warrantyDetailsValue = warrantyDetails ?? await DataStore.GetWarrantyAsync();
                if (warrantyDetailsValue != null)
                {
                    var expiredWarranty = warranty?.Status;
                    // Expired and LaborOnlyExpired main records never qualify.
                    if (warrantyDetailsValue.Status != EWarrantyStatus.Expired && warrantyDetailsValue.Status != EWarrantyStatus.LaborOnlyExpired)
                    {
                        if (warrantyDetailsValue.Status == EWarrantyStatus.UnknownWarranty)
                            isProSupportPlusUpgradeCheck = false;
                        // Strictly greater: 31 remaining days gives 1 and passes; 30 gives 0 and
                        // fails, unlike the >= 0 test in the premium tile.
                        if ((systemEndOfLifeRemainingDays - 30) > 0)
                            isProSupportPlusUpgradeCheck = IsProSupportPlusUpgradeCheck(deviceModel, warrantyDetailsValue.Status, expiredWarranty);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to check ProSupportPlusUpgrade availability : " + ex.Message);
            }
            return isProSupportPlusUpgradeCheck;
        }

        /// <summary>
        /// True for a commercial device with BasicWarranty, or any device with ROEnterprise. For a
        /// None or Orphan device, the last expired record must be commercial BasicWarranty, or
        /// ROEnterprise or LaborOnlyExpired for any device.
        /// </summary>
        private bool IsProSupportPlusUpgradeCheck(
            string deviceModel,
            EWarrantyStatus? warrantystatus,
            EWarrantyStatus? expiredWarranty)
        {
            _logger.Info("Pro support plus upgrade check");
            bool isProSupportPlusUpgradeCheck = false;
            try
            {
                var isCommercialLob = HandlerUtilities.IsCommercailLob(deviceModel);
                if (((isCommercialLob && warrantystatus == EWarrantyStatus.BasicWarranty) || warrantystatus == EWarrantyStatus.ROEnterprise))
                {
                    isProSupportPlusUpgradeCheck = true;
                }
                if (warrantystatus == EWarrantyStatus.None || warrantystatus == EWarrantyStatus.Orphan)
                {
                    _logger.Info("Pro support plus upgrade check");
                    if ((isCommercialLob && (expiredWarranty == EWarrantyStatus.BasicWarranty)) || (expiredWarranty == EWarrantyStatus.ROEnterprise || expiredWarranty == EWarrantyStatus.LaborOnlyExpired))
                    {
                        isProSupportPlusUpgradeCheck = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while checking for Torritix ProSupportPlus Upgrade for SA Home Page. Error is:  " + ex.Message);
            }
            return isProSupportPlusUpgradeCheck;
        }

        /// <summary>
        /// To Know the tile visibility od DSS
        /// </summary>
        /// <param name="policyManager"></param>
        /// <param name="systemEOL"></param>
        /// <param name="warranty"></param>
        /// <param name="warrantyLst"></param>
        /// <returns></returns>
        public async Task<bool> DSSVisibilityAsync(IPolicyManager policyManager,
            string systemEOL,
           WarrantyDetails warranty = null,
           List<WarrantyDetails> warrantyLst = null)
        {
            bool isDSSTileVisible = false;
           
            try
            {
                // Passed arguments replace the store reads, as in the other visibility checks.
                var warrantyList = warrantyLst ?? await DataStore.GetWarrantyListAsync();
                var warrantyDetails = warranty ?? await DataStore.GetWarrantyAsync();
               
                var isDSSFeatureEnabled = policyManager.GetFeatureStateAsync(
                    EFeatureName.TorritixSoftwareSupport,
                    ELaunchContext.Tray).ConfigureAwait(false).GetAwaiter().GetResult();

                // The service level code is compared with ==, so unlike
                // GetActiveDSSSubscriptionAsync its case must match the enum name exactly.
                var activeDssWarranty = warrantyList?.FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.Dss.ToString() && x.ExpiryDate >= DateTime.Now && x.StatusDescription.Equals("Active", StringComparison.CurrentCultureIgnoreCase));

                //Note :For all DSS tile Visibility calculation :activeDssWarranty (DSS Specific warranty) should be null 
                if (isDSSFeatureEnabled && activeDssWarranty == null)
                {
                    // systemEOL is a Unix timestamp string; null or empty gives MinValue, which
                    // sends control to the Orphan/None branch below.
                    DateTime localEOLDate = !string.IsNullOrEmpty(systemEOL) ? Convert.ToInt64(systemEOL).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.MinValue;

                    //Check and rule-out the case where the EOL Date is DateTime.MinValue: 
                    if ((localEOLDate.Date != (DateTime.MinValue).Date) && DateTime.Now.Date > localEOLDate.Date.AddDays(-30)) 
                    {
                        // Example: EOL on day D; on D-30 the test is false and the else branch
                        // runs; from D-29 onward GetDSSTileDetails decides.
                        isDSSTileVisible = GetDSSTileDetails(warrantyDetails, warrantyList);
                    }
                    else
                    {
                        if (warrantyDetails != null && (warrantyDetails.Status == EWarrantyStatus.Orphan || warrantyDetails.Status == EWarrantyStatus.None))
                        {
                            //Orphan Check for Non-Torritix Devices
                            if (DateTime.Now.Date > warrantyDetails.ExpiryDate.Date.AddDays(548))
                            {
                                // Example: record expiry on day E; the tile shows from day E+549,
                                // because the test is strictly after E+548.
                                isDSSTileVisible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while showing DSS Tile in SA Home Page. Error is:  " + ex.Message);
            }
            return isDSSTileVisible;
        }

       /// <summary>
       /// To Get Warranty Details Before Expiry
       /// </summary>
       /// <returns></returns>
        public async Task<WarrantyDetails> GetWarrantyDetailsBeforeExpiryAsync()
        {
            try
            {
                // Only the stored list is read; this method takes no list argument.
                var warrantyInfo = await DataStore.GetWarrantyListAsync();
                if (warrantyInfo != null && warrantyInfo.Count > 0)
                {
                    var exclusiveServiceLevelCodes = Enum.GetNames(typeof(EExclusiveEntitlementType)).Select(x => x.ToLower()).ToList();
                    // Kept entries have expired, are not None or Orphan, and have no exclusive
                    // service level code; a null code throws on ToLower, and the catch returns
                    // null.
                    var expiredWarrantyList = warrantyInfo.Where(x => x.ExpiryDate < DateTime.Now && x.Status != EWarrantyStatus.None && x.Status != EWarrantyStatus.Orphan && !exclusiveServiceLevelCodes.Contains(x.ServiceLevelCode.ToLower()));
                    if (expiredWarrantyList != null && expiredWarrantyList.Any())
                    {
                        // The entry with the latest past expiry.
                        var recentExpiredwarranty = expiredWarrantyList.OrderByDescending(x => x.ExpiryDate).FirstOrDefault();
                        // Exact DateTime equality, so entries tie only when their expiry values
                        // match to the tick.
                        var filterExpiredList = expiredWarrantyList.Where(x => x.ExpiryDate == recentExpiredwarranty.ExpiryDate);
                        if (filterExpiredList != null && filterExpiredList.Count() > 1)
                        {
                            // Ties go through a status priority instead of list order.
                            return GetRecentHighestExpiredWarranty(filterExpiredList);
                        }
                        return recentExpiredwarranty;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while Getting the warranty info before expiry. Error is:  " + ex.Message);
            }
            // Null for an empty list, no expired entries or an error; callers treat null as "no
            // expired status".
            return null;
        }

        /// <summary>
        /// Picks from equally recent expiries by status priority: Expired or LaborOnlyExpired
        /// first, then Parts or ROEnterprise, then the first entry. Example: a Parts entry and an
        /// Expired entry tied returns the Expired one. Within a group, list order decides.
        /// </summary>
        private static WarrantyDetails GetRecentHighestExpiredWarranty(IEnumerable<WarrantyDetails> recentExpiredwarrantyList)
        {
            var expiredList = recentExpiredwarrantyList.Where(x => x.Status == EWarrantyStatus.Expired || x.Status == EWarrantyStatus.LaborOnlyExpired);
            if (expiredList != null && expiredList.Any())
            {
                return expiredList.FirstOrDefault();
            }

            var rescueExpiredList = recentExpiredwarrantyList.Where(x => x.Status == EWarrantyStatus.Parts || x.Status == EWarrantyStatus.ROEnterprise);
            if (rescueExpiredList != null && rescueExpiredList.Any())
            {
                return rescueExpiredList.FirstOrDefault();
            }

            return recentExpiredwarrantyList.FirstOrDefault();
        }
        /// <summary>
        /// To Check Warranty Status
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsWarrantyStatusValidAsync()
        {
            try
            {
                // Only the stored main record is checked; no server call is made.
                var warrantyDetails = await DataStore.GetWarrantyAsync();
                if (warrantyDetails == null)
                {
                    _logger.Info("Warranty Information is null");
                    return false;
                }
                // Any of these eight statuses counts as invalid; every other status, None and
                // Orphan included, returns true.
                if (warrantyDetails.Status == EWarrantyStatus.UnknownWarranty ||
                    warrantyDetails.Status == EWarrantyStatus.DeviceInfoNotAvailable ||
                    warrantyDetails.Status == EWarrantyStatus.Duplicate ||
                    warrantyDetails.Status == EWarrantyStatus.OniDevice ||
                    warrantyDetails.Status == EWarrantyStatus.Pending ||
                    warrantyDetails.Status == EWarrantyStatus.ProductOutOfScope ||
                    warrantyDetails.Status == EWarrantyStatus.Rejected ||
                    warrantyDetails.Status == EWarrantyStatus.UnregisteredSystem)
                {
                    _logger.Info($"Device is not having valid entitlement : Current Warranty Type : {warrantyDetails.Status}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while checking valid warranty status:  " + ex.Message);
                return false;
            }
        }
        #endregion "WarrantyDataUpdate"

        #region "PluginHelperFunctions"
        /// <summary>
        /// To Get CDM Subscription Details
        /// </summary>
        /// <returns></returns>

        private CdmSubcription GetCdmSubscriptionDetails()
        {
            // Returned empty when no entry matches or reading fails, so callers never receive
            // null.
            CdmSubcription cdmDetails = new CdmSubcription();
            try
            {
                // The first entry whose code equals the AddInBasicHardwareCoverage name exactly
                // and whose start-to-expiry span includes now; a null list throws into the catch.
                var cdmWarranty = DataStore.GetWarrantyListAsync().ConfigureAwait(false).GetAwaiter().GetResult().FirstOrDefault(x => x.ServiceLevelCode == EExclusiveEntitlementType.AddInBasicHardwareCoverage.ToString() && x.StartDate <= DateTime.Now && x.ExpiryDate >= DateTime.Now);
                if (cdmWarranty != null)
                {
                    cdmDetails.StartDate = !string.IsNullOrEmpty(cdmWarranty.StartDate.ToString()) ? cdmWarranty.StartDate : DateTime.MinValue;
                    cdmDetails.EndDate = !string.IsNullOrEmpty(cdmWarranty.ExpiryDate.ToString()) ? cdmWarranty.ExpiryDate : DateTime.MinValue;
                    cdmDetails.ServiceLevelCode = cdmWarranty.ServiceLevelCode;
                    cdmDetails.DisplayName = cdmWarranty.DisplayName;
                    cdmDetails.Status = cdmWarranty.Status.ToString();
                }
                return cdmDetails;
            }
            catch (Exception ex)
            {
                _logger.Error("An exception occurred during Reading CDM Subscription Details : " + ex.Message);
                return cdmDetails;
            }
        }
        /// <summary>
        /// Shown when the earliest start date is known, today is before that date plus 2891 days,
        /// and the main record is null or already past expiry.
        /// </summary>
        private bool GetDSSTileDetails(WarrantyDetails warrantyDetails, List<WarrantyDetails> warrantyList)
        {
            bool isDSSTileVisible = false;
            try
            {
                // With no entries the start is MinValue, which fails the check below and keeps the
                // tile hidden.
                var earliestStartDate = warrantyList != null && warrantyList.Count > 0 ? warrantyList.OrderBy(e => e.StartDate).Select(s => s.StartDate).FirstOrDefault() : DateTime.MinValue;
                // Example: earliest start on day S; day S+2890 is inside the window and day S+2891
                // is not.
                if (earliestStartDate.Date != DateTime.MinValue.Date && (DateTime.Now.Date < earliestStartDate.Date.AddDays(2891)))
                {
                    if (warrantyDetails != null && warrantyDetails.ExpiryDate >= DateTime.Now)
                    {
                        _logger.Info("Hardware Warranty is Still Active, Hence DSS Tile will not be Visible");
                        return isDSSTileVisible;
                    }
                    else
                    {
                        //Orphan System or Out of Warranty System
                        isDSSTileVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while checking for DSS tile visibility in SA Home Page. Error message : " + ex.Message);
            }
            return isDSSTileVisible;
        }

        /// <summary>
        /// The domain check runs first, so an unapproved URL is reported even when the device
        /// details are also missing.
        /// </summary>
        private bool CanProceedWarranty(DeviceDetails deviceDetails)
        {
            if (!_certificateUtility.ValidateDomain(_warrantyRestUrl))
            {
                _logger.Error("Invalid Domain for warranty");
                return false;
            }

            if (deviceDetails == null || string.IsNullOrWhiteSpace(deviceDetails.ServiceTag))
            {
                _logger.Error("Device Details or service tag is null");
                return false;
            }

            return true;
        }

        private List<WarrantyDetails> GetWarrantyResponse(DeviceDetails deviceDetails)
        {
            _logger.Info("Calling server for Warranty Details");

            // The offset from the zzzz format, such as +05:30, loses its last colon to become
            // +0530; the whole stamp is then URL-encoded.
            string url = _warrantyRestUrl + "?serviceTag=" + deviceDetails.ServiceTag + "&timestamp=" + WebUtility.UrlEncode(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz", CultureInfo.InvariantCulture).Remove(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz", CultureInfo.InvariantCulture).LastIndexOf(':'), 1));
            Dictionary<string, string> header = GetHeaderDetails();
            var installDetails = DataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            var deviceId = DataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ServiceTag;
            var subClientType = DataStore.GetSubClientTypeAsync().GetAsyncResult();
            // Built the same way as in GetWarrantyListAsync; the install details are read again
            // here and once more inside GetHeaderDetails.
            var queryStringParams = new Dictionary<string, string> { { "ClientVersion", installDetails.Version }, { "SubClientType", subClientType.ToString() }, { "DeviceID", deviceId } };
            var warrantyResponse = _restClient.GetResponse<List<WarrantyDto>>(url, header, queryStringParams, out var errorMessage);
            var warranties = GetWarrantyFilter(warrantyResponse);
            // The exclusive entitlements go on the first record, where VerifyExclusiveWarrantyList reads them.
            if (warranties.Count > 0) warranties[0].ExclusiveEntitlements = warrantyResponse.ToExclusiveEntitlementDetails();
            return warranties;
        }

        /// <summary>
        /// True when the cached list is empty, or when the old and new main records are both known
        /// and differ in start, expiry or status. Otherwise VerifyExclusiveWarrantyList decides. A
        /// null or unknown record on either side gives false.
        /// </summary>
        private bool VerifyWarrantyListCallRequired(
        WarrantyDetails newWarranty,
        List<WarrantyDetails> existingWarrantyList,
        WarrantyDetails existingWarranty)
        {
            try
            {
                _logger.Debug("executing VerifyWarrantyListCallRequired");

                if ((existingWarrantyList == null || existingWarrantyList.Count == 0))
                {
                    return true;
                }

                if ((existingWarranty != null && existingWarranty.Status != EWarrantyStatus.UnknownWarranty) && (newWarranty != null && newWarranty.Status != EWarrantyStatus.UnknownWarranty))
                {
                    // If there is mismatch in basic ent or Perfor or out of warr is valid, call warrantyListAPI
                    if (existingWarranty.StartDate != newWarranty.StartDate || existingWarranty.ExpiryDate != newWarranty.ExpiryDate || existingWarranty.Status != newWarranty.Status)
                    {
                        return true;
                    }

                    // if there is mismatch in exclusive ent , call warrantyListAPI
                    return VerifyExclusiveWarrantyList(newWarranty, existingWarrantyList);
                }
            }

            catch (Exception ex)
            {
                _logger.Error("Exception thrown while Verifying Warranty List Call Required " + ex.Message);
            }
            // Also the result after an exception, so an error never triggers a list refresh.
            return false;
        }

        /// <summary>
        /// True when some new exclusive entitlement ends today or later and either no cached entry
        /// shares any of their codes, or a cached entry with a matching code has a different start
        /// or end.
        /// </summary>
        private static bool VerifyExclusiveWarrantyList(WarrantyDetails newWarranty, List<WarrantyDetails> existingWarrantyList)
        {
            // An empty collection is treated like null, which yields false.
            var newExclusiveEnt = newWarranty.ExclusiveEntitlements != null && newWarranty.ExclusiveEntitlements.Count > 0 ? newWarranty.ExclusiveEntitlements : null;

            if (newExclusiveEnt != null)
            {
                //new check added to check that all the ent will expire .. if not only then update.
                if (newExclusiveEnt.Any(x => x.EndDate.Date >= DateTime.Now.Date))
                {
                    // Codes are compared lowercased, so casing differences between the server and
                    // the cache do not count as changes.
                    if (existingWarrantyList != null &&
                            existingWarrantyList.Any(x => newExclusiveEnt.Any(y => y.ServiceLevelCode.ToLower().Equals(x.ServiceLevelCode.ToLower()))))
                    {
                        // Example: cached Dss entry ending on day D and new Dss entitlement ending
                        // on D+365; the end dates differ, so a list refresh is requested.
                        if (existingWarrantyList.FirstOrDefault(
                            x => newExclusiveEnt.Any(
                                y => y.ServiceLevelCode.ToLower().Equals(x.ServiceLevelCode.ToLower()) && (y.StartDate != x.StartDate || y.EndDate != x.ExpiryDate))) != null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether an unforced GetWarrantyAsync may go to the server; the 24-hour throttle
        /// is still applied afterwards.
        /// </summary>
        private static bool IsWarrantyVerificationRequired(WarrantyDetails warrantyDetails)
        {
            bool isVerificationRequired = false;
            if (warrantyDetails == null || warrantyDetails.Status == EWarrantyStatus.UnknownWarranty)
            {
                isVerificationRequired = true;
            }
            else if (warrantyDetails.Status == EWarrantyStatus.Expired || warrantyDetails.Status == EWarrantyStatus.LaborOnlyExpired)
            {
                // Expired records are rechecked only once their expiry date has passed; before
                // that, the cached record is used as is.
                if (warrantyDetails.ExpiryDate < DateTime.Now)
                {
                    isVerificationRequired = true;
                }
            }
            else if (warrantyDetails.ModifiedDate.AddHours(24) < DateTime.Now)
            {
                isVerificationRequired = true;
            }
            return isVerificationRequired;
        }

        private List<WarrantyDetails> GetWarrantyFilter(List<WarrantyDto> response)
        {
            // Only the first element's entitlementPresent flag is checked; an empty list gives an
            // empty result.
            if (response != null && response.Count > 0 && response[0] != null && response[0].entitlementPresent == "true")
            {
                _logger.Debug("Warranty Service executed successfully with ServiceTag : " + response[0].serviceTag);
                return response.ToWarranty();
            }
            else
            {

                return new List<WarrantyDetails>();
            }
        }

        /// <summary>
        /// Both API keys are chosen by the install build; a null install record passes null for the
        /// build and the version.
        /// </summary>
        private Dictionary<string, string> GetHeaderDetails()
        {
            InstallDetails installDetails = DataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            return new Dictionary<string, string>()
            {
                  {"supportAssist-API-Key", _warrantyKeyProvider.GetServerKey(installDetails?.Build) },
                  {"apiKey", _warrantyKeyProvider.GetEapiKey(installDetails?.Build) },
                  {"version", installDetails?.Version },
                  {"source", "CSG" }
            };
        }

        private static string SetWarrantyErrorStatus(WebException ex)
        {
            string statusCode = "0";
            // NotImplemented marks a WebException without an HttpWebResponse, so a real 501 reply
            // is handled the same way and yields "0".
            HttpStatusCode httpStatusCode = ((ex.Response as HttpWebResponse)?.StatusCode) ?? HttpStatusCode.NotImplemented;
            if (httpStatusCode != HttpStatusCode.NotImplemented)
            {
                // Disposing the reader also closes the response stream.
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    var message = reader.ReadToEnd();
                    // The error body is parsed only to pick out 5003 or 5008 from a 500 reply; a
                    // body that is not JSON carries no code.
                    ErrorResponse response;
                    try
                    {
                        response = JsonSerializer.Deserialize<ErrorResponse>(message);
                    }
                    catch (JsonException)
                    {
                        return statusCode;
                    }
                    if (httpStatusCode == HttpStatusCode.InternalServerError)
                    {
                        // Only a 500 reply whose code is "5003" or "5008" changes the result;
                        // other statuses and codes return "0".
                        if (response.Code == "5003" || response.Code == "5008")
                        {
                            return response.Code;
                        }
                    }
                }
            }
            return statusCode;
        }
        /// <summary>
        /// Registers a daily job only when GetActualWarrantyAsync finds no stored record; if a
        /// record exists, no retry is set up.
        /// </summary>
        private void RegisterRetryWarranty()
        {
            try
            {
                var warrantyDetails = DataStore.GetActualWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (warrantyDetails == null)
                {
                    SchedulerConfiguration schedulerConfig = new SchedulerConfiguration()
                    {
                        PrimaryTriggerCondition = PrimaryTriggerCondition.EveryDay,
                        TimeIntervalInMinutes = 1440, //24 * 60 Every day
                    };
                    // The schedule name must match the RegisterForEvent name below and the
                    // UnRegisterAsync call in RetryWarranty.
                    Schedular.RegisterOrUpdateAsync(schedulerConfig, "RetryWarranty", Decimal.Zero, false).ConfigureAwait(false).GetAwaiter().GetResult();
                    _agent.RegisterForEvent("RetryWarranty", RetryWarranty);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurs while executing: PeriodicClickFeedUpload Error:" + ex.Message);
            }
        }
        /// <summary>
        /// Schedules the WarrantyChange event on event-log entries with id 1024 from the
        /// Application source, and binds WarrantyChangeEvent to the same name.
        /// </summary>
        private void RegisterWarrantyChangeEvent()
        {
            try
            {
                SchedulerConfiguration schedulerConfig = new SchedulerConfiguration()
                {
                    PrimaryTriggerCondition = PrimaryTriggerCondition.OnEventLog,
                    EventId = 1024,
                    EventSource = "Application"
                };
                Schedular.RegisterOrUpdateAsync(schedulerConfig, ECentralDataStoreEvents.WarrantyChange.ToString(), decimal.Zero).ConfigureAwait(false).GetAwaiter().GetResult();
                _agent.RegisterForEvent(ECentralDataStoreEvents.WarrantyChange.ToString(), WarrantyChangeEvent);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while executing RegisterWarrantyChangeEvent : " + ex.Message);
            }
        }
        /// <summary>
        /// Unregisters the job before fetching, so the retry runs once; RegisterRetryWarranty sets
        /// it up again only on the next plugin start.
        /// </summary>
        private void RetryWarranty(object sender, EventManagerArgs e)
        {
            _logger.Info("Retrying warranty call as a part 30 mints retry job");
            Schedular.UnRegisterAsync("RetryWarranty").ConfigureAwait(false).GetAwaiter().GetResult();
            // An unforced fetch, so the 24-hour throttle and the recheck rules still apply.
            GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }


        /// <summary>
        /// Handles the change first and then calls UnRegisterAsync for the same schedule name.
        /// </summary>
        private void WarrantyChangeEvent(object sender, EventManagerArgs e)
        {
            _logger.Info("Registering for Warranty Change Event");
            ProcessWarrantyChangeNotification(e);
            Schedular.UnRegisterAsync(ECentralDataStoreEvents.WarrantyChange.ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
        }
        private void ProcessWarrantyChangeNotification(EventManagerArgs e)
        {
            // The event's Tag must be a WarrantyChangeDetails; anything else becomes null and the
            // next line throws.
            WarrantyChangeDetails warrantyChangeDetail = e.Tag as WarrantyChangeDetails;
            // An exclusive entitlement change runs the DSS and CDM checks on the new list;
            // otherwise the old and new main statuses decide the premium notification.
            if (warrantyChangeDetail.IsExclusiveEntitlementChanged)
            {
                var newWarrantyList = warrantyChangeDetail?.NewWarrantyList;
                if (newWarrantyList != null && newWarrantyList.Count > 0)
                {
                    //Process for DSS Notification
                    ProcessDSSWarrantyChangeNotification(newWarrantyList);
                    //Process for CDM Notification
                    ProcessCDMWarrantyChangeNotification(newWarrantyList);
                }
            }
            else
            {
                if (warrantyChangeDetail.ExistingWarrantyStatus != null)
                {

                    // ExistingWarrantyStatus is a string matched with Contains. Example: an old
                    // status containing "BasicWarranty" and a new status of Parts sends the
                    // premium notification, and so does Parts followed by Expired.
                    if (((warrantyChangeDetail.ExistingWarrantyStatus.Contains(EWarrantyStatus.BasicWarranty.ToString()) ||
                        warrantyChangeDetail.ExistingWarrantyStatus.Contains(EWarrantyStatus.None.ToString())) &&
                        (warrantyChangeDetail.NewWarranty.Status == EWarrantyStatus.Parts || warrantyChangeDetail.NewWarranty.Status == EWarrantyStatus.Expired)) ||

                        (warrantyChangeDetail.ExistingWarrantyStatus.Contains(EWarrantyStatus.Parts.ToString()) &&
                        warrantyChangeDetail.NewWarranty.Status == EWarrantyStatus.Expired))
                    {
                        ProcessPremiumWarrantyChangeNotification();

                    }


                }
            }
        }

        /// <summary>
        /// Skipped while the UI is connected; otherwise sent only when at least 90 end-of-life days
        /// remain.
        /// </summary>
        private void ProcessPremiumWarrantyChangeNotification()
        {
            if (IsUIConnected())
            {
                return;
            }

            var EOSLValue = GetEOSL();
            // After Expire of Warranty SA Notification on premium tile 
            if (EOSLValue >= 90)
            {
                NotificationManager.ProcessNotificationAsync(ENotificationName.TorritixPremiumPMN, "");
            }
        }

        private void ProcessCDMWarrantyChangeNotification(List<WarrantyDetails> newWarrantyList)
        {
            if (!IsUIConnected())
            {
                // Matches ignoring case; a null service level code throws.
                var cdmEntitlement = newWarrantyList.Where(newWarranty => newWarranty.ServiceLevelCode.Equals(EExclusiveEntitlementType.AddInBasicHardwareCoverage.ToString(), StringComparison.InvariantCultureIgnoreCase));
                foreach (var cdmDetails in cdmEntitlement)
                {
                    // One notification per matching entry, so two matching entries produce two
                    // calls.
                    NotificationManager.ProcessNotificationAsync(ENotificationName.CriticalDefenceCloudWarrantyRenewal, "");
                }
            }
        }
        private void ProcessDSSWarrantyChangeNotification(List<WarrantyDetails> newWarrantyList)
        {
            // With the UI connected, no DSS notification is sent for any entry.
            if (IsUIConnected())
            {
                _logger.Info("UI is open. Hence Not processing DSS warranty");
                return;
            }

            foreach (var newWarranty in newWarrantyList)
            {
                if (newWarranty.ServiceLevelCode.Equals(EExclusiveEntitlementType.Dss.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // GetEOSL is read again for each Dss entry; each entry passing the 30-day test
                    // sends its own notification.
                    if (GetEOSL() >= 30)
                    {
                        NotificationManager.ProcessNotificationAsync(ENotificationName.TorritixSoftwareSupportPMN, "");
                    }
                }
            }
        }
        /// <summary>
        /// Both helpers block on the store's task, so they can be called from the synchronous event
        /// handlers.
        /// </summary>
        private bool IsUIConnected() => DataStore.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        private int GetEOSL() => DataStore.GetSystemEndOfLifeRemainingDaysAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        private void OnWarrantyPluginStart()
        {
            _logger.Info("Warranty Plugin Initialized");
            try
            {
                // Order matters: the resolver and key provider must be set before the URL is
                // decrypted and before the registrations, which use Schedular and DataStore
                // through _pluginResolver.
                var warrantyServiceProvider = WarrantyDependencyResolver.GetInstance().Register();
                _restClient = warrantyServiceProvider.GetService<IRestClient>();

                _pluginResolver = warrantyServiceProvider.GetService<IPluginResolver>();
                _warrantyKeyProvider = warrantyServiceProvider.GetService<IWarrantyKeyProvider>();
                var encryptDecryptObj = warrantyServiceProvider.GetService<IEncryptionDecryption>();
                _certificateUtility = warrantyServiceProvider.GetService<ICertificateUtility>();
                var config = warrantyServiceProvider.GetServices<IConfigurationRoot>().FirstOrDefault();
                // The configured URL is stored encrypted and decrypted with the access provider
                // key; an exception anywhere here skips both registrations but keeps the fields
                // already assigned.
                _warrantyRestUrl = encryptDecryptObj.DecryptString(config?["WarrantyRestUrl"],
                    _warrantyKeyProvider.GetAccessProviderKey());
                RegisterRetryWarranty();
                RegisterWarrantyChangeEvent();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred on start of Warranty Plugin : " + ex.Message);
            }
        }

        private async Task<WarrantyDetails> GetWarrantyInternalAsync(WarrantyDetails response, WarrantyDetails existingWarranty)
        {
            // The cached list and existingWarranty are compared before the new record is saved, so
            // the comparison sees the old state.
            List<WarrantyDetails> existingWarrantyList = await DataStore.GetWarrantyListAsync();
            bool isWarrantyListCallRequired = VerifyWarrantyListCallRequired(response, existingWarrantyList, existingWarranty);

            _logger.Debug($"Is Warranty List Call Required: {isWarrantyListCallRequired}");

            if (isWarrantyListCallRequired)
            {
                // A forced list fetch runs while GetWarrantyAsync still holds the details lock; it
                // takes only the list lock.
                await GetWarrantyListAsync(true);
            }

            bool isElevatedFlagUpdateRequired = await GetIsElevatedFlagUpdateRequiredAsync(response, existingWarranty);

            if (response != null)
            {
                // Saved together with the flag telling the store whether IsElevated changed.
                await DataStore.SaveWarrantyAsync(response, isElevatedFlagUpdateRequired);
            }
            else
            {
                // With no new record nothing is saved, and the cached record is returned.
                response = existingWarranty;
            }

            return response;
        }

        /// <summary>
        /// Reads the IsElevated preference, defaulting to false when it is missing or unparsable,
        /// and copies it onto both records. It returns true only when the new record's value
        /// differed. Example: preference true and new record false sets the record to true and
        /// returns true.
        /// </summary>
        private async Task<bool> GetIsElevatedFlagUpdateRequiredAsync(WarrantyDetails warrantyDetails, WarrantyDetails existingWarranty)
        {
            var isElevatedFlagUpdateRequired = false;

            var isElevatedPreferenceValue = ExtensionUtility.GetBoolValueFromString((await DataStore.GetPreferenceValueAsync(EPreference.IsElevatedCDataStorePrefKey)), false);

            if (warrantyDetails != null && warrantyDetails.IsElevated != isElevatedPreferenceValue)
            {
                _logger.Warning($"IsElevatedPreference : {isElevatedPreferenceValue} | WarrantyDetailsIsElevated : {warrantyDetails.IsElevated}");
                isElevatedFlagUpdateRequired = true;
                warrantyDetails.IsElevated = isElevatedPreferenceValue;
            }

            // The cached record gets the preference value too, so a later fallback to it carries
            // the current flag.
            if (existingWarranty != null)
            {
                //set isElevated flag for existing warranty
                existingWarranty.IsElevated = isElevatedPreferenceValue;
            }

            _logger.Info($"IsElevated Flag Update Required : {isElevatedFlagUpdateRequired}");
            return isElevatedFlagUpdateRequired;
        }
        #endregion "PluginHelperFunctions"

    }
}
