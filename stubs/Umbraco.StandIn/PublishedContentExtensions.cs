// Stand-in for Umbraco CMS (Umbraco.Cms.Web.Common): the "friendly" IPublishedContent extensions,
// which call Umbraco Core's overloads with the services held by StaticServiceProvider.Instance.
using Microsoft.Extensions.DependencyInjection;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Routing;

namespace Umbraco.Extensions;

public static class FriendlyPublishedContentExtensions
{
    public static T? Value<T>(this IPublishedContent content, string alias, string? culture = null,
        string? segment = null, Fallback fallback = default, T? defaultValue = default)
        => content.Value(StaticServiceProvider.Instance.GetRequiredService<IPublishedValueFallback>(), alias,
            culture, segment, fallback, defaultValue);

    public static string Url(this IPublishedContent content, string? culture = null, UrlMode mode = UrlMode.Default)
        => content.Url(StaticServiceProvider.Instance.GetRequiredService<IPublishedUrlProvider>(), culture, mode);
}
