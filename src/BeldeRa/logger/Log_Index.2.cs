/*
 * Plain data record with an Id, fk_logger_id, a filename, and start and end dates.
 */
using System;

namespace BeldeRa.logger
{
    public class Log_Index
    {
        public int Id { get; set; }
        public int fk_logger_id { get; set; }
        public string filename { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
    }
}
