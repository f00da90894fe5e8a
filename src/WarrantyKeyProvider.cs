/*
 * Resolves the warranty server key and API key for an environment name. It parses the name to
 * EEnvironmentType and reads the matching SIT, PROD or UAT property of the shared
 * TorritixServerAccessProvider instance on every call. Any other parsed environment value returns
 * an empty string instead of an error. The access-provider key does not depend on the environment
 * and is read from a static member.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.KeyCodeConverters;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    /// <summary>
    /// Maps an environment name to its warranty keys held by TorritixServerAccessProvider.
    /// </summary>
    public class WarrantyKeyProvider : IWarrantyKeyProvider
    {
        /// <summary>
        /// Provides API key for particular environment type
        /// </summary>
        /// <param name="environmentType"></param>
        /// <returns>API key</returns>
        public string GetEapiKey(string environmentType)
        {
            // EnumUtility decides how an unknown or differently cased name parses; whatever it
            // returns outside the three cases below falls to the default.
            var environment = EnumUtility<EEnvironmentType>.Parse(environmentType);
            switch (environment)
            {
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITWarrantyEApiKey;

                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODWarrantyEApiKey;

                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATWarrantyEApiKey;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Provides server key for particular environment type
        /// </summary>
        /// <param name="environmentType"></param>
        /// <returns>Server key</returns>
        public string GetServerKey(string environmentType)
        {
            // Same environment mapping as GetEapiKey, but returns the access-card values as the
            // server key.
            var environment = EnumUtility<EEnvironmentType>.Parse(environmentType);
            switch (environment)
            {
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITWarrantyAccessCard;

                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODWarrantyAccessCard;

                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATWarrantyAccessCard;

                default:
                    return string.Empty;
            }
        }

        public string GetAccessProviderKey()
        {
            return TorritixServerAccessProvider.AccessProviderKey;
        }

    }
}
