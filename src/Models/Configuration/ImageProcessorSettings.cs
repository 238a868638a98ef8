/*
 * Image processing options bound from configuration. Defaults turn auto-resize on, with quality 90
 * and a maximum size of 2400.
 */
namespace Application.Common.Models.Configuration;

public class ImageProcessorSettings
{
    public const string ConfigurationKey = "Application:ImageProcessor";
    internal const string StaticResizeFileTypes = "jpeg,jpg,gif,bmp,png,tiff,tif";
    /// <summary>
    /// Splitting the comma-separated constant gives seven default extensions.
    /// </summary>
    public string[] ResizeFileTypes { get; set; } = StaticResizeFileTypes.Split(',');
    public bool AutoResizeEnabled { get; set; } = true;
    public string? DefaultFormat { get; set; }
    public int Quality { get; set; } = 90;
    public int ResizeMaxSize { get; set; } = 2400;
    public string? Options { get; set; }
}
