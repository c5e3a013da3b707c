/*
 * Describes one change in a logger's silence state. IsSilent true raises an alert and false clears
 * it, carrying the duration, message, timestamp and the contacts to notify.
 */
using BeldeRa.Data;
using System;
using System.Collections.Generic;

namespace BeldeRa.Actions
{
    public class SilenceNotification : INotification
    {
        public string LoggerName { get; set; }
        public IReadOnlyList<Contact> Recipients { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsSilent {  get; set; }  
        public double DurationSeconds { get; set; }
    }
}
