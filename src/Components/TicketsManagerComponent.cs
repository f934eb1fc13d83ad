/*
 * Lists the tickets a user created in the project with code "HTKH", five per page. The application
 * id comes from the query model when it is not empty, and otherwise from the component. The
 * project is looked up with the user as a super-user actor. Tasks are read in one large page,
 * filtered to that project and creator, mapped to view models and paged in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.Common;
using GALREVAN.PortalModules.Ticket.Helper;
using GALREVAN.PortalModules.Ticket.Models;
using GALREVAN.ProjectManagement.Business;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Components;
public class TicketsManagerComponent : BaseMvcComponent
{
    private IProjectService _projectService;
    private ITaskService _taskService;

    public TicketsManagerComponent(TenantSettings tenantSettings, IProjectService projectService, ITaskService taskService) : base(tenantSettings)
    {
        _projectService = projectService;
        _taskService = taskService;
    }
    public async Task<IViewComponentResult> InvokeAsync(TicketsQueryModel projectManagementViewModel)
    {
        var appId = projectManagementViewModel.ApplicationId != Guid.Empty ? projectManagementViewModel.ApplicationId :GetApplicationId();
        var projectQuery = new ProjectQueryModel()
        {
            ActorUser = projectManagementViewModel.User.UserId,
        };
        var actor = projectManagementViewModel.User;
        // This sets IsSuperUser on the query model's own User object, which is also passed on to
        // the view model below.
        actor.IsSuperUser = true;
        var taskQuery = new TaskQueryModel()
        {
            CurrentPage = 1,
            PageSize = 10000
        };
        var project = await _projectService.FindByCodeAsync(appId, "HTKH", actor);
         var pagination = ToPagination(
            AutoMapperUtils.AutoMap<PmTask, TaskViewModel>(
                (await _taskService.ListAllAsync(appId, taskQuery)).Where(m => project != null && m.CreatedByUserId == projectManagementViewModel.User.UserId 
                                                                               && m.ProjectId ==
                                                                               project.Id).ToList()),
            projectManagementViewModel.CurrentPage, 5);
        
        var resData = new TicketListViewModel
        {
            AllTask = pagination,
            User = projectManagementViewModel.User,
            UserEmail = projectManagementViewModel.UserEmail
        };
        // A null ViewPath selects the default list view, while an empty string is used as it is.
        var viewPath = projectManagementViewModel.ViewPath ?? "~/Views/PortalModules/TicketsList/TicketPage.cshtml";
        return View(viewPath, resData);
    }
    
    /// <summary>
    /// Counts the whole sequence, then skips the earlier pages; for currentPage 3 and pageSize 5 it
    /// skips 10 items and takes up to 5.
    /// </summary>
    private static Pagination<T> ToPagination<T>(IEnumerable<T> source, int currentPage, int pageSize)
    {
        var totalCount = source.Count();
        return new Pagination<T>(
            source.Skip((currentPage - 1) * pageSize).Take(pageSize),
            totalCount,
            currentPage,
            pageSize);
    }
}
