// Stand-in for the SupportAssist agent's notification manager: prints each notification and
// keeps it for the host to read.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Host
{
    public class NotificationManager : INotificationManager
    {
        public List<ENotificationName> Sent { get; } = new();

        public Task ProcessNotificationAsync(ENotificationName notificationName, string payload)
        {
            lock (Sent)
            {
                Sent.Add(notificationName);
            }
            Console.WriteLine($"notification: {notificationName}");
            return Task.CompletedTask;
        }
    }
}
