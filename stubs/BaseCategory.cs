// Stand-in for the GALREVAN.BaseCategory, BaseCategories and BaseService libraries, which can't be had:
// the categories of each type come from the seed in appsettings (Seed:BaseCategories:<type>).
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.BaseService.Entities
{
    public class BaseCategoryEntity
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public List<MetaField>? MetadataContentObjs { get; set; }
    }
}

namespace GALREVAN.BaseCategories.Models
{
    public class BaseCategoryQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}

namespace GALREVAN.BaseCategory.Business
{
    public interface IBaseCategoryService
    {
        Task<Pagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string type, BaseCategoryQueryModel query);
        Task<BaseCategoryEntity?> FindAsync(Guid applicationId, string type, Guid id);
    }

    public class InMemoryBaseCategoryService : IBaseCategoryService
    {
        private readonly IConfiguration _configuration;

        public InMemoryBaseCategoryService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<Pagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string type,
            BaseCategoryQueryModel query)
        {
            var all = OfType(type);
            return Task.FromResult(new Pagination<BaseCategoryEntity>(
                all.Skip((query.CurrentPage - 1) * query.PageSize).Take(query.PageSize), all.Count,
                query.CurrentPage, query.PageSize));
        }

        public Task<BaseCategoryEntity?> FindAsync(Guid applicationId, string type, Guid id) =>
            Task.FromResult(OfType(type).FirstOrDefault(x => x.Id == id));

        private List<BaseCategoryEntity> OfType(string type) =>
            _configuration.GetSection("Seed:BaseCategories:" + type).Get<List<BaseCategoryEntity>>() ?? new();
    }
}
