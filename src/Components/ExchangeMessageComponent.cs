/*
 * Loads the published comments attached to a task and renders them oldest first in an
 * exchange-message view. The comment service is queried by application id, with the view model's
 * TaskId as the object id, and the view path defaults when the model leaves it empty.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Communication.Business;
using GALREVAN.CommentService.PublicApis;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.Common;
using GALREVAN.PortalModules.Ticket.Models;

namespace GALREVAN.PortalModules.Ticket.Components;
public class ExchangeMessageComponent : BaseMvcComponent
{
    private readonly ICommentService _commentService;
    public ExchangeMessageComponent(TenantSettings tenantSettings, ICommentService commentService) : base(tenantSettings)
    {
         _commentService = commentService;
    }
    

    public async Task<IViewComponentResult> InvokeAsync(ExchangeMessageViewModel viewModel)
    {
        var appId = GetApplicationId();
        var systemAccount = RequestUserUtils.CreateRequestUser(GetApplicationId(),
            Constants.UserConstants.AnonymousUserId, "Anonymous");
        systemAccount.IsSuperUser = true;
        var taskId = viewModel.TaskId;
        // Only comments flagged as published for this task's id are requested.
        var queryComment = new CommentQueryModel()
        {
            IsPublish = true,
            ObjectId = taskId
        };
        var commentPagination = await _commentService.GetAllAsync(appId, queryComment);
        // Sorting by CreatedOnDate puts the conversation in chronological order, whatever order
        // the service returns it in.
        viewModel.CommentEntities = commentPagination.Content.OrderBy(c=>c.CreatedOnDate).ToList();
        if (string.IsNullOrEmpty(viewModel.ViewMvc))
        {
            viewModel.ViewMvc = "~/Views/PortalModules/ExchangeMessage/ExchangeMessage.cshtml";
        }

        return View(viewModel.ViewMvc, viewModel);
    }
}
