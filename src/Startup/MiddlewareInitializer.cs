/*
 * Extension methods for the request pipeline: an HTTPS redirect plus IIS rewrite rules, custom
 * error pages, and a configuration dump that exists only in development. UseCustomErrorPages runs
 * the rest of the pipeline a second time with the path changed to /error/{code} when a response
 * ends with one of the chosen status codes. It therefore only covers components registered after
 * it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Application.Common.Startup;

public static class MiddlewareInitializer
{

    /// <summary>
    /// Adds HTTPS redirection and IIS URL Rewrite rules from a rules file (IISUrlRewrite.xml)
    /// </summary>
    public static void UseIISUrlRewriter(
        this IApplicationBuilder app,
        IWebHostEnvironment env,
        string filePath = "IISUrlRewrite.xml")
    {
        var options = new RewriteOptions()
               .AddRedirectToHttps()
               .AddIISUrlRewrite(env.ContentRootFileProvider, filePath, false);

        app.UseRewriter(options);
    }

    /// <summary>
    /// Re-executes failed requests against /error/500 and /error/{statusCode}
    /// </summary>
    public static void UseCustomErrorPages(
        this IApplicationBuilder app,
        IWebHostEnvironment env,
        int[] statusCodes = null,
        string[] excludedPaths = null)
    {
        // The defaults handle 404 and 500. If the array passed in leaves out 500, no exception
        // handler is added outside development.
        statusCodes ??= new[] { 404, 500 };
        excludedPaths ??= Array.Empty<string>();

        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }
        else if (statusCodes.Contains(500))
        {
            app.UseExceptionHandler("/error/500");
        }    

        app.Use(async (context, next) =>
        {
            await next();

            // A response that has already started sending can't be replaced, so only unstarted
            // ones are handled. For example, a 404 for /missing leads to a second pass with the
            // path /error/404.
            if (!context.Response.HasStarted && statusCodes.Contains(context.Response.StatusCode))
            {
                foreach (var excludedPath in excludedPaths)
                {
                    // Blank entries are skipped. Matching is by whole path segment, so an entry
                    // /api excludes /api/items but not /apix.
                    if (!string.IsNullOrWhiteSpace(excludedPath)
                        && context.Request.Path.StartsWithSegments(excludedPath))
                    {
                        return;
                    }
                }
              
                context.Request.Path = $"/error/{context.Response.StatusCode}";
                await next();
            }

        });
    }

    /// <summary>
    /// Adds configuration debug endpoint
    /// </summary>
    public static void UseDebugInfoEndpoint(this IApplicationBuilder app, IWebHostEnvironment env, IConfiguration config)
    {
        app.UseEndpoints(endpoints =>
        {

            // Useful for checking what environment you are running and which settings file is being used
            if (env.IsDevelopment())
            {
                // The cast gives null when config is not an IConfigurationRoot, and an empty body
                // is written in that case.
                endpoints.MapGet("/debug-config", ctx => ctx.Response.WriteAsync((config as IConfigurationRoot)?.GetDebugView() ?? ""));
            }
        });
    }
}
