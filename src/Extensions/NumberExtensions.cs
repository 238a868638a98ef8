/*
 * Formats decimal, double and float values as culture-invariant strings for HTML output, so the
 * decimal separator is a period whatever the server culture. Each nullable overload returns its
 * defaultValue for null and otherwise delegates to the matching non-nullable overload. With the
 * default "F5" format, 3.14159265 becomes "3.14159" and 2 becomes "2.00000".
 */
using System.Globalization;

namespace Application.Common.Extensions;

public static class NumberExtensions
{
    public static string ToHtmlString(this decimal? number, string format = "F5", string defaultValue = "")
    {
        return number.HasValue ? number.Value.ToHtmlString(format) : defaultValue;
    }

    public static string ToHtmlString(this decimal number, string format = "F5")
    {
        return number
            .ToString(format, CultureInfo.InvariantCulture);
    }

    public static string ToHtmlString(this double? number, string format = "F5", string defaultValue = "")
    {
        return number.HasValue ? number.Value.ToHtmlString(format) : defaultValue;
    }

    public static string ToHtmlString(this double number, string format = "F5")
    {
        return number
            .ToString(format, CultureInfo.InvariantCulture);
    }

    public static string ToHtmlString(this float? number, string format = "F5", string defaultValue = "")
    {
        return number.HasValue ? number.Value.ToHtmlString(format) : defaultValue;
    }

    public static string ToHtmlString(this float number, string format = "F5")
    {
        return number
            .ToString(format, CultureInfo.InvariantCulture);
    }
}
