using Application.Common.Extensions;
using Microsoft.AspNetCore.Http;

namespace Application.Common.Services;

/// <summary>
/// Gives the site's address from the current request.
/// </summary>
public class AppHelperService
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public AppHelperService(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// The current request's base URL in the form GetBaseUrl gives (scheme://host[:port], no trailing
    /// slash), or null outside a request. Unless isDev is set, the scheme is https, the site's public
    /// address.
    /// </summary>
    public virtual string? GetAbsoluteUrl(bool isDev = false)
    {
        var request = _httpContextAccessor.HttpContext?.Request;

        if (request == null)
        {
            return null;
        }

        return isDev ? request.GetBaseUrl() : $"https://{request.Host}";
    }
}
