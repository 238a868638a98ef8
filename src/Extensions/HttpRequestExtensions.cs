/*
 * Builds URLs from the current request and reads single query-string values with typed fallbacks.
 * GetRawUrl reuses GetBaseUrl when the absolute form is asked for, then appends the path and,
 * optionally, the query string, which already carries its leading '?'. The typed readers treat a
 * missing, empty or whitespace value as absent and return the default. They also return the
 * default when parsing fails.
 */
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Application.Common.Extensions;

public static class HttpRequestExtensions
{
    public static string GetBaseUrl(this HttpRequest request)
    {
        var sb = new StringBuilder();

        sb.Append(request.Scheme);
        sb.Append("://");
        sb.Append(request.Host);

        return sb.ToString();
    }

    public static string GetRawUrl(this HttpRequest request, bool absoluteUrl = false, bool includeQueryString = false)
    {
        var sb = new StringBuilder();

        if (absoluteUrl)
        {
            sb.Append(request.GetBaseUrl());
        }

        sb.Append(request.Path);

        if (includeQueryString)
        {
            sb.Append(request.QueryString);
        }

        return sb.ToString();
    }

    public static string GetQueryString(this HttpRequest request, string key, string defaultValue = "")
    {
        // When the key repeats, StringValues.ToString joins its values with commas.
        var str = request.Query[key];

        if (string.IsNullOrWhiteSpace(str))
        {
            return defaultValue;
        }

        return str.ToString();
    }

    public static int GetQueryStringAsInt(this HttpRequest request, string key, int defaultValue = 0)
    {
        var str = request.Query[key];

        if (!string.IsNullOrWhiteSpace(str) && int.TryParse(str.ToString(), out var value))
        {
            return value;
        }

        return defaultValue;
    }

    public static bool GetQueryStringAsBool(this HttpRequest request, string key, bool defaultValue = false)
    {
        var str = request.Query[key];

        // bool.TryParse accepts "true" or "false" in any letter case; "1" or "yes" fall back to
        // the default.
        if (!string.IsNullOrWhiteSpace(str) && bool.TryParse(str!, out var value))
        {
            return value;
        }

        return defaultValue;
    }

    public static Guid GetQueryStringAsGuid(this HttpRequest request, string key, Guid? defaultValue = null)
    {
        var str = request.Query[key];

        if (!string.IsNullOrWhiteSpace(str) && Guid.TryParse(str!, out var value))
        {
            return value;
        }

        // A null default yields Guid.Empty.
        return defaultValue ?? Guid.Empty;
    }
}
