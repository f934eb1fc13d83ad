/*
 * Looks up a ticket by its code, fills the detail view model with the task's id, name, status,
 * contact fields and attachments, and then renders the detail view. The task is read through an
 * anonymous actor marked super user. Attachments are split into document files (doc, pdf, txt),
 * which are kept as entities, and all other files, which are kept only as image URLs. Any
 * exception is logged, and the shared error view is rendered with the exception message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Identity.Common;
using GALREVAN.PortalModules.Ticket.Helper;
using GALREVAN.PortalModules.Ticket.Models;
using GALREVAN.ProjectManagement.Business;

namespace GALREVAN.PortalModules.Ticket.Components;

public class TicketDetailComponent : BaseMvcComponent
{
    private readonly ITaskService _taskService;
    private readonly ILogger<TicketDetailComponent> _logger;
    private readonly IFileService _fileService;

    public TicketDetailComponent(TenantSettings tenantSettings, ITaskService taskService, IFileService fileService, ILogger<TicketDetailComponent> logger) : base(tenantSettings)
    {
        _taskService = taskService;
        _logger = logger;
        _fileService = fileService;
    }
    
    public async Task<IViewComponentResult> InvokeAsync(TicketDetailViewModel viewModel)
    {
        var appId = GetApplicationId();
        var systemAccount = RequestUserUtils.CreateRequestUser(GetApplicationId(),
            Constants.UserConstants.AnonymousUserId, "Anonymous");
        systemAccount.IsSuperUser = true;
        try
        {
            var resData = await _taskService.FindByCodeAsync(appId, viewModel.Code, systemAccount);
            // When no task matches the code, the model keeps its incoming values and the view is
            // still rendered.
            if (resData != null)
            {
                viewModel.Id = resData.Id;
                viewModel.Topic = resData.Name;
                // The status text comes from the helper that maps the task's status object. Name
                // and Email are read from the task's metadata fields, not from its own properties.
                viewModel.Status = ItHelpdeskExtendHelper.PmStatusEnumToString(resData.StatusObj);
                viewModel.Name = GetMetadataFieldValue(resData, "Name");
                viewModel.Code = resData.Code;
                viewModel.CreatedOnDate = resData.CreatedOnDate;
                viewModel.Email = GetMetadataFieldValue(resData, "Email");
                viewModel.TaskViewModel = resData;
                // Files are looked up as objects related to the task's id.
                var attachedFile =  _fileService.ListFilesByRelatedObjectAsync(appId, resData.Id, new FileQueryModel()).Result;
                var listImgUrl = new List<string>();
                var listFileNotImage = new List<FileEntity>();
                foreach (var fileEntity in attachedFile)
                {
                    // Only these three type values count as documents. Every other file is treated
                    // as an image and is kept only if its metadata has a non-empty absolute URI.
                    if (fileEntity.Type == "doc" || fileEntity.Type == "pdf" || fileEntity.Type == "txt")
                    {
                        listFileNotImage.Add(fileEntity);
                        continue;
                    }
                    var urlImage = fileEntity.FileMetadataObject?.AbsoluteUri;
                    if (!string.IsNullOrEmpty(urlImage))
                    {
                        listImgUrl.Add(urlImage);
                    }
                }

                viewModel.ListImgUrl = listImgUrl;
                viewModel.FileEntities = listFileNotImage;
            }

            if (string.IsNullOrEmpty(viewModel.ViewMvc))
            {
                viewModel.ViewMvc = "~/Views/PortalModules/TicketDetails/TicketDetail.cshtml";
            }

            return View(viewModel.ViewMvc, viewModel);
        }
        catch (System.Exception ex)
        {
            _logger.LogError(ex, "Error in TicketDetailComponent.InvokeAsync: {0}", ex.Message);
            return View("~/Views/Shared/Error.cshtml", ex.Message); 
        }
    }

    /// <summary>
    /// Returns FieldValues of the first metadata entry whose FieldName matches exactly, or null
    /// when no entry matches.
    /// </summary>
    private string GetMetadataFieldValue(ProjectManagement.Models.TaskViewModel resData, string fieldName)
    {
        return resData.MetadataContentObjs.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues;
    }
}
