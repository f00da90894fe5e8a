/*
 * Data contract for the warranty lookup result of a service tag, holding its regular and exclusive
 * entitlement lists; WarrantyExtensions maps these to domain models.
 */
using System.Runtime.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    [DataContract]
    public class WarrantyDto
    {
        [DataMember]
        public string? serviceTag { get; set; }

        [DataMember]
        public string? entitlementPresent { get; set; }

        [DataMember]
        public List<Entitlement>? entitlements { get; set; }

        [DataMember]
        public List<ExclusiveEntitlement>? exclusiveEntitlements { get; set; }

    }
}
