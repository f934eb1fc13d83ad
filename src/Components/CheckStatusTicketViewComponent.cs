/*
 * Renders the check-status ticket view with the model's ErrorMessage set from the request's
 * "error" query value, using a default view path when the model has none.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.MvcModules;
using GALREVAN.PortalModules.Ticket.Models;

namespace GALREVAN.PortalModules.Ticket.Components;
public class CheckStatusTicketViewComponent : BaseMvcComponent
{
    public CheckStatusTicketViewComponent(TenantSettings tenantSettings) : base(tenantSettings)
    {
    }
    public async Task<IViewComponentResult> InvokeAsync(CheckStatusTicketViewModel viewModel)
    {
        var error = Request.Query["error"];
        // A null model is replaced so the error message and view path can still be set and the
        // view rendered.
        if(viewModel == null)
        {
            viewModel = new CheckStatusTicketViewModel();
        }
        viewModel.ErrorMessage = error;
        
        if (string.IsNullOrEmpty(viewModel.ViewMvc))
        {
            viewModel.ViewMvc = "~/Views/PortalModules/Ticket/CheckStatusTicket/CheckStatusTicket.cshtml";
        }
        return View(viewModel.ViewMvc, viewModel);
    }
}
