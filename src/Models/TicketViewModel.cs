/*
 * TicketViewModel carries a ticket's form fields along with category and project lists and their
 * flags. TicketsQueryModel carries the paging, user, view and application parameters for a ticket
 * query.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Models
{
    public class TicketViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public string Email { get; set; }

        public string Topic { get; set; }

        public string Service { get; set; }

        public string Project { get; set; }

        public string Type { get; set; }

        public bool UsedCategory { get; set; }

        public bool UsedProject { get; set; }
        public List<BaseCategoryEntity> BaseCategory { get; set; }

        public List<ProjectViewModel> ProjectViewModel { get; set; }

        public string? ViewPath { get; set; }

        public string? Status { get; set; }

        public string? Comment { get; set; }

        /// <summary>
        /// Stays Guid.Empty unless it is assigned.
        /// </summary>
        public Guid TicketId { get; set; }

    }

    public class TicketsQueryModel
    {
        public RequestUser User { get; set; }

        public string? ViewPath { get; set; }

        public string? ViewName { get; set; }

        public int CurrentPage { get; set; }

        public string? UserEmail { get; set; }

        public Guid ApplicationId { get; set; }

        /// <summary>
        /// Sets only CurrentPage; the other properties keep their defaults, so ApplicationId stays
        /// Guid.Empty until it is assigned.
        /// </summary>
        public TicketsQueryModel(int currentPage)
        {
            this.CurrentPage = currentPage;
        }

        /// <summary>
        /// Leaves CurrentPage at 0.
        /// </summary>
        public TicketsQueryModel()
        {
        }
    }
}
