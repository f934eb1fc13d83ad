// Stand-in for the GALREVAN.Identity library, which can't be had: users come from the seed in appsettings.
using GALREVAN.Framework.Business;
using GALREVAN.Identity.DB.Entities;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.Identity.DB.Entities
{
    public class UserEntity
    {
        public Guid Id { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
    }
}

namespace GALREVAN.Identity.Business
{
    public interface IUserService
    {
        Task<UserEntity?> FindAsync(Guid applicationId, Guid userId);
    }

    public class InMemoryUserService : IUserService
    {
        private readonly List<UserEntity> _users;

        public InMemoryUserService(IConfiguration configuration)
        {
            _users = configuration.GetSection("Seed:Users").Get<List<UserEntity>>() ?? new();
        }

        public Task<UserEntity?> FindAsync(Guid applicationId, Guid userId) =>
            Task.FromResult(_users.FirstOrDefault(x => x.Id == userId));

        public UserEntity? FindByEmail(string? email) =>
            _users.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
    }
}

namespace GALREVAN.Identity.Common
{
    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId, string userName) =>
            new() { UserId = userId, UserName = userName };

        public static RequestUser CreateRequestUser(UserEntity user) =>
            new() { UserId = user.Id, UserName = user.UserName };
    }
}
