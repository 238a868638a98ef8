/*
 * Builds inline SVG markup that points at one symbol in a shared sprite sheet; the symbol id and
 * the icon's CSS class are both the prefix followed by the icon name.
 */
using Umbraco.Cms.Core.Strings;

namespace Application.Common.Helpers
{
    public static class SvgUtils
    {
        public static IHtmlEncodedString GetIconHtml(string iconName, string prefix = "", string additionalClasses = "")
            => new HtmlEncodedString($@"<svg xmlns=""http://www.w3.org/2000/svg"" class=""svg-icon {prefix}{iconName} {additionalClasses}"" aria-hidden=""true""><use xlink:href=""/icons/symbol-defs.svg#{prefix}{iconName}""></use></svg>");
    }
}
