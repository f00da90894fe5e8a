/*
 * Converts warranty lookup results into the agent's domain models. ToWarranty keeps the
 * entitlements of the first result whose type exactly names a known warranty, ignoring case. It
 * builds each kept entitlement through AddWarranty, which picks the agent status with a looser
 * contains match against the same mapping table. ToExclusiveEntitlementDetails copies the first
 * result's exclusive entitlements field by field. Only the first element of the input list is
 * read, and later results are ignored.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    [SupportedOSPlatform("windows")]
    public static class WarrantyExtensions
    {
        #region Private Members
        static readonly ILogger _logger = LogManager.GetLogger(typeof(WarrantyExtensions));

        #endregion

        #region Private Properties

        /// <summary>
        /// List of warranty type mapping with server and SupportAssist agent
        /// </summary>
        private static readonly List<WarrantyMapping> WarrantyMappingList = new()
        {
            new WarrantyMapping()
            {
                // Order matters to AddWarranty's contains match, which takes the first hit. Each
                // longer name comes before the shorter name it contains: PremiumPlus before
                // Premium, ProSupportPlus before ProSupport, OOWPLUS before OOW, and ExpiredPlus
                // before Expired. The OOW and Expired spellings map to the same two statuses.
                ServerWarrantyName = "Basic",
                ClientWarrantyName = EWarrantyStatus.BasicWarranty

            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "PremiumPlus",
                ClientWarrantyName = EWarrantyStatus.PremiumPlus
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "Premium",
                ClientWarrantyName = EWarrantyStatus.Premium
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "ProSupportPlus",
                ClientWarrantyName = EWarrantyStatus.ProSupportPlus
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "ProSupport",
                ClientWarrantyName = EWarrantyStatus.ProSupport
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "OOWPLUS",
                ClientWarrantyName = EWarrantyStatus.ExpiredPlus
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "OOW",
                ClientWarrantyName = EWarrantyStatus.Expired
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "ExpiredPlus",
                ClientWarrantyName = EWarrantyStatus.ExpiredPlus
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "Expired",
                ClientWarrantyName = EWarrantyStatus.Expired
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "PROMANAGE",
                ClientWarrantyName = EWarrantyStatus.ProManage
            },
            new WarrantyMapping()
            {
                ServerWarrantyName = "UnknownWarranty",
                ClientWarrantyName = EWarrantyStatus.UnknownWarranty
            }
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Method to map warranty start and end dates from the Exclusive Entitlement Warranty Response object 
        /// </summary>
        /// <returns>List of exclusive Entitlement details </returns>
        public static List<ExclusiveEntitlementDetails>? ToExclusiveEntitlementDetails(this List<WarrantyDto> warrantyResponse)
        {
            // Stays null, not empty, when there is no input, no first result, or no exclusive
            // entitlement in it, so a caller gets null in all those cases.
            List<ExclusiveEntitlementDetails>? exclusiveEntitlementDetails = null;
            // The && chain stops at the first failing test. So the [0] index and the inner Count
            // are read only once the list is known to be non-empty and the first result's
            // exclusive list is non-null.
            if (warrantyResponse != null && warrantyResponse.Count > 0 && warrantyResponse[0].exclusiveEntitlements != null && warrantyResponse[0].exclusiveEntitlements!.Count > 0)
            {
                _logger.Info($"warranty response contains exclusive entitlements.");

                exclusiveEntitlementDetails = new List<ExclusiveEntitlementDetails>();

                // Each entry maps to one detail in source order. Dates go through
                // Convert.ToDateTime, so a value it cannot convert raises an exception that this
                // method does not catch.
                foreach (ExclusiveEntitlement exclusiveEntitlement in warrantyResponse[0].exclusiveEntitlements!)
                {
                    ExclusiveEntitlementDetails exclusiveEntitlementDetail = new();
                    exclusiveEntitlementDetail.StartDate = Convert.ToDateTime(exclusiveEntitlement.startDate);
                    exclusiveEntitlementDetail.EndDate = Convert.ToDateTime(exclusiveEntitlement.endDate);
                    exclusiveEntitlementDetail.DisplayName = exclusiveEntitlement.displayName;
                    exclusiveEntitlementDetail.ServiceLevelCode = exclusiveEntitlement.serviceLevelCode;
                    exclusiveEntitlementDetail.Status = exclusiveEntitlement.status;
                    exclusiveEntitlementDetail.serviceDescription = exclusiveEntitlement.serviceDescription;
                    exclusiveEntitlementDetails.Add(exclusiveEntitlementDetail);
                }

            }
            return exclusiveEntitlementDetails;
        }

        /// <summary>
        /// Method to map warranty response to warranty model
        /// </summary>
        /// <returns>List of warranties</returns>
        public static List<WarrantyDetails> ToWarranty(this List<WarrantyDto> warrantyResponse)
        {
            // Created before the try so that every path returns a list, possibly empty or partly
            // filled, including the path after a caught exception.
            List<WarrantyDetails> warranties = new();
            try
            {
                // An empty input list makes the [0] index throw, and the catch below logs it and
                // returns the empty list. A null entitlements list in the first result takes the
                // log-and-return-empty path instead.
                if (warrantyResponse != null && warrantyResponse[0].entitlements != null)
                {
                    foreach (Entitlement entitlement in warrantyResponse[0].entitlements!)
                    {
                        // Exact, case-insensitive name match. For example, a type of "prosupport"
                        // matches the ProSupport entry, while "ProSupport Flex" matches nothing
                        // and that entitlement is dropped. A null or empty type gives an empty
                        // list and is dropped too.
                        var matchingMappings = !string.IsNullOrEmpty(entitlement.type) ? WarrantyMappingList.Where(s => entitlement.type.ToLower().Equals(s.ServerWarrantyName.ToLower())).ToList() : new List<WarrantyMapping>();

                        _logger.Debug($"warranty status list is not null for entitlement : " + entitlement.type);

                        // Any entitlement kept here also passes AddWarranty's contains test, so
                        // its Status comes from the mapping table. For example, type "OOWPLUS"
                        // passes here, then contains both OOWPLUS and OOW, and takes ExpiredPlus
                        // from the earlier entry.
                        if (matchingMappings != null && matchingMappings.Count > 0)
                            warranties.Add(AddWarranty(entitlement));
                    }

                    return warranties;
                }
                _logger.Info("warranty response is null");
            }
            catch (Exception exception)
            {
                // Also reached when AddWarranty throws, for example on an unreadable date string.
                // Entitlements already added stay in the returned list, and later ones are lost.
                _logger.Error("Error in to warranty details with message : " + exception.Message);
            }

            return warranties;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method to map warranty from warranty dto to warranty model
        /// </summary>
        /// <returns>warranty</returns>
        private static WarrantyDetails AddWarranty(Entitlement entitlement)
        {
            // Status uses a "contains" match in list order, unlike the exact match in ToWarranty.
            // For an exact name such as "ProSupportPlus", the earlier and longer entry wins. A
            // missing date falls back to DateTime.Now, and other missing text becomes "UnknownWarranty" or
            // empty.
            return new WarrantyDetails()
            {

                Status = !string.IsNullOrEmpty(entitlement.type) ? WarrantyMappingList.Where(s => entitlement.type.Contains(s.ServerWarrantyName, StringComparison.CurrentCultureIgnoreCase)).Select(c => c.ClientWarrantyName).FirstOrDefault() : EWarrantyStatus.UnknownWarranty,
                StartDate = !string.IsNullOrEmpty(entitlement.startDate) ? Convert.ToDateTime(entitlement.startDate) : DateTime.Now,
                ExpiryDate = !string.IsNullOrEmpty(entitlement.endDate) ? Convert.ToDateTime(entitlement.endDate) : DateTime.Now,
                DisplayName = !string.IsNullOrEmpty(entitlement.displayName) ? entitlement.displayName : EWarrantyStatus.UnknownWarranty.ToString(),
                SubscriptionEnabled = entitlement.subscriptionEnabled,
                BUId = !string.IsNullOrEmpty(entitlement.buId) ? entitlement.buId : string.Empty,
                RegionId = !string.IsNullOrEmpty(entitlement.regionId) ? entitlement.regionId : string.Empty,
                ServiceLevelCode = !string.IsNullOrEmpty(entitlement.serviceLevelCode) ? entitlement.serviceLevelCode : string.Empty,
                StatusDescription = !string.IsNullOrEmpty(entitlement.statusDescription) ? entitlement.statusDescription : string.Empty,
                ServiceDescription = !string.IsNullOrEmpty(entitlement.serviceDescription) ? entitlement.serviceDescription : string.Empty
            };
        }

        #endregion
    }
}
