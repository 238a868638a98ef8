using Microsoft.AspNetCore.Mvc;
using Umbraco.Cms.Web.Common.Controllers;

namespace Example.Controllers;

/// <summary>The page: master model, notification and contact form.</summary>
public class HomeController : RenderController
{
    public IActionResult Index() => View();
}
