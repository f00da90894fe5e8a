/*
 * Carries one entitlement of a warranty lookup reply as a data contract: every value, the dates
 * included, is kept as the raw text of the reply, apart from one boolean.
 */
using System.Runtime.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    /// <summary>
    /// One entitlement of a warranty lookup response; member names match the JSON field names
    /// exactly.
    /// </summary>
    [DataContract]
    public class Entitlement
    {
        [DataMember]
        public string? type { get; set; }

        [DataMember]
        public string? startDate { get; set; }

        [DataMember]
        public string? endDate { get; set; }

        [DataMember]
        public string? displayName { get; set; }

        [DataMember]
        public string? buId { get; set; }

        [DataMember]
        public string? regionId { get; set; }

        [DataMember]
        public string? serviceLevelCode { get; set; }

        [DataMember]
        public string? statusDescription { get; set; }

        [DataMember]
        public string? serviceDescription { get; set; }

        /// <summary>
        /// Unlike the nullable strings, which stay null, this field is left false when a reply
        /// lacks it.
        /// </summary>
        [DataMember]
        public bool subscriptionEnabled { get; set; }
    }
}
