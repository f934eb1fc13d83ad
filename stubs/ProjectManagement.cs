// Stand-in for the GALREVAN.ProjectManagement library, which can't be had: projects come from the seed in
// appsettings, tasks are kept in memory, and every change of a task is written to the activity log.
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.ProjectManagement.Entities;
using GALREVAN.ProjectManagement.Entities.Enums;
using GALREVAN.ProjectManagement.Models;
using Mapster;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.ProjectManagement.Entities.Enums
{
    public enum PmStatusEnums
    {
        NoStatus = 0,
        None = NoStatus,
        Pending = 1,
        Working = 2,
        Resolved = 3,
        Finished = 4,
        Complete = Finished,
        Reopen = 5,
        OnHold = 6,
        Cancelled = 7
    }

    public enum PriorityEnums
    {
        Normal
    }
}

namespace GALREVAN.ProjectManagement.Entities.Constants
{
    public static class TaskStatus
    {
        public const PmStatusEnums Pending = PmStatusEnums.Pending;
    }

    public static class TaskType
    {
        public const string Task = "Task";
    }
}

namespace GALREVAN.ProjectManagement.Entities
{
    public class PmTask
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ProjectId { get; set; }
        public string? Code { get; set; }
        public string? Type { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public PmStatusEnums StatusObj { get; set; }
        public PriorityEnums PriorityObj { get; set; }
        public double EstimateTime { get; set; }
        public double ActualTime { get; set; }
        public string? MetaContentType { get; set; }
        public string? RootCause { get; set; }
        public DateTime? FromDate { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public List<string> ViewerObj { get; set; } = new();
        public List<string> AssigneeObj { get; set; } = new();
        public List<string> ManagementObj { get; set; } = new();
        public List<MetaField> MetadataContentObjs { get; set; } = new();
    }

    public class PmTaskRelation
    {
    }
}

namespace GALREVAN.ProjectManagement.Models
{
    public class TaskViewModel
    {
        public Guid Id { get; set; }
        public Guid ProjectId { get; set; }
        public string? Code { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public PmStatusEnums StatusObj { get; set; }
        public DateTime? CreatedOnDate { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public List<MetaField> MetadataContentObjs { get; set; } = new();
    }

    public class ProjectViewModel
    {
        public Guid Id { get; set; }
        public string? Code { get; set; }
        public string? Name { get; set; }
        public List<string>? ViewerObj { get; set; }
        public List<string>? AssigneeObj { get; set; }
        public List<string>? ManagementObj { get; set; }
    }

    public class ProjectQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public Guid ActorUser { get; set; }
    }

    public class TaskQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}

namespace GALREVAN.ProjectManagement.Business
{
    public interface ITaskService
    {
        Task<TaskViewModel> SaveAsync(Guid applicationId, PmTask task, RequestUser actor);
        Task<TaskViewModel> SaveAsync(Guid applicationId, PmTask task, List<PmTaskRelation> relations, RequestUser actor);
        Task<TaskViewModel?> FindAsync(Guid applicationId, Guid id, RequestUser actor);
        Task<TaskViewModel?> FindByCodeAsync(Guid applicationId, string code, RequestUser actor);
        Task<List<PmTask>> ListAllAsync(Guid applicationId, TaskQueryModel query);
    }

    public interface IProjectService
    {
        Task<ProjectViewModel?> FindByCodeAsync(Guid applicationId, string code, RequestUser actor);
        Task<Pagination<ProjectViewModel>> GetAllAsync(Guid applicationId, ProjectQueryModel query, RequestUser actor);
    }

    /// <summary>Builds task relations; the module only takes it.</summary>
    public interface ITaskRelationModelFactory
    {
    }

    public class TaskRelationModelFactory : ITaskRelationModelFactory
    {
    }

    public class InMemoryTaskService : ITaskService
    {
        private readonly List<PmTask> _tasks = new();
        private readonly InMemoryLogService _logService;

        public InMemoryTaskService(InMemoryLogService logService)
        {
            _logService = logService;
        }

        public Task<TaskViewModel> SaveAsync(Guid applicationId, PmTask task, List<PmTaskRelation> relations,
            RequestUser actor) => SaveAsync(applicationId, task, actor);

        public Task<TaskViewModel> SaveAsync(Guid applicationId, PmTask task, RequestUser actor)
        {
            lock (_tasks)
            {
                var old = _tasks.FirstOrDefault(x => x.Id == task.Id);
                task.LastModifiedOnDate = DateTime.Now;
                if (old == null)
                {
                    task.Code = "YC" + (_tasks.Count + 1).ToString("D5");
                    task.CreatedByUserId = actor.UserId;
                    task.CreatedOnDate = task.LastModifiedOnDate;
                    _logService.Write(task.Id, "Create", actor.UserName);
                }
                else
                {
                    task.Code = old.Code;
                    task.CreatedByUserId = old.CreatedByUserId;
                    task.CreatedOnDate = old.CreatedOnDate;
                    if (old.StatusObj != task.StatusObj)
                    {
                        _logService.Write(task.Id, $"ChangeStatus[{(int)old.StatusObj}][{(int)task.StatusObj}]",
                            actor.UserName);
                    }

                    _tasks.Remove(old);
                }

                _tasks.Add(task);
                return Task.FromResult(task.Adapt<TaskViewModel>());
            }
        }

        public Task<TaskViewModel?> FindAsync(Guid applicationId, Guid id, RequestUser actor) =>
            Find(x => x.Id == id);

        public Task<TaskViewModel?> FindByCodeAsync(Guid applicationId, string code, RequestUser actor) =>
            Find(x => x.Code == code);

        public Task<List<PmTask>> ListAllAsync(Guid applicationId, TaskQueryModel query)
        {
            lock (_tasks)
            {
                return Task.FromResult(_tasks.ToList());
            }
        }

        private Task<TaskViewModel?> Find(Func<PmTask, bool> match)
        {
            lock (_tasks)
            {
                return Task.FromResult(_tasks.FirstOrDefault(match)?.Adapt<TaskViewModel>());
            }
        }
    }

    public class InMemoryProjectService : IProjectService
    {
        private readonly List<ProjectViewModel> _projects;

        public InMemoryProjectService(IConfiguration configuration)
        {
            _projects = configuration.GetSection("Seed:Projects").Get<List<ProjectViewModel>>() ?? new();
        }

        public Task<ProjectViewModel?> FindByCodeAsync(Guid applicationId, string code, RequestUser actor) =>
            Task.FromResult(_projects.FirstOrDefault(x => x.Code == code));

        public Task<Pagination<ProjectViewModel>> GetAllAsync(Guid applicationId, ProjectQueryModel query,
            RequestUser actor) =>
            Task.FromResult(new Pagination<ProjectViewModel>(
                _projects.Skip((query.CurrentPage - 1) * query.PageSize).Take(query.PageSize), _projects.Count,
                query.CurrentPage, query.PageSize));
    }
}
