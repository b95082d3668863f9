// Stand-in for the file centre server: file `{id}` or `{id}.*` in the folder at `FileCenter:Folder` is the stored file of that id.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Rendanix.DataSync.Client;

/// <summary>
/// 文件中心客户端的替身
/// </summary>
public class FileClient(IConfiguration configuration, IHostEnvironment environment) : IFileClient
{
    /// <inheritdoc/>
    public Task<bool> DeleteByIdAsync(long id, CancellationToken cancellationToken = default)
    {
        var folder = Path.Combine(environment.ContentRootPath, configuration["FileCenter:Folder"] ?? "files");
        var files = Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, $"{id}*").Where(f => Path.GetFileName(f) == $"{id}" || Path.GetFileName(f).StartsWith($"{id}.")).ToList()
            : [];
        files.ForEach(File.Delete);
        return Task.FromResult(files.Count > 0);
    }
}
