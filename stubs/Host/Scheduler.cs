// Stand-in for the SupportAssist agent's scheduler: keeps the registered jobs by name and fires
// them on demand as agent events; it has no timers.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Host
{
    public class Scheduler(Agent agent) : IScheduler
    {
        #region Private Members

        private readonly Dictionary<string, SchedulerConfiguration> _jobs = new();

        #endregion

        #region Public Methods

        public Task RegisterOrUpdateAsync(SchedulerConfiguration configuration, string jobName, decimal delay, bool runNow = false)
        {
            lock (_jobs)
            {
                _jobs[jobName] = configuration;
            }
            return Task.CompletedTask;
        }

        public Task UnRegisterAsync(string jobName)
        {
            lock (_jobs)
            {
                _jobs.Remove(jobName);
            }
            return Task.CompletedTask;
        }

        public bool IsRegistered(string jobName)
        {
            lock (_jobs)
            {
                return _jobs.ContainsKey(jobName);
            }
        }

        /// <summary>
        /// Raises the agent's event of a registered job; false when the job is not registered.
        /// </summary>
        public bool Fire(string jobName, object? tag = null)
        {
            if (!IsRegistered(jobName))
            {
                return false;
            }
            agent.RaiseEvent(jobName, tag);
            return true;
        }

        #endregion
    }
}
