/*
 * Recognises YouTube and Vimeo links with two shared patterns and, from the captured video id,
 * builds embed URLs, iframe markup, ids and preview image URLs. Every method tries the YouTube
 * pattern before the Vimeo one. Vimeo preview images come from Vimeo's oEmbed service with a
 * one-second timeout, and any failure there yields null.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using Application.Common.Models;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Umbraco.Cms.Core.Strings;

namespace Application.Common.Helpers
{
    public static class ContentUtils
    {
        /// <summary>
        /// Group 1 captures the 6 to 11 character id from watch?v=, embed/ and youtu.be links.
        /// </summary>
        const string _youTubeRegexPattern = @"(?:http|https)?:\/\/(?:www\.)?(?:youtube\.com\/\S*(?:(?:\/e(?:mbed))?\/|watch\?(?:\S*?&?v\=))|youtu\.be\/)([a-zA-Z0-9_-]{6,11})";
        /// <summary>
        /// Group 1 captures the numeric id, also inside channel and group video paths.
        /// </summary>
        const string _vimeoRegexPattern = @"(?:http|https)?:\/\/(?:www\.)?vimeo.com\/(?:channels\/(?:\w+\/)?|groups\/(?:[^\/]*)\/videos\/|)(\d+)(?:|\/\?)";
        /// <summary>
        /// Static instances, so each pattern is built once and reused by every call.
        /// </summary>
        private static readonly Regex _youTubeRegex = new Regex(_youTubeRegexPattern);
        private static readonly Regex _vimeoRegex = new Regex(_vimeoRegexPattern);

        /// <summary>
        /// Null is not a video; an empty string reaches the patterns and fails to match.
        /// </summary>
        public static bool IsVideoUrl(string url)
            => url is not null && (_youTubeRegex.IsMatch(url) || _vimeoRegex.IsMatch(url));

        public static EmbeddedVideoType GetVideoEmbedType(string videoUrl)
        {
            // Blank input is Unknown; a URL matching both patterns counts as YouTube.
            if (string.IsNullOrWhiteSpace(videoUrl)) return EmbeddedVideoType.Unknown;

            var youtubeMatch = _youTubeRegex.Match(videoUrl);
            var vimeoMatch = _vimeoRegex.Match(videoUrl);

            if (youtubeMatch.Success) return EmbeddedVideoType.YouTube;
            if (vimeoMatch.Success) return EmbeddedVideoType.Vimeo;

            return EmbeddedVideoType.Unknown;
        }

        /// <summary>
        /// Wraps the URL from GetVideoEmbedUrl in a fixed 1280x720 iframe inside a div carrying
        /// wrapperClass; both providers get the same markup, and blank or unmatched input gives
        /// null.
        /// </summary>
        public static IHtmlEncodedString GetVideoEmbedHtml(string videoUrl, bool autoplay = false, bool byline = true, bool controls = true, bool muted = false, bool portrait = true, string quality = "720p", string startAt = "", bool title = true, bool transparant = true, bool dnt = false, string wrapperClass = "")
        {
            if (string.IsNullOrWhiteSpace(videoUrl)) return null;

            var youtubeMatch = _youTubeRegex.Match(videoUrl);
            var vimeoMatch = _vimeoRegex.Match(videoUrl);

            var src = GetVideoEmbedUrl(videoUrl, autoplay, byline, controls, muted, portrait, quality, startAt, title, transparant, dnt);

            if (youtubeMatch.Success) return new HtmlEncodedString($"<div class=\"{wrapperClass}\"><iframe width=\"1280\" height=\"720\" src=\"{src}\" frameborder=\"0\" allow=\"autoplay; fullscreen; accelerometer; encrypted-media; gyroscope; picture-in-picture\" allowfullscreen=\"\"></iframe></div>");
            if (vimeoMatch.Success) return new HtmlEncodedString($"<div class=\"{wrapperClass}\"><iframe width=\"1280\" height=\"720\" src=\"{src}\" frameborder=\"0\" allow=\"autoplay; fullscreen; accelerometer; encrypted-media; gyroscope; picture-in-picture\" allowfullscreen=\"\"></iframe></div>");

            return null;
        }

        public static string GetVideoEmbedUrl(string videoUrl, bool autoplay = false, bool byline = true, bool controls = true, bool muted = false, bool portrait = true, string quality = "720p", string startAt = "", bool title = true, bool transparent = true, bool dnt = false)
        {
            if (string.IsNullOrWhiteSpace(videoUrl)) return null;

            var youtubeMatch = _youTubeRegex.Match(videoUrl);
            var vimeoMatch = _vimeoRegex.Match(videoUrl);

            if (youtubeMatch.Success)
            {
                // A value that does not already start with 'hd' maps to hd1080 for '1080p' and to
                // hd720 otherwise, so the default '720p' becomes 'hd720'.
                if(!quality.StartsWith("hd")) quality = quality == "1080p" ? "hd1080" : "hd720";
                // Uses the no-cookie embed host; Convert.ToInt32 turns each boolean into 1 or 0.
                var ytUrl = $"https://www.youtube-nocookie.com/embed/{youtubeMatch.Groups[1].Value}?rel=0&autoplay={Convert.ToInt32(autoplay)}&showinfo=0&vq={quality}";
                // YouTube takes the start time as a query parameter, while Vimeo below takes it as
                // a fragment.
                if (!string.IsNullOrWhiteSpace(startAt)) ytUrl += $"&t={startAt}";
                return ytUrl;
            }

            if (vimeoMatch.Success)
            {
                // Every player option is passed as 1 or 0, and quality is passed unchanged.
                var vimeoUrl = $"https://player.vimeo.com/video/{vimeoMatch.Groups[1].Value}?autoplay={Convert.ToInt32(autoplay)}&byline={Convert.ToInt32(byline)}&controls={Convert.ToInt32(controls)}&muted={Convert.ToInt32(muted)}&portrait={Convert.ToInt32(portrait)}&title={Convert.ToInt32(title)}&transparent={Convert.ToInt32(transparent)}&quality={quality}&dnt={Convert.ToInt32(dnt)}";
                if (!string.IsNullOrWhiteSpace(startAt)) vimeoUrl += $"#t={startAt}";
                return vimeoUrl;
            }

            return null;
        }

        /// <summary>
        /// Returns group 1 of the first pattern that matches, YouTube first, or null.
        /// </summary>
        public static string GetVideoEmbedId(string videoUrl)
        {
            if (string.IsNullOrWhiteSpace(videoUrl)) return null;

            var youtubeMatch = _youTubeRegex.Match(videoUrl);
            var vimeoMatch = _vimeoRegex.Match(videoUrl);

            if (youtubeMatch.Success) return youtubeMatch.Groups[1].Value;

            if (vimeoMatch.Success) return vimeoMatch.Groups[1].Value;

            return null;
        }

        public static async Task<string> GetVideoEmbedPreviewUrlAsync(string videoUrl)
        {
            if (string.IsNullOrWhiteSpace(videoUrl)) return null;

            var youtubeMatch = _youTubeRegex.Match(videoUrl);
            var vimeoMatch = _vimeoRegex.Match(videoUrl);

            // YouTube needs no request, because the thumbnail URL is built from the id alone.
            if (youtubeMatch.Success) return "https://i.ytimg.com/vi/" + youtubeMatch.Groups[1].Value + "/maxresdefault.jpg";

            try
            {
                if (vimeoMatch.Success)
                {
                    // A client is created and disposed per call; a timeout, a failed request or
                    // unparsable JSON lands in the empty catch and gives null.
                    using var client = new HttpClient();
                    client.Timeout = new TimeSpan(0, 0, 1);
                    var response = await client.GetAsync("https://vimeo.com/api/oembed.json?url=" + videoUrl);
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var jsonObject = JObject.Parse(jsonString);
                    // Swaps the '_640' marker for '_1200' in the thumbnail URL; a missing
                    // thumbnail_url gives null.
                    return jsonObject == null ? null : jsonObject["thumbnail_url"]?.ToString().Replace("_640", "_1200");
                }
            }
            catch { }

            return null;
        }

        //Replaces all letters and removes any spaces to make the phone number valid for a tel: link
        public static string FormatTelLink(string phoneNumber) => string.IsNullOrWhiteSpace(phoneNumber) ? string.Empty : Regex.Replace(phoneNumber, "[^.0-9\\-\\(\\)\\+]", string.Empty);

        //Takes the path returns the home page id
        public static int GetHomePageId(string path) => int.Parse(path.Split(',')[1]);

        /// <summary>
        /// Returns false for every call.
        /// </summary>
        public static bool IsInDebugMode() => false;
    }
}
