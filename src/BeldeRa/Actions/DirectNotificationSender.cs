/*
 * Sends silence notifications as emails through the Email client, one email to each contact on the
 * notification's own Recipients list. Audio-level notifications are accepted and dropped. Send
 * failures are logged per recipient rather than thrown, so one bad address does not stop the rest.
 */
using BeldeRa.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRa.Actions
{
    /// <summary>
    /// Sends silence notifications directly via the configured Email service.
    /// </summary>
    public class DirectNotificationSender : INotificationSender
    {
        private NLog.Logger _logger = NLog.LogManager.GetLogger("DirectNotificationSender");

        private readonly Email _emailClient;
        private readonly IList<Contact> _recipients;

        public DirectNotificationSender(
            Email emailClient,
            IEnumerable<Contact> recipients)
        {
            _emailClient = emailClient ?? throw new ArgumentNullException(nameof(emailClient));
            if (recipients == null) throw new ArgumentNullException(nameof(recipients));
            // The given sequence is enumerated once into a new list, so later changes to the
            // caller's collection do not reach this instance.
            _recipients = new List<Contact>(recipients);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Audio-level notifications are not sent by email.
        /// </summary>
        public Task SendAudioLevelNotificationAsync(
            AudioLevelNotification notification,
            CancellationToken cancellationToken)
        {
                // Returns an already completed task, so the hub's one-second audio flushes finish
                // at once with nothing sent.
                return Task.CompletedTask;
        }

        /// <summary>
        /// Format and send an email for a silence notification to each of its recipients.
        /// </summary>
        public async Task SendSilenceNotificationAsync(
            SilenceNotification notification,
            CancellationToken cancellationToken)
        {
            // A null notification is rejected before anything is logged or formatted.
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));


            _logger.Info("DirectNotification - email - send");
            // N0 rounds the duration to a whole number with the current culture's group
            // separators, so 90.6 seconds becomes "91s" and 1234 becomes "1,234s" in en-US.
            var subject = $"[Alert] Silence detected: {notification.DurationSeconds:N0}s"; 
            // IsSilent false means the audio has come back, so the alert subject is replaced by
            // the cleared one while the body keeps the same layout.
            if(!notification.IsSilent)
            {
                subject = "[Cleared] Audio has restored";
            }
            // The body is the notification's message, a blank line, then the monitoring timestamp.
            var body = notification.Message + "\n\n" +
                           $"Monitoring Timestamp: {notification.Timestamp:yyyy‑MM‑dd HH:mm:ss}";
                                // Use the per‑notification recipient list
                var recipientList = notification.Recipients;
                // A null Recipients list makes Any throw, and that exception reaches the caller;
                // an empty list only logs.
                if (recipientList.Any())
                {
                    foreach (var to in recipientList)
                    {
                        // Each recipient gets its own try block, so a failed or cancelled send is
                        // logged and the loop moves on to the next address.
                        try
                        {
                            _logger.Info("DirectNotification - sending email to {0}", to.EmailAddress);
                            await _emailClient.SendEmailAsync(
                                body,
                                subject,
                                to.EmailAddress,
                                cancellationToken);
                            _logger.Info("DirectNotification - completed send operation");
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Unexpected error sending email to {0}", to.EmailAddress);
                        }
                    }
                }
                else
                {
                    _logger.Info("No recipients were specified for this notification");
                }
        }
    }
}
