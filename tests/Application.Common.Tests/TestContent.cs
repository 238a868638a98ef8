/*
 * Builds mocked published content whose properties come from an alias-to-value dictionary and
 * whose culture list comes from the given codes. Create first replaces
 * StaticServiceProvider.Instance with a new provider holding a value-fallback mock and a URL
 * provider, so every call resets those shared services. Because that static is shared, the
 * assembly attribute turns off parallel test runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Moq;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Cms.Core.Routing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Application.Common.Tests;

/// <summary>
/// IPublishedContent host objects with the given property values, and the services the friendly
/// Value and Url extensions take from StaticServiceProvider.Instance.
/// </summary>
internal static class TestContent
{
    public static IPublishedContent Create(Dictionary<string, object?> values, params string[] cultures)
    {
        var urlProvider = new Mock<IPublishedUrlProvider>();
        // The URL ignores the content and mode and echoes only the culture, so tests can see which
        // culture was passed.
        urlProvider.Setup(p => p.GetUrl(It.IsAny<IPublishedContent>(), It.IsAny<UrlMode>(), It.IsAny<string?>(), It.IsAny<Uri?>()))
            .Returns((IPublishedContent _, UrlMode _, string? culture, Uri? _) => $"/{culture}/page/");
        StaticServiceProvider.Instance = new ServiceCollection()
            .AddSingleton(Mock.Of<IPublishedValueFallback>())
            .AddSingleton(urlProvider.Object)
            .BuildServiceProvider();

        var contentType = new Mock<IPublishedContentType>();
        var content = new Mock<IPublishedContent>();
        content.Setup(c => c.ContentType).Returns(contentType.Object);
        contentType.Setup(t => t.ItemType).Returns(PublishedItemType.Content);
        // Each culture's name and URL segment are the culture code itself.
        content.Setup(c => c.Cultures).Returns(cultures.ToDictionary(c => c, c => new PublishedCultureInfo(c, c, null, DateTime.Now)));
        foreach (var (alias, value) in values)
        {
            contentType.Setup(t => t.GetPropertyType(alias)).Returns(Mock.Of<IPublishedPropertyType>());
            var property = new Mock<IPublishedProperty>();
            // Culture and segment arguments are ignored, so a per-culture value has to be stored
            // under its own alias; HasValue is false exactly when the stored value is null.
            property.Setup(p => p.HasValue(It.IsAny<string?>(), It.IsAny<string?>())).Returns(value != null);
            property.Setup(p => p.GetValue(It.IsAny<string?>(), It.IsAny<string?>())).Returns(value);
            // Aliases missing from the dictionary get no setup, so GetProperty returns the loose
            // mock's default for them.
            content.Setup(c => c.GetProperty(alias)).Returns(property.Object);
        }

        return content.Object;
    }
}
