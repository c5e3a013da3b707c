using System;

/// <summary>
/// A status message passed from an engine or the manager to listeners. The level is free text, for
/// example "Info".
/// </summary>
public class LoggerEventArgs : EventArgs
{
    /// <summary>
    /// Human‑readable status message.
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// When the status change happened.
    /// </summary>
    public DateTime Timestamp { get; }

    /// <summary>
    /// “Info”, “Debug”, “Warning”, etc.—just in case you want to filter by severity.
    /// </summary>
    public string Level { get; }

    public LoggerEventArgs(string message, string level = "Info")
    {
        Message = message;
        Level = level;
        // Local time of construction, not of the event it describes.
        Timestamp = DateTime.Now;
    }
}
