using Application.Common;
using Application.Common.Models.Cms;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Example;

/// <summary>The site's page model shared by its views.</summary>
public class SiteMasterModel : IMasterModel
{
    public string SiteName { get; init; } = "";
}

public class SiteMasterModelFactory : IMasterModelFactory
{
    /// <summary>
    /// The content argument is ignored, so every page gets the same fixed site name.
    /// </summary>
    public IMasterModel Create(IPublishedContent? content = null) => new SiteMasterModel { SiteName = "Example site" };
}
