using System;

/// <summary>
/// Carries an error from one engine up through the manager; the timestamp is taken when the args
/// are built, so it marks when the report was raised.
/// </summary>
public class ErrorEventArgs : EventArgs
{
    /// <summary>
    /// Human‑readable error message.
    /// </summary>
    public string ErrorMessage { get; }

    /// <summary>
    /// Optional underlying exception.
    /// </summary>
    public Exception Exception { get; }

    /// <summary>
    /// When the error occurred.
    /// </summary>
    public DateTime Timestamp { get; }

    /// <summary>
    /// “Error”, “Warning”, etc. Useful for filtering in the UI.
    /// </summary>
    public string Severity { get; }

    public ErrorEventArgs(string errorMessage, Exception exception = null, string severity = "Error")
    {
        ErrorMessage = errorMessage;
        Exception = exception;
        Severity = severity;
        // Local time, not UTC.
        Timestamp = DateTime.Now;
    }
}
