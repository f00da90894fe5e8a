/*
 * Holds one process-wide resolver whose Register builds a dependency-injection container for the
 * warranty plugin once. The container holds configuration read lazily from endPoints.json,
 * key-code conversion, plugin resolution, a REST client, warranty keys, and encryption and
 * certificate helpers. GetInstance hands out the single resolver. Callers must call Register on it
 * before using ServiceProvider, because that property stays null until then.
 */
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.RestFramework.Contracts;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.KeyCodeConverters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.Entitlements
{
    [SupportedOSPlatform("windows")]
    public class WarrantyDependencyResolver
    {
        #region Private Members

        /// <summary>
        /// Guards creation of the single resolver instance in GetInstance and of its provider in
        /// Register.
        /// </summary>
        private static readonly object _syncObject = new();

        /// <summary>
        /// Created on the first GetInstance call and never replaced afterwards.
        /// </summary>
        private static WarrantyDependencyResolver? _resolver = null;

        /// <summary>
        /// Built on the first read of Configuration and reused after that; Register puts this same
        /// instance into the container.
        /// </summary>
        private static IConfigurationRoot? _configuration;

        #endregion 

        #region Properties

        public ServiceProvider ServiceProvider { get; set; } = null!;

        public static WarrantyDependencyResolver GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check stops two
            // threads that both passed the outer check from each creating a resolver.
            if (_resolver == null)
            {
                lock (_syncObject)
                {
                    if (_resolver == null)
                    {
                        _resolver = new WarrantyDependencyResolver();
                    }
                }
            }
            return _resolver;
        }

        public static IConfigurationRoot Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    _configuration = new ConfigurationBuilder()
                                    .AddJsonFile("endPoints.json")
                                    .Build();
                }
                return _configuration;
            }
        }


        #endregion

        #region Public Methods

        public ServiceProvider Register()
        {
            var serviceCollection = new ServiceCollection();

            // The null test sits inside the lock so that concurrent first calls build only one
            // provider. Later calls skip registration, leave the new collection unused, and return
            // the existing provider.
            lock (_syncObject)
            {
                if (ServiceProvider == null)
                {
                    serviceCollection.AddSingleton(Configuration);
                    serviceCollection.AddSingleton<IKeyCodeConverter, KeyCodeConverter>();
                    serviceCollection.AddSingleton<IPluginResolver, PluginResolver>();
                    serviceCollection.AddRestClient();
                    serviceCollection.AddSingleton<IWarrantyKeyProvider, WarrantyKeyProvider>();
                    serviceCollection.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
                    serviceCollection.AddSingleton<ICertificateUtility, CertificateUtility>();
                    ServiceProvider = serviceCollection.BuildServiceProvider();
                }
            }
            return ServiceProvider;
        }


        #endregion 


    }
}
