using Microsoft.AspNetCore.Hosting;

namespace Application.Common.Services;

/// <summary>
/// Resolves site-relative paths against the web root or content root and reads files, returning
/// null instead of throwing on blank input or any failure.
/// </summary>
public class FileHelperService
{
    private readonly IWebHostEnvironment _hostingEnvironment;

    public FileHelperService(IWebHostEnvironment hostingEnvironment)
    {
        _hostingEnvironment = hostingEnvironment;
    }

    /// <summary>
    /// Returns null for a blank path, an unresolvable path or any read error, so callers cannot
    /// tell a missing file from an empty request.
    /// </summary>
    public virtual async Task<string?> GetFileContentAsync(string? virtualPath, bool useWebRootPath = true)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(virtualPath))
            {
                return null;
            }

            var filePath = GetPhysicalFilePath(virtualPath, useWebRootPath);

            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new InvalidOperationException();
            }

            return await File.ReadAllTextAsync(filePath);
        }
        catch
        {
            // ignored
        }

        return null;
    }

    public virtual string? GetPhysicalFilePath(string? virtualPath, bool useWebRootPath = true)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(virtualPath))
            {
                return null;
            }

            // Trim out any tilde (~), forward slash (/) or back slash (\) characters from
            // the start of virtual paths to make sure they work properly when combining
            // with the root path (and that they are actually relative paths)
            virtualPath = virtualPath.TrimStart('~', '/', '\\');

            // Backslashes become forward slashes, e.g. "C:\site\wwwroot" plus "img/a.png" gives
            // "C:/site/wwwroot/img/a.png".
            return Path
                .Combine(useWebRootPath ? _hostingEnvironment.WebRootPath : _hostingEnvironment.ContentRootPath,
                    virtualPath).Replace("\\", "/");
        }
        catch
        {
            // ignored
        }

        return null;
    }
}
