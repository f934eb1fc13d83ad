/*
 * Plain data holder for ticket fields such as name, code, topic, status and email; service, other
 * email, description and creation date are nullable.
 */
namespace GALREVAN.PortalModules.Ticket.Models
{
    public class QrDataModel
    {

        public string Name { get; set; }

        public string Code { get; set; }

        public string Topic { get; set; }

        public string Status { get; set; }

        public string Email { get; set; }

        public string? Service { get; set; }

        public string? OtherEmail { get; set; }

        public string? Description { get; set; }

        public DateTime? CreatedOnDate { get; set; }
    }
}
