/*
 * Prepares the ticket view. Flags on the view model decide whether a category list, a project
 * list, both or neither are loaded, and the view is then rendered at ViewPath or a default path.
 * Categories are read by application id and category type, and projects by application id with an
 * anonymous actor marked super user.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.Common;
using GALREVAN.PortalModules.Ticket.Models;
using GALREVAN.ProjectManagement.Business;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Components;

public class TicketComponent : BaseMvcComponent
{
    private readonly IBaseCategoryService _baseCategoryService;
    private readonly IProjectService _projectService;

    public TicketComponent(TenantSettings tenantSettings,
        IBaseCategoryService baseCategoryService, IProjectService projectService) : base(tenantSettings)
    {
        _baseCategoryService = baseCategoryService;
        _projectService = projectService;
    }

    public async Task<IViewComponentResult> InvokeAsync(TicketViewModel viewModel)
    {
        var appId = GetApplicationId();
        var anonymousActor =
            RequestUserUtils.CreateRequestUser(GetApplicationId(), Constants.UserConstants.AnonymousUserId, "Anonymous");
        anonymousActor.IsSuperUser = true;
        // A null model is replaced so the rest of the method can read its flags and set its
        // fields.
        if (viewModel == null)
        {
            viewModel = new TicketViewModel();
        }

        if (viewModel.UsedCategory)
        {
            // When no type is given, the category type "it-helpdesk-service" is used, and only the
            // first page of up to 100 categories is read.
            viewModel.Type ??= "it-helpdesk-service";

            var queryOptions = new BaseCategoryQueryModel
            {
                CurrentPage = 1,
                PageSize = 100
            };
            var result =
                await _baseCategoryService.GetAllAsync(appId, viewModel.Type, queryOptions);

            viewModel.BaseCategory = result.Content.ToList();
        }

        if (viewModel.UsedProject)
        {
            // Projects come from the first page of up to 999, read with the anonymous super-user
            // actor created above.
            var queryOptions = new ProjectQueryModel()
            {
                CurrentPage = 1,
                PageSize = 999
            };

            var projects =
                await _projectService.GetAllAsync(appId, queryOptions, anonymousActor);
            viewModel.ProjectViewModel = projects.Content.ToList();
        }

        if (string.IsNullOrEmpty(viewModel.ViewPath))
        {
            viewModel.ViewPath = "~/Views/PortalModules/Ticket/Ticket.cshtml";
        }

        return View(viewModel.ViewPath, viewModel);
    }
}
