/*
 * Builds an activity log for one object by fetching its log entries by ObjectId and turning each
 * entry that has fields into a row of user, time at offset zero and detail text. The rows are
 * rendered together with the query model's current status and task, using the query model's view
 * path or a default activity-log view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.MvcModules;
using GALREVAN.PortalModules.Ticket.Helper;
using GALREVAN.PortalModules.Ticket.Models;

namespace GALREVAN.PortalModules.Ticket.Components;

public class LogTicketComponents : BaseMvcComponent
{
    private readonly ILogService _logService;

    public LogTicketComponents(TenantSettings tenantSettings, ILogService logService) : base(tenantSettings)
    {
        _logService = logService;
    }
    public async Task<IViewComponentResult> InvokeAsync(LogStatusQueryModel model)
     {
        
        // Only one page of up to 99 entries is requested for the object.
        var query = new LogQueryModel()
        {
            ObjectId = model.LogQuery.ObjectId,
            PageSize = 99
        };
        var logResult = await _logService.GetAllAsync(query, new RequestUser());
        // Entries whose Fields is null are dropped. A missing "username" field gives "Unknown".
        // The timestamp is shifted to offset zero before taking its DateTime, so 10:00+07:00
        // becomes 03:00.
        var resData = logResult.Content.Where(x => x?.Fields != null)
            .Select(x => new LogDetailsModel()
            {
                UserUpdate = x.Fields
                    .FirstOrDefault(fields => fields.Key == "username").Value?.ToString() ?? "Unknown",
                TimeUpdateLog = x.Timestamp.ToOffset(TimeSpan.Zero).DateTime,
                Detail = ItHelpdeskExtendHelper.GetLogDetails(x.Message ?? string.Empty)
            }).ToList();
        var viewModel = new LogDetailsViewModel()
        {
            DetailsModel = resData,
            CurrentStatus = model.CurrentStatus,
            TaskViewModel = model.TaskViewModel
        };
        if (string.IsNullOrEmpty(model.ViewPath))
        {
            return View("~/Views/PortalModules/TicketDetails/LogTicket/ActivityLog.cshtml", viewModel);
        }
        return View(model.ViewPath, viewModel);
     }
}
