/*
 * Contract for creating a master model, optionally from published content.
 */
using Application.Common.Models.Cms;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Application.Common
{
    public interface IMasterModelFactory
    {
        IMasterModel Create(IPublishedContent content = null);
    }
}
