/*
 * Row types for contacts and logger-contact links; contacts compare and hash by Id alone.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BeldeRa.Data
{
    [Table("contact")]
    public class Contact
    {
        public int Id { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string SmsNumber { get; set; }

        public override string ToString() => FullName;

        /// <summary>
        /// Other fields are ignored, so all unsaved contacts, each with Id 0, equal one another.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Contact c)
                return c.Id == Id;
            return false;
        }

        public override int GetHashCode() => Id.GetHashCode();
    }
    public class LoggerContact
    {
        public int LoggerId { get; set; }
        public int ContactId { get; set; }
    }
}
