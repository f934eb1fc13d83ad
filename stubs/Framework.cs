// Stand-in for the GALREVAN.Framework library, which can't be had: only the members the module calls.
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Logging.Models;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Net.Codecrete.QrCodeGenerator;

namespace GALREVAN.Framework.MvcModules
{
    /// <summary>The tenant the module serves; bound from appsettings by the start.</summary>
    public class TenantSettings
    {
        public Guid ApplicationId { get; set; }
    }

    public abstract class BaseMvcComponent : ViewComponent
    {
        private readonly TenantSettings _tenantSettings;

        protected BaseMvcComponent(TenantSettings tenantSettings)
        {
            _tenantSettings = tenantSettings;
        }

        protected Guid GetApplicationId() => _tenantSettings.ApplicationId;
    }
}

namespace GALREVAN.Framework.MvcModules.Controllers
{
    public abstract class BaseMvcController : Controller
    {
        private readonly TenantSettings _tenantSettings;

        protected BaseMvcController(TenantSettings tenantSettings)
        {
            _tenantSettings = tenantSettings;
        }

        protected Guid GetApplicationId() => _tenantSettings.ApplicationId;
    }
}

namespace GALREVAN.Framework.Constants.Constants
{
    public static class UserConstants
    {
        public static readonly Guid AnonymousUserId = Guid.Empty;
    }
}

namespace GALREVAN.Framework.Business
{
    /// <summary>Who acts in a service call.</summary>
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public string? UserName { get; set; }
        public bool IsSuperUser { get; set; }
    }
}

namespace GALREVAN.Framework.Common
{
    /// <summary>One page of a result.</summary>
    public class Pagination<T>
    {
        public Pagination(IEnumerable<T> content, int totalCount, int currentPage, int pageSize)
        {
            Content = content.ToList();
            TotalCount = totalCount;
            CurrentPage = currentPage;
            PageSize = pageSize;
        }

        public List<T> Content { get; }
        public int TotalCount { get; }
        public int CurrentPage { get; }
        public int PageSize { get; }
        public int TotalPages => PageSize > 0 ? (TotalCount + PageSize - 1) / PageSize : 1;
    }

    /// <summary>Object mapping by matching property names; hands on to Mapster.</summary>
    public static class AutoMapperUtils
    {
        public static TDestination AutoMap<TSource, TDestination>(TSource source) => source.Adapt<TDestination>();

        public static List<TDestination> AutoMap<TSource, TDestination>(List<TSource> source) =>
            source.Adapt<List<TDestination>>();
    }
}

namespace GALREVAN.Framework.Entities.Metadata
{
    public class MetaField
    {
        public string? FieldName { get; set; }
        public string? FieldValues { get; set; }
        public string? FieldValueTexts { get; set; }
        public string? FieldValueType { get; set; }
        public string? DisplayName { get; set; }
        public string? FieldDisplayName { get; set; }
        public Enums.MetafieldTypeEnum FieldType { get; set; }
        public bool AllowNulls { get; set; }
        public bool AllowSearch { get; set; }
        public bool AllowToModify { get; set; }
        public bool AllowToView { get; set; }
        public int SortOrder { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Metadata.Enums
{
    public enum MetafieldTypeEnum
    {
        Text,
        TreeViewCheckbox,
        Email
    }
}

namespace GALREVAN.Framework.Entities.Metadata.Extensions
{
    public static class MetaFieldExtensions
    {
        /// <summary>The values of the named field, or null when there is none.</summary>
        public static string? GetMetadataValue(this List<MetaField> fields, string fieldName) =>
            fields.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues;
    }
}

namespace GALREVAN.Framework.Logging.Models
{
    public class LogQueryModel
    {
        public string? ObjectId { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>One activity entry about an object; Fields holds "username", who acted.</summary>
    public class LogEntryModel
    {
        public string? ObjectId { get; set; }
        public string? Message { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public Dictionary<string, object> Fields { get; set; } = new();
    }
}

namespace GALREVAN.Framework.Logging.Business
{
    public interface ILogService
    {
        Task<Pagination<LogEntryModel>> GetAllAsync(LogQueryModel query, RequestUser actor);
    }

    /// <summary>Activity log kept in memory for the life of the program; the task stand-in writes it.</summary>
    public class InMemoryLogService : ILogService
    {
        private readonly List<LogEntryModel> _entries = new();

        public void Write(Guid objectId, string message, string? username)
        {
            lock (_entries)
            {
                _entries.Add(new LogEntryModel
                {
                    ObjectId = objectId.ToString(),
                    Message = message,
                    Timestamp = DateTimeOffset.UtcNow,
                    Fields = { ["username"] = username ?? "Unknown" }
                });
            }
        }

        public Task<Pagination<LogEntryModel>> GetAllAsync(LogQueryModel query, RequestUser actor)
        {
            lock (_entries)
            {
                var found = _entries.Where(x => x.ObjectId == query.ObjectId).ToList();
                return Task.FromResult(new Pagination<LogEntryModel>(found.Take(query.PageSize), found.Count, 1,
                    query.PageSize));
            }
        }
    }
}

namespace GALREVAN.Framework.QRCoder
{
    public static class QrCodeExtensions
    {
        /// <summary>The code as a PNG image; hands on to the QR package.</summary>
        public static byte[] ToPng(this QrCode qrCode, int scale, int border) =>
            qrCode.ToPngBitmap(border: border, scale: scale);
    }
}

namespace GALREVAN.Framework.SignalRUtils
{
    /// <summary>Pushes changes to connected pages; the module only takes it.</summary>
    public interface IBroadcaster<T>
    {
    }

    /// <summary>Plain stand-in for the portal's live-update hub: it sends nothing.</summary>
    public class Broadcaster<T> : IBroadcaster<T>
    {
    }
}
