// Stand-in for the SupportAssist client framework: plug-in attributes, plug-in information
// and the agent interface that the plug-in is created with.

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks the class that the agent creates as a plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string? Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptorAttribute : Attribute
    {
        public string? Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        public string? Name { get; set; }
        public string? Website { get; set; }
        public string? Support { get; set; }
    }

    /// <summary>
    /// The interface through which the agent calls the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(Type interfaceType) => InterfaceType = interfaceType;

        public Type InterfaceType { get; }
    }

    /// <summary>
    /// Another plug-in that must be loaded before this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string? Id { get; set; }
        public string? Version { get; set; }
    }
}

namespace Torritix.Client.Framework.Common.Enumerations
{
    public enum EServiceType
    {
        WarrantyPlugIn
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// What a plug-in tells the agent about itself.
    /// </summary>
    public class AgentPluginInfo
    {
        public string? PluginName { get; set; }
        public Guid PluginGuid { get; set; }
        public string? PluginVersion { get; set; }
        public string? PluginDescription { get; set; }
        public string? PluginApiVersion { get; set; }
        public bool PluginEnabled { get; set; }
    }
}

namespace Torritix.Client.Framework.Interfaces
{
    public class EventManagerArgs : EventArgs
    {
        public object? Tag { get; set; }
    }

    /// <summary>
    /// The agent that hosts the plug-ins.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// The agent's own plug-ins (data store, scheduler, notification manager).
        /// </summary>
        IEnumerable<object> InternalPlugins { get; }

        void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);
    }
}
