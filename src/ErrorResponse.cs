namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    /// <summary>
    /// Body of the warranty server's error reply.
    /// </summary>
    public class ErrorResponse
    {
        public string Code { get; set; } = string.Empty;
    }
}
