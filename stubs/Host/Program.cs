// Stand-in for the SupportAssist agent's start: finds the warranty plug-in by its [Plugin]
// attribute, creates and starts it, runs the jobs named on the command line and stops it.
using System.Reflection;
using System.Text.Json;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Host
{
    public static class Program
    {
        #region Private Members

        private const string PluginAssemblyName = "Torritix.SupportAssist.Client.Plugin.Entitlements";

        #endregion

        #region Public Methods

        /// <summary>
        /// Host STORE.json JOB...
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Host STORE.json JOB...");
                return 2;
            }
            var agent = new Agent(args[0]);
            IWarranty? plugin = await StartPluginAsync(agent);
            if (plugin == null)
            {
                return 1;
            }
            foreach (string job in args.Skip(1))
            {
                try
                {
                    Console.WriteLine($"{job}: {JsonSerializer.Serialize(await RunJobAsync(agent, plugin, job), CentralDataStore.JsonOptions)}");
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine($"{job}: {ex.Message}");
                }
            }
            plugin.OnStopPlugin();
            return 0;
        }

        /// <summary>
        /// Creates the plug-in with the agent and starts it; null when it has not registered its
        /// WarrantyChange event within ten seconds.
        /// </summary>
        public static async Task<IWarranty?> StartPluginAsync(Agent agent)
        {
            Type pluginType = Assembly.Load(PluginAssemblyName).GetTypes().First(type => type.GetCustomAttribute<PluginAttribute>() != null);
            var plugin = (IWarranty)Activator.CreateInstance(pluginType, agent)!;
            var info = plugin.GetAgentPluginInfo();
            Console.WriteLine($"plug-in: {info.PluginName} {info.PluginGuid} version {info.PluginVersion}, service {await plugin.GetServiceTypeAsync()}");
            plugin.OnStartPlugin();
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!agent.IsRegisteredForEvent(ECentralDataStoreEvents.WarrantyChange.ToString()))
            {
                if (DateTime.Now > deadline)
                {
                    Console.Error.WriteLine("The plug-in did not register its WarrantyChange event in time.");
                    return null;
                }
                await Task.Delay(20);
            }
            return plugin;
        }

        /// <summary>
        /// Runs one job and returns its result; an unknown job throws ArgumentException.
        /// </summary>
        public static async Task<object?> RunJobAsync(Agent agent, IWarranty plugin, string job)
        {
            int colon = job.IndexOf(':');
            string name = colon < 0 ? job : job[..colon];
            string argument = colon < 0 ? string.Empty : job[(colon + 1)..];
            return job switch
            {
                "warranty" => await plugin.GetWarrantyAsync(),
                "warranty:force" => await plugin.GetWarrantyAsync(true),
                "list" => await plugin.GetWarrantyListAsync(),
                "list:force" => await plugin.GetWarrantyListAsync(true),
                "longest" => await plugin.GetLongestWarrantyExpiryDateAsync(),
                "dss" => await plugin.GetActiveDSSSubscriptionAsync(),
                "cdm" => await plugin.GetCDMSubscriptionDetailsAsync(),
                "before-expiry" => await plugin.GetWarrantyDetailsBeforeExpiryAsync(),
                "valid" => await plugin.IsWarrantyStatusValidAsync(),
                "privacy" => await plugin.TorritixPrivacyProtectionVisibilityAsync(agent.PolicyManager),
                "retry" => agent.Scheduler.Fire("RetryWarranty"),
                _ when name == "premium" && colon > 0 => await plugin.TorritixPremiumServiceVisibilityAsync(argument),
                _ when name == "prosupportplus" && colon > 0 => await plugin.CheckProSupportPlusUpgradeEligibleAsync(argument),
                _ when name == "dss-tile" && colon > 0 => await plugin.DSSVisibilityAsync(agent.PolicyManager, argument),
                _ => throw new ArgumentException("unknown job")
            };
        }

        #endregion
    }
}
