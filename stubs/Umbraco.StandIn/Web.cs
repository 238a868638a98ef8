// Stand-in for Umbraco CMS (Umbraco.Cms.Web.Common / Umbraco.Cms.Web.Website): the controller bases
// and action results that the library's files name, as plain ASP.NET Core MVC types.
using Microsoft.AspNetCore.Mvc;

namespace Umbraco.Cms.Web.Common.Controllers
{
    /// <summary>Base of the site's page controllers.</summary>
    public abstract class RenderController : Controller
    {
    }
}

namespace Umbraco.Cms.Web.Website.Controllers
{
    /// <summary>Base of the site's form controllers.</summary>
    public abstract class SurfaceController : Controller
    {
    }
}

namespace Umbraco.Cms.Web.Website.ActionResults
{
    /// <summary>Redirects to the URL of a page.</summary>
    public class RedirectToUmbracoPageResult : RedirectResult
    {
        public RedirectToUmbracoPageResult(string pageUrl) : base(pageUrl)
        {
        }
    }

    /// <summary>Renders a page's view again from a form post, keeping the posted ModelState.</summary>
    public class UmbracoPageResult : ViewResult
    {
        public UmbracoPageResult(string viewName) => ViewName = viewName;
    }
}
