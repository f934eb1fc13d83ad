/*
 * Data classes for log display: LogDetail holds a log type with old and new values,
 * LogDetailsModel adds the user and time, and LogDetailsViewModel groups entries with a status
 * string and a task.
 */
namespace GALREVAN.PortalModules.Ticket.Models
{
    public class LogDetailsModel
    {

        public LogDetail Detail { get; set; }

        public string UserUpdate { get; set; }

        public DateTime TimeUpdateLog { get; set; }
    }

    public class LogDetailsViewModel
    {

        public List<LogDetailsModel> DetailsModel { get; set; }

        public string CurrentStatus { get; set; }

        public ProjectManagement.Models.TaskViewModel TaskViewModel { get; set; }
    }

    public class LogDetail
    {

        public string LogType { get; set; }

        public string OldDetail { get; set; }

        public string NewDetail { get; set; }
    }
}
