/*
 * Publishes notifications as UTF-8 JSON to a RabbitMQ fanout exchange. Instances come only from
 * CreateAsync, which opens a connection and channel and declares the exchange before handing them
 * to the private constructor. The sender then owns both and closes them in Dispose. Both send
 * methods serialize the whole notification with Newtonsoft and publish with an empty routing key,
 * which a fanout exchange ignores when copying the message to every bound queue.
 */
using System.Threading.Tasks;
using RabbitMQ.Client;
using Newtonsoft.Json;
using System.Threading;
using System.Text;
using System;

namespace BeldeRa.Actions
{
    public class RabbitMQNotificationSender : INotificationSender
    {
        private readonly IConnection _connection;
        private readonly IChannel _channel;
        private readonly string _exchangeName;

        /// <summary>
        /// The constructor is private so every instance holds an open channel on an exchange that
        /// has already been declared.
        /// </summary>
        private RabbitMQNotificationSender(IConnection connection, IChannel channel, string exchangeName)
        {
            _connection = connection;
            _channel = channel;
            _exchangeName = exchangeName;
        }

        // Factory method for clean creation of channel + exchange
        public static async Task<RabbitMQNotificationSender> CreateAsync(
            string hostName, string exchangeName, CancellationToken cancellationToken = default)
        {
            var factory = new ConnectionFactory { HostName = hostName };
            var connection = await factory.CreateConnectionAsync(cancellationToken);
            IChannel channel = null;
            try
            {
                channel = await connection.CreateChannelAsync(cancellationToken: cancellationToken);

                // Redeclaring an existing exchange with the same settings has no effect. With
                // durable set to false, the exchange does not survive a broker restart.
                await channel.ExchangeDeclareAsync(
                    exchange: exchangeName,
                    type: "fanout",
                    durable: false,
                    autoDelete: false,
                    cancellationToken: cancellationToken
                );
            }
            catch
            {
                // A failed set-up closes what it opened before the error goes on to the caller.
                channel?.Dispose();
                // The connection is closed after the channel, then the original exception is
                // rethrown unchanged.
                connection.Dispose();
                throw;
            }

            return new RabbitMQNotificationSender(connection, channel, exchangeName);
        }

        public async Task SendAudioLevelNotificationAsync(AudioLevelNotification notification, CancellationToken cancellationToken)
        {
            // The JSON carries the notification's public properties; for silence messages this
            // includes the Recipients list.
            var json = JsonConvert.SerializeObject(notification);
            var body = Encoding.UTF8.GetBytes(json);

            // With mandatory false, a message that reaches no bound queue is dropped by the broker
            // without notice.
            await _channel.BasicPublishAsync(
                exchange: _exchangeName,
                routingKey: "",
                mandatory:false,
                body: body,
                cancellationToken: cancellationToken
            );
        }

        public async Task SendSilenceNotificationAsync(SilenceNotification notification, CancellationToken cancellationToken)
        {
            var json = JsonConvert.SerializeObject(notification);
            var body = Encoding.UTF8.GetBytes(json);

            await _channel.BasicPublishAsync(
                exchange: _exchangeName,
                routingKey: "",
                mandatory: false,
                body: body,
                cancellationToken: cancellationToken
            );
        }

        public void Dispose()
        {
            // The channel is closed before the connection it runs on.
            _channel?.Dispose();
            _connection?.Dispose();
        }
    }
}
