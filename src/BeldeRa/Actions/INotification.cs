namespace BeldeRa.Actions
{
    /// <summary>
    /// Marker for the notifications that CentralNotificationHub queues.
    /// </summary>
    public interface INotification
    {
    }
}
