/*
 * Registers an ImageSharp hook that rewrites each image request's processing commands before they
 * run. Requests referred from the Umbraco backoffice, or for paths containing /umbraco/assets/,
 * are left unchanged. If the browser accepts WebP and the path ends in png, jpg or jpeg, the
 * format is forced to WebP with a configured or default quality, and the response is marked to
 * vary by Accept. A noformat query key instead removes any format command. Finally, requested
 * width and height above a configured maximum are replaced by that maximum.
 */
using Application.Common.Models.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SixLabors.ImageSharp.Web;
using SixLabors.ImageSharp.Web.Commands;
using SixLabors.ImageSharp.Web.Middleware;
using SixLabors.ImageSharp.Web.Processors;

namespace Application.Common.Startup;

public static class ImageSharpInitializer
{
    public static void AddImageSharpAutoConversion(
        this IServiceCollection services,
        IConfiguration config)
    {
        var imageProcessorSettings = config.GetSection(ImageProcessorSettings.ConfigurationKey);
        services.Configure<ImageSharpMiddlewareOptions>(options =>
        {
            options.OnParseCommandsAsync = context =>
            {
                var referer = context.Context.Request.Headers["Referer"].ToString();
                var path = context.Context.Request.Path.ToString();
                // The flag is true unless the query string has a noformat key. For example,
                // ?noformat=1 makes it false.
                var returnImageInDefaultFormat = !context.Context.Request.Query.ContainsKey("noformat");

                // Exclude Umbraco backoffice
                if (referer.StartsWith($"{context.Context.Request.Scheme}://{context.Context.Request.Host}/umbraco"))
                {
                    return Task.CompletedTask;
                }

                if (path.Contains("/umbraco/assets/"))
                {
                    return Task.CompletedTask;
                }

                if (!returnImageInDefaultFormat)
                {
                    context.Commands.Remove("format");
                }
                var webpSupported = returnImageInDefaultFormat
                    && context.Context.Request.GetTypedHeaders().Accept.Any(x => x.MediaType.Value == "image/webp");
                // Convert image paths with valid image extensions 
                // to the optimal format based on the requesting browser
                if (webpSupported
                    && !context.Commands.Contains("webp")
                    && !context.Commands.Contains("noformat"))
                {
                    if (path.EndsWith("png")
                        || path.EndsWith("jpg")
                        || path.EndsWith("jpeg"))
                    {
                        // Any format the caller asked for is replaced, and the WebP format is
                        // inserted as the first command.
                        context.Commands.Remove("format");
                        context.Commands.Insert(0, "format", "webp");
                        if (!context.Commands.Contains("quality"))
                        {
                            // A quality already in the request is kept. Otherwise the configured
                            // Quality is added, or 92 when that setting is missing.
                            context.Commands.Add("quality", imageProcessorSettings["Quality"] ?? "92");
                        }
                        // Vary: Accept tells caches that the body depends on the Accept header, so
                        // a cached WebP image is kept apart from the same URL requested without
                        // WebP support.
                        context.Context.Response.Headers.Append("Vary", "Accept");
                    }
                }

                // The cap comes from ResizeMaxSize, or 2400 when that setting is missing.
                // int.Parse throws if the setting is present but not an integer.
                var maxSize = int.Parse(imageProcessorSettings["ResizeMaxSize"] ?? "2400");
                var parsedWidth = context.Parser.ParseValue<uint>(context.Commands.GetValueOrDefault(ResizeWebProcessor.Width), context.Culture);
                var parsedHeight = context.Parser.ParseValue<uint>(context.Commands.GetValueOrDefault(ResizeWebProcessor.Height), context.Culture);
                // For example, width=4000 with the default cap becomes width=2400, while
                // height=1000 is left as requested.
                if (parsedWidth > maxSize)
                {
                    context.Commands.Remove(ResizeWebProcessor.Width);
                    context.Commands.Add(ResizeWebProcessor.Width, maxSize.ToString());
                }
                if (parsedHeight > maxSize)
                {
                    context.Commands.Remove(ResizeWebProcessor.Height);
                    context.Commands.Add(ResizeWebProcessor.Height, maxSize.ToString());
                }

                return Task.CompletedTask;
            };
        });
    }
}
