/*
 * Bundles the inputs for a status log query: a framework log query, a view path, the current
 * status string and the task.
 */
using GALREVAN.Framework.Logging.Models;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Models
{
    public class LogStatusQueryModel
    {

        public LogQueryModel LogQuery { get; set; }
        public string ViewPath { get; set; }
        
        public string CurrentStatus { get; set; }

        public TaskViewModel TaskViewModel { get; set; }
    }
}
