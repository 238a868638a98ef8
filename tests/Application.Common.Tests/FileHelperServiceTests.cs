/*
 * Builds a temporary content root with a wwwroot folder and one file in each, then checks how
 * FileHelperService maps site-relative paths to physical files under either root and reads their
 * text. Blank paths give null from both methods, and a missing file gives null content instead of
 * an exception.
 */
using Application.Common.Services;
using Microsoft.AspNetCore.Hosting;
using Moq;

namespace Application.Common.Tests;

public sealed class FileHelperServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("files").FullName;
    private readonly FileHelperService _service;

    public FileHelperServiceTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "wwwroot", "css"));
        File.WriteAllText(Path.Combine(_root, "wwwroot", "css", "site.css"), "body {}");
        File.WriteAllText(Path.Combine(_root, "template.html"), "<p>template</p>");
        // Moq sets ContentRootPath and WebRootPath to the temporary folders, so every path
        // resolves inside them.
        _service = new FileHelperService(Mock.Of<IWebHostEnvironment>(e => e.ContentRootPath == _root && e.WebRootPath == _root + "/wwwroot"));
    }

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void Site_paths_resolve_against_the_web_root_or_the_content_root()
    {
        // Paths starting with ~/, / or a backslash all land on the same file under the chosen
        // root.
        Assert.Equal(_root + "/wwwroot/css/site.css", _service.GetPhysicalFilePath("~/css/site.css"));
        Assert.Equal(_root + "/wwwroot/css/site.css", _service.GetPhysicalFilePath("/css/site.css"));
        Assert.Equal(_root + "/template.html", _service.GetPhysicalFilePath("\\template.html", useWebRootPath: false));
        Assert.Null(_service.GetPhysicalFilePath(" "));
    }

    [Fact]
    public async Task File_content_is_read_or_null_for_a_blank_or_missing_path()
    {
        Assert.Equal("body {}", await _service.GetFileContentAsync("/css/site.css"));
        Assert.Equal("<p>template</p>", await _service.GetFileContentAsync("/template.html", useWebRootPath: false));
        Assert.Null(await _service.GetFileContentAsync("/missing.css"));
        Assert.Null(await _service.GetFileContentAsync(""));
    }
}
