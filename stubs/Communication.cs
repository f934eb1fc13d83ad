// Stand-in for the GALREVAN.Communication and CommentService libraries, which can't be had: comments are
// kept in memory for the life of the program.
using GALREVAN.CommentService.PublicApis;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;

namespace GALREVAN.Communication.Entities
{
    public class CommentEntity
    {
        public Guid ObjectId { get; set; }
        public string? Message { get; set; }
        public string? Userdisplay { get; set; }
        public bool IsPublish { get; set; }
        public DateTime? CreatedOnDate { get; set; }
    }
}

namespace GALREVAN.CommentService.PublicApis
{
    public class CommentQueryModel
    {
        public bool? IsPublish { get; set; }
        public Guid? ObjectId { get; set; }
    }
}

namespace GALREVAN.Communication.Business
{
    public interface ICommentService
    {
        Task<CommentEntity?> SaveAsync(Guid applicationId, CommentEntity comment, RequestUser actor);
        Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel query);
    }

    public class InMemoryCommentService : ICommentService
    {
        private readonly List<CommentEntity> _comments = new();

        public Task<CommentEntity?> SaveAsync(Guid applicationId, CommentEntity comment, RequestUser actor)
        {
            comment.CreatedOnDate = DateTime.Now;
            lock (_comments)
            {
                _comments.Add(comment);
            }

            return Task.FromResult<CommentEntity?>(comment);
        }

        public Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel query)
        {
            lock (_comments)
            {
                var found = _comments.Where(x => (query.ObjectId == null || x.ObjectId == query.ObjectId)
                                                 && (query.IsPublish == null || x.IsPublish == query.IsPublish))
                    .ToList();
                return Task.FromResult(new Pagination<CommentEntity>(found, found.Count, 1, found.Count));
            }
        }
    }
}
