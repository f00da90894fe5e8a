// Stand-in for the SupportAssist client framework: the resolver of the agent's internal
// plug-ins.
using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    public interface IPluginResolver
    {
        object? GetInternalPlugin(IAgent agent, Type pluginType);
    }

    public class PluginResolver : IPluginResolver
    {
        /// <summary>
        /// The agent's internal plug-in that is of the given type, or null.
        /// </summary>
        public object? GetInternalPlugin(IAgent agent, Type pluginType) =>
            agent.InternalPlugins.FirstOrDefault(pluginType.IsInstanceOfType);
    }
}
