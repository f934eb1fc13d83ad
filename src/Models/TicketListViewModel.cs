/*
 * Groups a paginated set of tasks, a separate list of customer tasks, the requesting user and an
 * optional email.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Models
{
    public class TicketListViewModel
    {
        public Pagination<TaskViewModel> AllTask { get; set; }
        public List<TaskViewModel> CustomerTask { get; set; }
        public RequestUser User { get; set; }
        public string? UserEmail { get; set; }
    }
}
