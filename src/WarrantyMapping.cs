using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    /// <summary>
    /// Pairs a warranty type name of the server with the agent's warranty status.
    /// </summary>
    public class WarrantyMapping
    {
        public string ServerWarrantyName { get; set; } = string.Empty;

        public EWarrantyStatus ClientWarrantyName { get; set; }
    }
}
