/*
 * MVC controller for a public support-ticket portal, covering ticket submission, status lookup,
 * feedback comments, status updates, activity logs and notification emails. Submission validates
 * the form, uploads attached files under a fresh Guid, and saves a task whose Id is that same
 * Guid, so the files and the task share one object id. The task is filed under a service category
 * or under the project with code "HTKH". Requester contact data is kept in the task's metadata
 * fields ("Name", "Email", "ParentService", "SupportEmails"), and later steps read those fields
 * back to build email models. Emails are built from HTML templates under the web root during the
 * request and handed to a Hangfire background job, which calls ActionRequestAsync to do the actual
 * sending.
 */
using System.Linq.Expressions;
using System.Web;
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Net.Codecrete.QrCodeGenerator;
using Newtonsoft.Json;
using GALREVAN.Communication.Business;
using GALREVAN.Communication.Entities;
using GALREVAN.EmailService.Business;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Constants;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Enums;
using GALREVAN.Framework.Entities.Metadata.Extensions;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.Logging.Models;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.MvcModules.Controllers;
using GALREVAN.Framework.QRCoder;
using GALREVAN.Framework.SignalRUtils;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Common;
using GALREVAN.ProjectManagement.Business;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.ProjectManagement.Entities.Constants;
using GALREVAN.ProjectManagement.Entities.Enums;
using GALREVAN.ProjectManagement.Models;
using GALREVAN.PortalModules.Ticket.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Constants.Constants;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseCategories.Models;
using GALREVAN.PortalModules.Ticket.Helper;
using TaskStatus = GALREVAN.ProjectManagement.Entities.Constants.TaskStatus;

namespace GALREVAN.PortalModules.Ticket.Controller;

public class TicketController : BaseMvcController
{
    private readonly ILogger<TicketController> _logger;
    private readonly IFileValidator _fileValidator;
    private readonly IFileService _fileService;
    private readonly IBaseCategoryService _baseCategoryService;
    private readonly ITaskService _taskService;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly IEmailService _emailService;
    private readonly ICommentService _commentService;
    private readonly IProjectService _projectService;
    private readonly IUserService _userService;

    private readonly IBroadcaster<TaskViewModel> _taskBroadcaster;
    private readonly ITaskRelationModelFactory _taskRelationModelFactory;
    private readonly ILogService _logService;

    /// <summary>
    /// The injected ILogService arrives as loggingService and is stored in _logService, which
    /// RefreshLogDetails queries.
    /// </summary>
    public TicketController(
        TenantSettings tenantSettings,
        ILogger<TicketController> logger,
        IFileValidator fileValidator,
        IFileService fileService,
        IBaseCategoryService baseCategoryService,
        ITaskService taskService,
        IWebHostEnvironment webHostEnvironment,
        IEmailService emailService,
        ICommentService commentService,
        ILogService loggingService,
        IBroadcaster<TaskViewModel> taskBroadcaster,
        ITaskRelationModelFactory taskRelationModelFactory,
        IProjectService projectService,
        IUserService userService) : base(tenantSettings)
    {
        _logger = logger;
        _fileValidator = fileValidator;
        _fileService = fileService;
        _baseCategoryService = baseCategoryService;
        _taskService = taskService;
        _webHostEnvironment = webHostEnvironment;
        _emailService = emailService;
        _commentService = commentService;
        _taskRelationModelFactory = taskRelationModelFactory;
        _projectService = projectService;
        _userService = userService;

        _taskBroadcaster = taskBroadcaster;
        _logService = loggingService;
    }

    /// <summary>
    /// Returns a redirect path as a plain string rather than an IActionResult, so the caller must
    /// navigate to it. Validation failures and caught exceptions both return "/tao-moi-ticket" with
    /// a URL-encoded error message. Success returns "/tao-moi-thanh-cong" with the ticket code and
    /// email.
    /// </summary>
    [HttpPost]
    public async Task<string> SubmitFormTicket([FromForm] TicketViewModel viewModel)
    {
        var appId = GetApplicationId();
        // A missing Type falls back to "it-helpdesk-service", the category type used when looking
        // up the chosen service.
        viewModel.Type ??= "it-helpdesk-service";
        var files = HttpContext.Request.Form.Files;
        // This Guid is used both as the ObjectId of the uploaded files and as the new task's Id in
        // CreateTask, which ties the attachments to the saved ticket.
        var idTemp = Guid.NewGuid();

        // The "x-userId" claim is read only for authenticated users. Anonymous submitters get a
        // request user built from UserConstants.AnonymousUserId.
        var userId = User.Identity is { IsAuthenticated: true }
            ? User.Claims.FirstOrDefault(x => x.Type == "x-userId")?.Value
            : null;

        var actor = userId is not null
            ? RequestUserUtils.CreateRequestUser(await _userService.FindAsync(appId, Guid.Parse(userId)))
            : RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");

        // Every service call in this action receives this actor with IsSuperUser set, whether the
        // submitter is signed in or anonymous.
        actor.IsSuperUser = true;

        try
        {
            // Validation runs before any upload or save, so an invalid form stores nothing.
            var error = ValidateTicketForm(viewModel);
            if (!string.IsNullOrEmpty(error))
            {
                return "/tao-moi-ticket?error=" + HttpUtility.UrlEncode(error);
            }

            // Files are stored before the task exists. If a later step throws, the files stay
            // stored under idTemp.
            await UploadImage(idTemp, files);
            _logger.LogInformation("Log ticket service: {0}", viewModel.Service);
            TaskViewModel? resData;
            // A non-null Service must be a Guid string. Guid.Parse throws otherwise, and the catch
            // block turns that into an error redirect.
            if (viewModel.Service != null)
            {
                var service =
                    await _baseCategoryService.FindAsync(appId, viewModel.Type,
                        Guid.Parse(viewModel.Service));
                // The service's display name is passed in so the "ParentService" field carries
                // both the Guid (FieldValues) and the readable name (FieldValueTexts).
                var task = await CreateTask(viewModel, idTemp, appId, service.Name);
                AddSupportEmailsToTask(service, task);
                AddUsersToTask(service, task);

                // The service branch sends no confirmation email to the requester. Only the
                // support notification after the if/else applies.
                resData = await _taskService.SaveAsync(appId, task, actor);
            }
            else
            {
                // Without a service, the ticket falls back to the project with code "HTKH". If
                // that project is not found, the task is saved without a ProjectId and with the
                // empty member lists from CreateTask.
                var project =
                    await _projectService.FindByCodeAsync(appId, "HTKH", actor);
                _logger.LogDebug("UserId: {0}", actor.UserId);
                _logger.LogDebug("Project Code: {0}", project?.Code);
                _logger.LogDebug("Project Id: {0}", project?.Id);
                _logger.LogDebug("Project Name: {0}", project?.Name);

                var task = await CreateTask(viewModel, idTemp, appId, "HTKH");
                _logger.LogDebug("Task Code: {0}", task.Code);
                if (project != null)
                {
                    task.ProjectId = project.Id;
                    // Each list is copied into a new List, so later changes to the task's lists do
                    // not alter the project's lists.
                    task.ViewerObj = project.ViewerObj != null ? new List<string>(project.ViewerObj) : new List<string>();
                    task.AssigneeObj = project.AssigneeObj != null ? new List<string>(project.AssigneeObj) : new List<string>();
                    task.ManagementObj = project.ManagementObj != null ? new List<string>(project.ManagementObj) : new List<string>();
                }

                _logger.LogDebug("Task Project Id: {0}", task.ProjectId);
                // These defaults are set only in this branch. Service tickets keep whatever the
                // task service applies on save.
                task.PriorityObj = PriorityEnums.Normal;
                task.EstimateTime = 0;
                task.ActualTime = 0;
                task.StatusObj = TaskStatus.Pending;
                task.MetaContentType = "Support";
                task.FromDate = DateTime.Now;
                resData = await _taskService.SaveAsync(appId, task, actor);

                if (resData != null)
                {
                    var qrData = new QrDataModel()
                    {
                        Code = resData.Code,
                        Email = viewModel.Email
                    };
                    // SendEmails expects a JSON string of QrDataModel, so the code and email are
                    // serialized here. SendEmails redirect result is discarded when it is called
                    // directly like this.
                    var qrModel = JsonConvert.SerializeObject(qrData);
                    await SendEmails(qrModel);
                }
            }

            // This sends only when the saved task has a "SupportEmails" metadata field, which
            // AddSupportEmailsToTask adds in the service branch.
            await SendNotificationSupportEmails(resData);
            return "/tao-moi-thanh-cong?code=" + resData.Code + "&email=" + HttpUtility.UrlEncode(viewModel.Email);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when submit ticket form: {0}", ex.Message);
            var errorMessage = "Có lỗi xảy ra: " + ex.Message;
            return "/tao-moi-ticket?error=" + HttpUtility.UrlEncode(errorMessage);
        }
    }

    [Route("tao-moi-thanh-cong")]
    public async Task<IActionResult> UiTicketSuccess(QrDataModel data)
    {
        var scheme = Request.IsHttps ? "https://" : "http://";
        var host = Request.Host.Value;
        var url = $"{scheme}{host}" + "/chi-tiet-dich-vu";
        var urlCheckStatus = $"{url}?code={HttpUtility.UrlEncode(data.Code)}";
        try
        {
            var qrCode = QrCode.EncodeText(urlCheckStatus, QrCode.Ecc.Medium);
            // The PNG bytes become a base64 data URI, so the view embeds the image inline without
            // a separate image request.
            var qrCodeImageBytes = qrCode.ToPng(60, border: 1);

            var qrCodeImageBase64 = Convert.ToBase64String(qrCodeImageBytes);

            var qrCodeImageUrl = $"data:image/png;base64,{qrCodeImageBase64}";
            var model = new TicketSuccessViewModel()
            {
                QRImageURL = qrCodeImageUrl,
                Code = data.Code ?? "",
                QrDataModel = data ?? new QrDataModel()
            };

            return View("~/Views/PortalModules/Ticket/TicketSuccess.cshtml", model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when create QR code: {0}", ex.Message);
            // QR generation errors redirect back to this same page with the error in the query
            // string.
            return RedirectToErrorPage("tao-moi-thanh-cong", "Có lỗi xảy ra: " + ex.Message);
        }
    }

    [Route("yeu-cau-ho-tro")]
    public async Task<IActionResult> ListTicketAsync(TicketsQueryModel queryModel)
    {
        // An ApplicationId in the query overrides the current application. Guid.Empty means none
        // was supplied.
        var appId = queryModel.ApplicationId != Guid.Empty ? queryModel.ApplicationId : GetApplicationId();
        // If the claim is missing or not a Guid, TryParse leaves userId as Guid.Empty. The user
        // lookup then finds no user, and the visitor is sent to the login page.
        Guid.TryParse(ItHelpdeskExtendHelper.GetClaimValue(HttpContext.User, "x-userId", ""), out var userId);
        var user = await _userService.FindAsync(appId, userId);
        if (user == null)
        {
            return RedirectToAction("UserLogin", "Home");
        }

        // A fresh query model goes to the view. Only the page number is carried over from the
        // request, clamped to at least 1, so 0 or -3 becomes 1.
        var dataQuery = new TicketsQueryModel();
        const string viewPath = "~/Views/Home/ListTicket.cshtml";

        dataQuery.User = RequestUserUtils.CreateRequestUser(user);
        dataQuery.UserEmail = user.Email;
        dataQuery.CurrentPage = queryModel.CurrentPage > 1 ? queryModel.CurrentPage : 1;

        return View(viewPath, dataQuery);
    }

    [HttpPost]
    public async Task<IActionResult> SubmitCheckStatusForm(CheckStatusTicketViewModel viewModel)
    {
        var appId = GetApplicationId();
        var anonymousActor =
            RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");
        anonymousActor.IsSuperUser = true;
        try
        {
            // Starts empty so that the empty-code case and the normal path share one return URL.
            // An empty error leads to the lookup below.
            var error = "";
            if (string.IsNullOrEmpty(viewModel.Code))
            {
                error = "Mã yêu cầu không được để trống!";
            }

            var returnUrl = "/kiem-tra-tinh-trang?error=" + HttpUtility.UrlEncode(error);
            if (string.IsNullOrEmpty(error))
            {
                // The code is only checked for existence here. The detail page at
                // /chi-tiet-dich-vu does its own loading from the code.
                var task =
                    await _taskService.FindByCodeAsync(appId, viewModel.Code,
                        anonymousActor);
                if (task != null)
                {
                    returnUrl = "/chi-tiet-dich-vu?code=" + viewModel.Code;
                }
                else
                {
                    error = "Không thể truy câp, vui lòng nhập lại mã yêu cầu";
                    returnUrl = "/kiem-tra-tinh-trang?error=" + HttpUtility.UrlEncode(error);
                }
            }

            // Both the success and failure targets are local paths, which is what LocalRedirect
            // accepts.
            return LocalRedirect(returnUrl);
        }
        catch (Exception ex)
        {
            return RedirectToErrorPage("kiem-tra-tinh-trang", "Có lỗi xảy ra: " + ex.Message);
        }
    }

    [HttpPost]
    public async Task<IActionResult> SubmitPostFeedback(TicketDetailViewModel viewModel)
    {
        var appId = GetApplicationId();
        var anonymousActor =
            RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");
        anonymousActor.IsSuperUser = true;
        // The "~/" prefix is resolved relative to the application root when the redirect runs.
        var returnUrl = "~/chi-tiet-dich-vu?code=" + viewModel.Code;
        // Empty feedback saves nothing and just returns to the detail page.
        if (string.IsNullOrEmpty(viewModel.Content)) return Redirect(returnUrl);
        // The comment is attached to the ticket via ObjectId = viewModel.Id and is shown under the
        // name the visitor typed in the form.
        var comment = new CommentEntity()
        {
            Message = viewModel.Content,
            IsPublish = true,
            ObjectId = viewModel.Id,
            Userdisplay = viewModel.Name
        };
        try
        {
            await _commentService.SaveAsync(appId, comment, anonymousActor);
            return Redirect(returnUrl);
        }
        catch (Exception ex)
        {
            return RedirectToErrorPage("chi-tiet-dich-vu", "Có lỗi xảy ra: " + ex.Message);
        }
    }

    [Route("chi-tiet-dich-vu")]
    public async Task<IActionResult> UiStatusService(string code)
    {
        // Only the code is passed in. Everything else on the detail page is filled in by the view.
        TicketDetailViewModel model = new TicketDetailViewModel();
        model.Code = code;
        return View("~/Views/PortalModules/TicketDetails/Index.cshtml", model);
    }

    /// <summary>
    /// Reachable as a POST action and also called directly from SubmitFormTicket. Empty or unknown
    /// codes skip sending and still redirect to the success page.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> SendEmails(string qrModel)
    {
        var qrDataModel = new QrDataModel();
        if (!string.IsNullOrEmpty(qrModel))
        {
            // A JSON literal of null deserializes to null, so the fallback keeps qrDataModel
            // non-null for the redirect below.
            qrDataModel = JsonConvert.DeserializeObject<QrDataModel>(qrModel) ?? new QrDataModel();
            var anonymousActor =
                RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");
            anonymousActor.IsSuperUser = true;
            var ticket = await _taskService.FindByCodeAsync(GetApplicationId(), qrDataModel.Code, anonymousActor);
            if (ticket != null)
            {
                // The recipient is taken from the stored ticket's "Email" metadata, not from the
                // email in the posted JSON. The redirect then carries the stored values.
                qrDataModel = new QrDataModel { Code = ticket.Code, Email = GetMetadataFieldValue(ticket, "Email") };
                await HandleSendEmail(qrDataModel, "_EmailTemplate.html");
                TempData["AlertMessage"] = "Hệ thống đã gửi email thông báo đến bạn, vui lòng kiểm tra hộp thư đến!";
            }
        }

        // The model's properties become route values for UiTicketSuccess, which rebuilds the QR
        // code from Code.
        return RedirectToAction("UiTicketSuccess", qrDataModel);
    }

    /// <summary>
    /// Returns true or false to the caller instead of redirecting. Every failure path, including
    /// caught exceptions, yields false.
    /// </summary>
    [HttpPost]
    public async Task<bool> UpdateFormTicket([FromForm] TicketViewModel viewModel)
    {
        var appId = GetApplicationId();
        viewModel.Type ??= "it-helpdesk-service";
        var userId = User.Identity is { IsAuthenticated: true }
            ? User.Claims.FirstOrDefault(x => x.Type == "x-userId")?.Value
            : null;

        var actor = userId is not null
            ? RequestUserUtils.CreateRequestUser(await _userService.FindAsync(appId, Guid.Parse(userId)))
            : RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");


        actor.IsSuperUser = true;
        try
        {
            // The comment is saved before the task is loaded. If a later step fails or returns
            // false, the comment stays stored.
            if (!string.IsNullOrEmpty(viewModel.Comment))
            {
                var comment = new CommentEntity()
                {
                    Message = viewModel.Comment,
                    IsPublish = true,
                    ObjectId = viewModel.TicketId,
                    Userdisplay = viewModel.Name
                };
                var resultComment = await _commentService.SaveAsync(appId, comment, actor);
                if (resultComment == null)
                {
                    return false;
                }
            }

            var requestCurrent = await _taskService.FindAsync(appId, viewModel.TicketId, actor);
            if (requestCurrent == null)
            {
                return false;
            }

            // The status changes only when Status matches one of the two literal strings below.
            // Any other value keeps the current status.
            var newStatus = requestCurrent.StatusObj;
            if (viewModel.Status == "Hoàn thành")
            {
                newStatus = PmStatusEnums.Complete;
            }

            if (viewModel.Status == "Chưa hoàn thành")
            {
                newStatus = PmStatusEnums.Pending;
            }
            // The loaded view model is mapped back to a PmTask entity so it can be saved with the
            // new status.
            var newTask = AutoMapperUtils.AutoMap<TaskViewModel, PmTask>(requestCurrent);
            newTask.StatusObj = newStatus;
            // RootCause is overwritten with the submitted comment on every update, including when
            // the comment is null or empty.
            newTask.RootCause = viewModel.Comment;
            // This overload also receives an empty list of task relations alongside the task.
            var result = await _taskService.SaveAsync(appId, newTask, new List<PmTaskRelation>(), actor);

            await SendNotificationSupportEmails(result);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when update ticket: {0}", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Renders the activity-log partial for one ticket. Unlike the other actions, exceptions are
    /// logged and rethrown rather than turned into a redirect.
    /// </summary>
    public async Task<IActionResult> RefreshLogDetails([FromForm] string objectId, string taskCode)
    {
        try
        {
            var appId = GetApplicationId();
            // Only the first 99 log entries for the object are fetched.
            var query = new LogQueryModel
            {
                ObjectId = objectId,
                PageSize = 99
            };
            var pagination = await _logService.GetAllAsync(query, new RequestUser());
            // Entries without Fields are dropped. Each remaining entry becomes one row with the
            // logged "username" (or "Unknown" when its value is null), a UTC time and a message
            // parsed by GetLogDetails.
            var filteredLogs = pagination.Content
                .Where(x => x?.Fields != null)
                .Select(x => new LogDetailsModel
                {
                    UserUpdate = x.Fields.FirstOrDefault(fields => fields.Key == "username").Value?.ToString() ??
                                 "Unknown",
                    TimeUpdateLog = x.Timestamp.ToOffset(TimeSpan.Zero).DateTime,
                    Detail = ItHelpdeskExtendHelper.GetLogDetails(x.Message ?? string.Empty)
                })
                .ToList();

            var anonymousActor =
                RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");
            anonymousActor.IsSuperUser = true;

            var task = await _taskService.FindByCodeAsync(
                appId, taskCode, anonymousActor
            );

            var currentModel = new LogDetailsViewModel
            {
                DetailsModel = filteredLogs,
                CurrentStatus = ItHelpdeskExtendHelper.PmStatusEnumToString(task.StatusObj),
                TaskViewModel = task
            };

            return PartialView("~/Views/PortalModules/TicketDetails/LogTicket/ActivityLog.cshtml",
                currentModel);
        }
        catch (Exception e)
        {
            _logger.LogError(e.Message);
            throw;
        }
    }

    /// <summary>
    /// Builds "/" + part + "?error=" + the encoded message. For example, part "kiem-tra-tinh-trang"
    /// gives /kiem-tra-tinh-trang?error=....
    /// </summary>
    private IActionResult RedirectToErrorPage(string part, string error)
    {
        var url = "/" + part + "?error=" + HttpUtility.UrlEncode(error);
        return LocalRedirect(url);
    }

    /// <summary>
    /// Checks run in order and the first failure's message is returned. An empty string means the
    /// form passed. Only Name gets a length limit (256 characters), and Email is checked for
    /// presence only, not format.
    /// </summary>
    private string ValidateTicketForm(TicketViewModel viewModel)
    {
        if (string.IsNullOrEmpty(viewModel.Name))
        {
            return "Họ tên không được để trống!";
        }
        if (viewModel.Name.Length > 256)
        {
            return "Họ và tên không quá 256 ký tự";
        }
        if (string.IsNullOrEmpty(viewModel.Email))
        {
            return "Email không được để trống!";
        }
        if (string.IsNullOrEmpty(viewModel.Topic))
        {
            return "Chủ đề không được để trống!";
        }

        return string.Empty;
    }

    /// <summary>
    /// Stores each posted file under ObjectId = id, owned by the anonymous user. Files that fail
    /// _fileValidator are skipped without any error, and an empty collection stores nothing.
    /// </summary>
    public async Task UploadImage(Guid id, IFormFileCollection files)
    {
        var appId = GetApplicationId();
        var anonymousActor =
            RequestUserUtils.CreateRequestUser(GetApplicationId(), UserConstants.AnonymousUserId, "Anonymous");
        foreach (var file in files)
        {
            var fileEntity = new FileEntity()
            {
                Id = Guid.NewGuid(),
                ApplicationId = appId,
                ObjectId = id,
                IsPublish = true,
                OwnerId = anonymousActor.UserId,
                Name = file.FileName,
                FileMetadataObject = new FileMetadata()
                {
                    FileName = FileUtils.BeautifyFileName(file.FileName),
                    FileSize = file.Length,
                    Type = FileUtils.GetFileType(file.FileName).ToString()
                }
            };
            var result = await _fileValidator.IsValid(file);
            if (result)
            {
                await _fileService.CreateAsync(appId, fileEntity, file, anonymousActor);
            }
        }
    }

    /// <summary>
    /// Builds an unsaved task whose Id is idTemp and whose member lists start empty. Requester data
    /// goes into metadata fields that later lookups find by FieldName. SortOrder sets the display
    /// order: Name 1, Email 2, ParentService 3, and SupportEmails 4 when AddSupportEmailsToTask
    /// adds it.
    /// </summary>
    public async Task<PmTask> CreateTask(TicketViewModel viewModel, Guid idTemp, Guid appId, string serviceName)
    {
        var task = new PmTask()
        {
            Type = TaskType.Task,
            Name = viewModel.Topic,
            Description = viewModel.Description,
            Id = idTemp,
            ApplicationId = appId,
            AssigneeObj = new List<string>(),
            ManagementObj = new List<string>(),
            ViewerObj = new List<string>(),
            MetadataContentObjs = new List<MetaField>()
            {
                new()
                {
                    // GetMetadataFieldValue and NewModel look these fields up by FieldName, so
                    // renaming "Name", "Email" or "ParentService" affects the emails built from
                    // them.
                    FieldName = "Name",
                    FieldValues = viewModel.Name,
                    DisplayName = "Tên người gửi",
                    FieldDisplayName = "Tên người gửi",
                    FieldType = MetafieldTypeEnum.Text,
                    AllowNulls = true,
                    AllowSearch = false,
                    AllowToModify = true,
                    AllowToView = true,
                    SortOrder = 1
                },
                new()
                {
                    FieldName = "ParentService",
                    FieldValues = viewModel.Service,
                    DisplayName = "Dịch vụ",
                    FieldDisplayName = "Dịch vụ",
                    FieldType = MetafieldTypeEnum.TreeViewCheckbox,
                    FieldValueTexts = serviceName,
                    FieldValueType = "it-helpdesk-service",
                    AllowNulls = true,
                    AllowSearch = false,
                    AllowToModify = true,
                    AllowToView = true,
                    SortOrder = 3
                },
                new()
                {
                    FieldName = "Email",
                    FieldValues = viewModel.Email,
                    DisplayName = "Email người gửi",
                    FieldDisplayName = "Email người gửi",
                    FieldType = MetafieldTypeEnum.Email,
                    AllowNulls = true,
                    AllowSearch = false,
                    AllowToModify = true,
                    AllowToView = true,
                    SortOrder = 2
                },
            }
        };
        return task;
    }

    /// <summary>
    /// Copies the service category's "SupportEmails" metadata into the task as a field of the same
    /// name. When the value is missing or empty, no field is added, and
    /// SendNotificationSupportEmails then sends nothing.
    /// </summary>
    private void AddSupportEmailsToTask(BaseCategoryEntity service, PmTask task)
    {
        var supportEmails = service.MetadataContentObjs != null
            ? service.MetadataContentObjs.GetMetadataValue("SupportEmails")
            : "";
        if (!string.IsNullOrEmpty(supportEmails))
        {
            task.MetadataContentObjs.Add(
                new MetaField()
                {
                    FieldName = "SupportEmails",
                    FieldValues = supportEmails,
                    DisplayName = "Support Email",
                    FieldDisplayName = "Support Email",
                    FieldType = MetafieldTypeEnum.Email,
                    AllowNulls = true,
                    AllowSearch = false,
                    AllowToModify = true,
                    AllowToView = true,
                    SortOrder = 4
                }
            );
        }
    }

    /// <summary>
    /// The "Users" value is read as a JSON string array. For example, ["u1","u2"] replaces both the
    /// viewer and assignee lists with separate lists containing u1 and u2.
    /// </summary>
    private void AddUsersToTask(BaseCategoryEntity service, PmTask task)
    {
        var users = service.MetadataContentObjs.GetMetadataValue("Users");
        if (!string.IsNullOrEmpty(users))
        {
            var userArray = JsonConvert.DeserializeObject<string[]>(users);
            task.ViewerObj = new List<string>(userArray);
            task.AssigneeObj = new List<string>(userArray);
        }
    }

    /// <summary>
    /// Returns FieldValues of the first field with a matching name, or null when there is no
    /// metadata list or no match.
    /// </summary>
    private string GetMetadataFieldValue(TaskViewModel resData, string fieldName)
    {
        return resData.MetadataContentObjs?.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues;
    }

    /// <summary>
    /// Notifies the service's support address, but only when the ticket has a non-empty
    /// "SupportEmails" field. Its Service value is replaced with the readable name stored in
    /// FieldValueTexts, instead of the Guid that NewModel copies from FieldValues.
    /// </summary>
    private async Task SendNotificationSupportEmails(TaskViewModel resData)
    {
        var supportEmails = resData.MetadataContentObjs != null
            ? GetMetadataFieldValue(resData, "SupportEmails")
            : "";
        if (!String.IsNullOrEmpty(supportEmails))
        {
            var newModel = NewModel(resData);
            newModel.Service = resData.MetadataContentObjs?.FirstOrDefault(x => x.FieldName == "ParentService")
                ?.FieldValueTexts;
            await HandleSendEmail(newModel, "_EmailTemplateService.html");
        }
    }

    public QrDataModel NewModel(TaskViewModel resData)
    {
        var model = new QrDataModel()
        {
            Code = resData.Code,
            Topic = resData.Name,
        };
        model.Name = resData.MetadataContentObjs != null ? GetMetadataFieldValue(resData, "Name") : "";
        model.Email = resData.MetadataContentObjs != null ? GetMetadataFieldValue(resData, "SupportEmails") : "";
        model.Service = resData.MetadataContentObjs != null ? GetMetadataFieldValue(resData, "ParentService") : "";

        model.OtherEmail = resData.MetadataContentObjs != null ? GetMetadataFieldValue(resData, "Email") : "";
        model.Description = resData.Description;

        model.CreatedOnDate = resData.CreatedOnDate;
        // Status is the enum's ToString() name, not a localized label.
        model.Status = resData.StatusObj.ToString();
        return model;
    }

    /// <summary>
    /// Builds the email body while the request is still available (scheme, host and web root), then
    /// queues the send so that the HTTP response does not wait on mail delivery. It returns the
    /// template path.
    /// </summary>
    [NonAction]
    public async Task<string> HandleSendEmail(QrDataModel model, string templateEmail)
    {
        var appId = GetApplicationId();
        var scheme = Request.IsHttps ? "https://" : "http://";
        var host = Request.Host.Value;
        var url = $"{scheme}{host}" + "/chi-tiet-dich-vu";
        var urlCheckStatus = $"{url}?code={HttpUtility.UrlEncode(model.Code)}";
        var toEmail = model.Email;
        const string subject = "HỆ THỐNG HỖ TRỢ KHÁCH HÀNG GỬI PHẢN HỒI";
        // templateEmail is a file name under wwwroot, such as "_EmailTemplate.html". A missing
        // file throws FileNotFoundException before anything is queued.
        var templatePath = Path.Combine(_webHostEnvironment.WebRootPath, templateEmail);
        _logger.LogInformation("Log email template: {template}", templatePath);
        if (!System.IO.File.Exists(templatePath))
        {
            throw new FileNotFoundException("Không tìm thấy file template email.");
        }

        var emailTemplate = await System.IO.File.ReadAllTextAsync(templatePath);
        _logger.LogInformation("Log email content: {content}", emailTemplate);
        // Placeholders are replaced by plain text substitution, not rendered with Razor. A null
        // model value removes its placeholder. @Model.Email receives OtherEmail (the requester),
        // while the message is sent to model.Email.
        var emailBody = emailTemplate
            .Replace("@Model.Code", model.Code)
            .Replace("@Model.Name", model.Name)
            .Replace("@Model.Topic", model.Topic)
            .Replace("@Model.Email", model.OtherEmail)
            .Replace("@Model.Description", model.Description)
            .Replace("@Model.Service", model.Service)
            .Replace("@ViewBag.URL", urlCheckStatus);

        // Hangfire stores the method call and its argument values and runs ActionRequestAsync
        // later on a job server. For that reason, only plain values computed above are passed, and
        // nothing from the current request is used.
        BackgroundJob.Enqueue(() =>
            ActionRequestAsync(appId, toEmail, subject, emailBody));
        return templatePath;
    }

    [NonAction]
    public async Task<string> ActionRequestAsync(Guid appId, string toEmail, string subject, string emailBody)
    {
        try
        {
            string result = await _emailService.SendEmail(appId, toEmail, subject, emailBody) ? "success" : "fail";
            _logger.LogInformation(
                "Log email service: Email sent to {ToEmail} with subject '{Subject}'. Result: {Result}",
                toEmail, subject, result == "success" ? "Success" : "Fail");
            return result;
        }
        catch
        {
            _logger.LogError("Error when send email to {ToEmail} with subject '{Subject}'", toEmail, subject);
            return "fail";
        }
    }
}
