using Application.Common.Helpers;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Strings;

namespace Application.Common.Models;

/// <summary>
/// Wraps a video URL with its detected type, id and embed markup, all worked out once at
/// construction.
/// </summary>
public class EmbeddedVideo
{
    public EmbeddedVideo(string videoUrl)
    {
        Type = ContentUtils.GetVideoEmbedType(videoUrl);
        // An unrecognised URL leaves Id as an empty string rather than null.
        Id = ContentUtils.GetVideoEmbedId(videoUrl) ?? "";
        Url = videoUrl;
        EmbedHtml = ContentUtils.GetVideoEmbedHtml(videoUrl);
    }

    public EmbeddedVideoType Type { get; set; }
    public string Id { get; set; }
    public string Url { get; set; }
    public IHtmlEncodedString EmbedHtml { get; set; }
    public IPublishedContent? Preview { get; set; }

    /// <summary>
    /// Original preview url is a link to the preview image without resizing. It can only be used if Preview property is null.
    /// </summary>
    /// <remarks>
    /// Be mindful of speed performance because this getter functions calls a third-party API.
    /// </remarks>
    public string? OriginalPreviewUrl
    {
        get
        {
            // This blocks on an async call each time it is read, so read it once and keep the
            // result.
            return ContentUtils.GetVideoEmbedPreviewUrlAsync(Url).Result;
        }
    }
}
