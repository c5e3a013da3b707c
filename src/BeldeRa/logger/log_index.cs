/*
 * Same fields as Log_Index, except the logger key is named fk_loggerID.
 */
using System;

namespace BeldeRa.logger
{
	public class log_index
	{
		public int Id { get; set; }
		public int fk_loggerID { get; set; }
		public string filename { get; set; }
		public DateTime start_date { get; set; }
		public DateTime end_date { get; set; }
	}
}
