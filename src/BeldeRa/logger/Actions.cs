/*
 * Plain data class for an action record: an Id, fk_logger_id, an ActionType code, SilenceSeconds,
 * ten string flag fields and an Activated switch. It has no behaviour of its own.
 */
namespace BeldeRa.logger
{
	public class Actions
	{
		public int Id { get; set; }
		public int fk_logger_id { get; set; }
		public int ActionType { get; set; }
		public double SilenceSeconds { get; set; }
		public string ActionFlags1 { get; set; }
		public string ActionFlags2 { get; set; }
		public string ActionFlags3 { get; set; }
		public string ActionFlags4 { get; set; }
		public string ActionFlags5 { get; set; }
		public string ActionFlags6 { get; set; }
		public string ActionFlags7 { get; set; }
		public string ActionFlags8 { get; set; }
		public string ActionFlags9 { get; set; }
		public string ActionFlags10 { get; set; }        
		public bool Activated { get; set; }
	}
}
