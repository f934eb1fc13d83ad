// Stand-in for the GALREVAN.FileManagementService library, which can't be had: files are stored under the
// web root (uploads/) so that their AbsoluteUri serves them; the records are kept in memory.
using System.Text.RegularExpressions;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace GALREVAN.FileManagementService.Entities
{
    public class FileEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ObjectId { get; set; }
        public bool IsPublish { get; set; }
        public Guid OwnerId { get; set; }
        public string? Name { get; set; }
        public string? Type { get; set; }
        public FileMetadata? FileMetadataObject { get; set; }
    }

    public class FileMetadata
    {
        public string? FileName { get; set; }
        public long FileSize { get; set; }
        public string? Type { get; set; }
        public string? AbsoluteUri { get; set; }
    }
}

namespace GALREVAN.FileManagementService.Models
{
    public class FileQueryModel
    {
    }
}

namespace GALREVAN.FileManagementService.Common
{
    public static class FileUtils
    {
        private static readonly Dictionary<string, string> Types = new()
        {
            [".png"] = "image", [".jpg"] = "image", [".jpeg"] = "image", [".gif"] = "image", [".webp"] = "image",
            [".doc"] = "doc", [".docx"] = "doc", [".pdf"] = "pdf", [".txt"] = "txt"
        };

        /// <summary>The name without folders, with each run of characters unsafe in a URL made one '-'.</summary>
        public static string BeautifyFileName(string fileName) =>
            Regex.Replace(Path.GetFileName(fileName), @"[^\w.]+", "-");

        /// <summary>"image", "doc", "pdf" or "txt" by the extension; empty for a kind it does not know.</summary>
        public static string GetFileType(string fileName) =>
            Types.GetValueOrDefault(Path.GetExtension(fileName).ToLowerInvariant(), "");
    }
}

namespace GALREVAN.FileManagementService.Business
{
    public interface IFileValidator
    {
        Task<bool> IsValid(IFormFile file);
    }

    public interface IFileService
    {
        Task<FileEntity> CreateAsync(Guid applicationId, FileEntity entity, IFormFile formFile, RequestUser actor);
        Task<List<FileEntity>> ListFilesByRelatedObjectAsync(Guid applicationId, Guid objectId, FileQueryModel query);
    }

    public class FileValidator : IFileValidator
    {
        public Task<bool> IsValid(IFormFile file) =>
            Task.FromResult(file.Length > 0 && FileUtils.GetFileType(file.FileName) != "");
    }

    public class DiskFileService : IFileService
    {
        private readonly List<FileEntity> _files = new();
        private readonly string _webRoot;

        public DiskFileService(IWebHostEnvironment environment)
        {
            _webRoot = environment.WebRootPath;
        }

        public async Task<FileEntity> CreateAsync(Guid applicationId, FileEntity entity, IFormFile formFile,
            RequestUser actor)
        {
            var name = FileUtils.BeautifyFileName(formFile.FileName);
            var folder = Path.Combine(_webRoot, "uploads", entity.Id.ToString());
            Directory.CreateDirectory(folder);
            await using (var stream = File.Create(Path.Combine(folder, name)))
            {
                await formFile.CopyToAsync(stream);
            }

            entity.Type = FileUtils.GetFileType(formFile.FileName);
            entity.FileMetadataObject ??= new FileMetadata();
            entity.FileMetadataObject.AbsoluteUri = $"/uploads/{entity.Id}/{Uri.EscapeDataString(name)}";
            lock (_files)
            {
                _files.Add(entity);
            }

            return entity;
        }

        public Task<List<FileEntity>> ListFilesByRelatedObjectAsync(Guid applicationId, Guid objectId,
            FileQueryModel query)
        {
            lock (_files)
            {
                return Task.FromResult(_files.Where(x => x.ObjectId == objectId).ToList());
            }
        }
    }
}
