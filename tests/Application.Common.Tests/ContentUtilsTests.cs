/*
 * Checks the video-link helpers and two small formatting helpers by passing literal URLs and
 * strings to EmbeddedVideo and the static ContentUtils methods and comparing the results. YouTube
 * and Vimeo links in several shapes must give the same id, and embed URLs carry each provider's
 * own query parameters. Unknown, blank or null input falls back to Unknown, an empty id and null
 * outputs.
 */
using Application.Common.Helpers;
using Application.Common.Models;

namespace Application.Common.Tests;

public class ContentUtilsTests
{
    [Fact]
    public void A_YouTube_link_gives_type_id_embed_url_html_and_preview()
    {
        var video = new EmbeddedVideo("https://www.youtube.com/watch?v=dQw4w9WgXcQ");

        Assert.Equal(EmbeddedVideoType.YouTube, video.Type);
        Assert.Equal("dQw4w9WgXcQ", video.Id);
        // With only a URL given, the embed uses the nocookie host with autoplay=0 and vq=hd720;
        // the next test shows these values change with the method's options.
        Assert.Contains("src=\"https://www.youtube-nocookie.com/embed/dQw4w9WgXcQ?rel=0&autoplay=0&showinfo=0&vq=hd720\"", video.EmbedHtml.ToHtmlString());
        Assert.Equal("https://i.ytimg.com/vi/dQw4w9WgXcQ/maxresdefault.jpg", video.OriginalPreviewUrl);
    }

    [Theory]
    [InlineData("https://youtu.be/dQw4w9WgXcQ", "dQw4w9WgXcQ")]
    [InlineData("https://www.youtube.com/embed/dQw4w9WgXcQ", "dQw4w9WgXcQ")]
    [InlineData("https://vimeo.com/76979871", "76979871")]
    [InlineData("https://vimeo.com/channels/staffpicks/76979871", "76979871")]
    public void Short_embed_and_Vimeo_links_give_the_id(string url, string id)
    {
        Assert.True(ContentUtils.IsVideoUrl(url));
        Assert.Equal(id, ContentUtils.GetVideoEmbedId(url));
    }

    [Fact]
    public void Embed_urls_take_quality_and_start_time_in_each_providers_form()
    {
        // YouTube turns "1080p" into vq=hd1080 and puts the start in a t query value, while Vimeo
        // keeps "1080p" as is and puts the start in a #t= fragment; muted: true shows up as
        // muted=1 in the Vimeo URL.
        Assert.Equal("https://www.youtube-nocookie.com/embed/dQw4w9WgXcQ?rel=0&autoplay=1&showinfo=0&vq=hd1080&t=30",
            ContentUtils.GetVideoEmbedUrl("https://youtu.be/dQw4w9WgXcQ", autoplay: true, quality: "1080p", startAt: "30"));
        Assert.Equal("https://player.vimeo.com/video/76979871?autoplay=0&byline=1&controls=1&muted=1&portrait=1&title=1&transparent=1&quality=1080p&dnt=0#t=30s",
            ContentUtils.GetVideoEmbedUrl("https://vimeo.com/76979871", muted: true, quality: "1080p", startAt: "30s"));
        Assert.Equal(EmbeddedVideoType.Vimeo, ContentUtils.GetVideoEmbedType("https://vimeo.com/76979871"));
        Assert.StartsWith("<div class=\"video\"><iframe width=\"1280\" height=\"720\" src=\"https://player.vimeo.com/video/76979871?",
            ContentUtils.GetVideoEmbedHtml("https://vimeo.com/76979871", wrapperClass: "video").ToHtmlString());
    }

    [Theory]
    [InlineData("https://example.com/watch?v=dQw4w9WgXcQ")]
    [InlineData(" ")]
    [InlineData(null)]
    public void An_unknown_or_blank_url_gives_Unknown_and_nulls(string? url)
    {
        // The null case goes through the null-forgiving operator so the constructor's own null
        // handling is exercised.
        var video = new EmbeddedVideo(url!);

        Assert.Equal(EmbeddedVideoType.Unknown, video.Type);
        Assert.Equal("", video.Id);
        Assert.Null(video.EmbedHtml);
        Assert.Null(ContentUtils.GetVideoEmbedUrl(url!));
        Assert.False(ContentUtils.IsVideoUrl(url!));
    }

    [Fact]
    public void Tel_links_keep_digits_and_dial_signs_and_the_home_page_id_is_the_second_path_entry()
    {
        // Spaces and letters are dropped while +, parentheses, hyphens and dots stay, so the
        // trailing text disappears from the number.
        Assert.Equal("+31(0)20-123.45", ContentUtils.FormatTelLink("+31 (0)20-123.45 ext"));
        Assert.Equal("", ContentUtils.FormatTelLink(" "));
        // GetHomePageId returns the second comma-separated entry as an int.
        Assert.Equal(1061, ContentUtils.GetHomePageId("-1,1061,1100"));
    }
}
