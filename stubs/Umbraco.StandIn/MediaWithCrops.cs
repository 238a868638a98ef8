// Stand-in for Umbraco CMS (Umbraco.Cms.Core.Models.MediaWithCrops of the Infrastructure package):
// a media item as an image cropper value picks it.
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Umbraco.Cms.Core.Models;

public class MediaWithCrops : PublishedContentWrapped
{
    public MediaWithCrops(IPublishedContent content, IPublishedValueFallback publishedValueFallback)
        : base(content, publishedValueFallback)
    {
    }

    /// <summary>The wrapped media item.</summary>
    public IPublishedContent Content => Unwrap();
}
