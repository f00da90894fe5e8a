// Stand-in for the SupportAssist agent: holds its internal plug-ins and raises the events that
// plug-ins register for.
using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.Host
{
    /// <summary>
    /// The agent with its internal plug-ins, over one data file.
    /// </summary>
    public class Agent : IAgent
    {
        #region Private Members

        private readonly Dictionary<string, EventHandler<EventManagerArgs>> _handlers = new();

        #endregion

        #region Properties

        public Scheduler Scheduler { get; }
        public CentralDataStore DataStore { get; }
        public NotificationManager NotificationManager { get; }
        public PolicyManager PolicyManager { get; }
        public IEnumerable<object> InternalPlugins { get; }

        #endregion

        #region Public Methods

        public Agent(string storePath)
        {
            Scheduler = new Scheduler(this);
            DataStore = new CentralDataStore(storePath, Scheduler);
            NotificationManager = new NotificationManager();
            PolicyManager = new PolicyManager(DataStore);
            InternalPlugins = new object[] { DataStore, Scheduler, NotificationManager };
        }

        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                _handlers[eventName] = _handlers.TryGetValue(eventName, out var existing) ? existing + handler : handler;
            }
        }

        public bool IsRegisteredForEvent(string eventName)
        {
            lock (_handlers)
            {
                return _handlers.ContainsKey(eventName);
            }
        }

        /// <summary>
        /// Calls the handlers registered for the event, with the tag.
        /// </summary>
        public void RaiseEvent(string eventName, object? tag)
        {
            EventHandler<EventManagerArgs>? handler;
            lock (_handlers)
            {
                _handlers.TryGetValue(eventName, out handler);
            }
            handler?.Invoke(this, new EventManagerArgs { Tag = tag });
        }

        #endregion
    }
}
