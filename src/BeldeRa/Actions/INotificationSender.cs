/*
 * Contract the notification hub sends through, with one method per notification kind, each taking
 * a cancellation token; disposing it releases the transport.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRa.Actions
{
    public interface INotificationSender : IDisposable
    {
        Task SendAudioLevelNotificationAsync(AudioLevelNotification notification, CancellationToken cancellationToken);
        Task SendSilenceNotificationAsync(SilenceNotification notification, CancellationToken cancellationToken);
    }
}
