/*
 * Holds the data for one ticket: its Guid, name, code, creation date, email, topic, status and
 * content, the related task, optional image URLs and file entities, and a view path.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Models
{
    public class TicketDetailViewModel
    {

        public string ViewMvc { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public DateTime? CreatedOnDate { get; set; }

        public string Email { get; set; }

        public string Topic { get; set; }

        public string Status { get; set; }

        public string Content { get; set; }

        public TaskViewModel TaskViewModel { get; set; }

        public List<string>? ListImgUrl { get; set; }

        public List<FileEntity> FileEntities { get; set; }
    }
}
