/*
 * Plain data holder that pairs a view path and a list of comment entities with a task Guid.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Models
{
    public class ExchangeMessageViewModel
    {

        public string ViewMvc { get; set; }

        public List<CommentEntity> CommentEntities { get; set; }

        public Guid TaskId { get; set; }
    }
}
