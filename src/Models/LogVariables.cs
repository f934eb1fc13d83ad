/*
 * Declares two constant strings: a change-status key and a status label.
 */
namespace GALREVAN.PortalModules.Ticket.Models;

public static class LogVariables
{
    public const string ChangeStatus = "ChangeStatus";
    public const string Status = "Trạng thái";
}
