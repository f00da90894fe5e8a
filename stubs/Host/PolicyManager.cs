// Stand-in for the SupportAssist agent's policy manager: answers a feature's state from the
// data file.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Host
{
    public class PolicyManager(CentralDataStore dataStore) : IPolicyManager
    {
        /// <summary>
        /// The state stored for the feature; a feature that is not stored is off.
        /// </summary>
        public Task<bool> GetFeatureStateAsync(EFeatureName featureName, ELaunchContext launchContext) =>
            Task.FromResult(dataStore.Load().FeatureStates.TryGetValue(featureName.ToString(), out bool enabled) && enabled);
    }
}
