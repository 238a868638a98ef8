/*
 * Checks whether encoded HTML strings hold visible text and strips tags from them, always
 * returning a new encoded string.
 */
using System.Text.RegularExpressions;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

namespace Application.Common.Extensions
{
    public static class HtmlStringExtensions
    {
        public static bool HasValue(this IHtmlEncodedString data) => !data.ToString().IsNullOrWhiteSpace();
        public static bool HasNoValue(this IHtmlEncodedString data) => data.ToString().IsNullOrWhiteSpace();

        /// <summary>
        /// Null input gives an empty string; the lazy pattern removes each shortest span from
        /// '&lt;' to '&gt;', newlines included, so '&lt;b&gt;Hi&lt;/b&gt;' becomes 'Hi'.
        /// </summary>
        public static IHtmlEncodedString StripHtml(this IHtmlEncodedString value)
            => new HtmlEncodedString(Regex.Replace(value?.ToString() ?? "", @"<(.|\n)*?>", string.Empty));
    }
}
