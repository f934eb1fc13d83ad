/*
 * Plain data holder for a view path, a code and an email, plus an error message that may be null.
 */
namespace GALREVAN.PortalModules.Ticket.Models
{
    public class CheckStatusTicketViewModel
    {

        public string ViewMvc { get; set; }

        public string Code { get; set; }

        public string Email { get; set; }

        public string? ErrorMessage { get; set; }
    }
}
