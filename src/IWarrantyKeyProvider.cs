/*
 * Declares the lookups for per-environment warranty keys and one access-provider key.
 */
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    public interface IWarrantyKeyProvider
    {
        string GetServerKey(string environmentType);
        string GetEapiKey(string environmentType);
        string GetAccessProviderKey();
    }
}
