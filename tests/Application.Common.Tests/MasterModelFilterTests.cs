/*
 * Runs MasterModelFilter.OnActionExecuted on hand-built ActionExecutedContexts and reads back what
 * ends up in the controller's ViewData. The tests expect the factory's model to be added only for
 * RenderController and SurfaceController subclasses returning a view. Redirects, Umbraco page
 * results, other controllers and a model the action already set are expected to be left untouched.
 */
using Application.Common.Extensions;
using Application.Common.Models.Cms;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Moq;
using Umbraco.Cms.Web.Common.Controllers;
using Umbraco.Cms.Web.Website.ActionResults;
using Umbraco.Cms.Web.Website.Controllers;

namespace Application.Common.Tests;

public class MasterModelFilterTests
{
    private class PageController : RenderController;

    private class FormController : SurfaceController;

    private class OtherController : Controller;

    /// <summary>
    /// The factory returns this one instance, so Assert.Same proves the filter stored the factory's
    /// result.
    /// </summary>
    private readonly IMasterModel _model = new();

    private IMasterModel? Run(Controller controller, IActionResult result, IMasterModel? existing = null)
    {
        // A pre-set model stands for one the action put into ViewData itself before the filter
        // runs.
        if (existing != null)
        {
            controller.ViewData.AddMasterModel(existing);
        }

        // The context has an empty filter list, the test controller and the result under test,
        // which is all OnActionExecuted reads here.
        var context = new ActionExecutedContext(new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor()),
            [], controller) { Result = result };
        new MasterModelFilter(Mock.Of<IMasterModelFactory>(f => f.Create(null!) == _model)).OnActionExecuted(context);
        return controller.ViewData.GetMasterModel();
    }

    [Fact]
    public void Page_and_form_controllers_get_the_model_and_others_are_left_alone()
    {
        Assert.Same(_model, Run(new PageController(), new ViewResult()));
        Assert.Same(_model, Run(new FormController(), new ViewResult()));
        Assert.Null(Run(new OtherController(), new ViewResult()));
    }

    [Fact]
    public void Redirects_and_a_model_the_action_set_itself_are_left_alone()
    {
        var own = new IMasterModel();

        Assert.Null(Run(new PageController(), new RedirectResult("/")));
        Assert.Null(Run(new PageController(), new RedirectToActionResult("Index", "Home", null)));
        Assert.Null(Run(new FormController(), new RedirectToUmbracoPageResult("/")));
        Assert.Null(Run(new FormController(), new UmbracoPageResult("Index")));
        // When ViewData already has a model, the filter keeps it instead of the factory's.
        Assert.Same(own, Run(new PageController(), new ViewResult(), own));
    }
}
