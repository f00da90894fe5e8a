using System.Runtime.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    /// <summary>
    /// One exclusive entitlement (such as DSS) of a warranty lookup response; member names match
    /// the JSON field names exactly.
    /// </summary>
    [DataContract]
    public class ExclusiveEntitlement
    {
        [DataMember]
        public string? startDate { get; set; }

        [DataMember]
        public string? endDate { get; set; }

        [DataMember]
        public string? displayName { get; set; }

        [DataMember]
        public string? serviceLevelCode { get; set; }

        [DataMember]
        public string? status { get; set; }

        [DataMember]
        public string? serviceDescription { get; set; }
    }
}
