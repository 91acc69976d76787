namespace ZALTALIA.Core.Messages
{
    /// <summary>
    /// Sent with MessagingCenter ("ServiceStarted") to start the platform's background location service
    /// </summary>
    public class StartServiceMessage
    {
    }

    /// <summary>
    /// Sent with MessagingCenter ("ServiceStopped") to stop the platform's background location service
    /// </summary>
    public class StopServiceMessage
    {
    }
}
