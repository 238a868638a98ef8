/*
 * Adds a Cache-Control header to static file responses, marking them public with a max age that
 * defaults to one year. Requests under the excluded path segments are skipped, and by default
 * these are the Umbraco backoffice and App_Plugins folders.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;

namespace Application.Common.Startup;

public static class StaticFileInitializer
{
    public static void AddStaticFileCacheControl(
        this IServiceCollection services,
        double maxAge = 31536000, // 12 months
        string[] excludeSegments = null)
    {
        excludeSegments ??= new[] { "/umbraco", "/App_Plugins" };

        services.Configure<StaticFileOptions>(options =>
        {
            options.OnPrepareResponse = ctx =>
            {
                foreach (var segment in excludeSegments)
                {
                    // The match ignores case and works on whole segments, so /Umbraco/x is
                    // excluded but /umbracoX is not.
                    if (ctx.Context.Request.Path.StartsWithSegments(segment, StringComparison.OrdinalIgnoreCase))
                    {
                        return; // Ignore backoffice requested files
                    }
                }

                var headers = ctx.Context.Response.GetTypedHeaders();
                // An existing Cache-Control value is reused so its other directives stay, and only
                // Public and MaxAge are overwritten.
                var cacheControl = headers.CacheControl ?? new CacheControlHeaderValue();
                cacheControl.Public = true;
                cacheControl.MaxAge = TimeSpan.FromSeconds(maxAge);
                headers.CacheControl = cacheControl;
            };
        });
    }
}
