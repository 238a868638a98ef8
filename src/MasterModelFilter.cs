/*
 * Makes sure views from Umbraco render and surface controllers have a master model in their
 * ViewData. After the action has run, it adds one built by the injected factory. It does nothing
 * when the result is a redirect or an Umbraco page result, or when the action already set a model.
 */
using Application.Common.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Umbraco.Cms.Web.Common.Controllers;

namespace Application.Common
{
    public class MasterModelFilter : IActionFilter
    {
        private readonly IMasterModelFactory _masterModelFactory;

        public MasterModelFilter(IMasterModelFactory masterModelFactory)
        {
            _masterModelFactory = masterModelFactory;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {

        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            if(context.Controller is RenderController== false
                && context.Controller is Umbraco.Cms.Web.Website.Controllers.SurfaceController == false)
            {
                return;
            }

            var result = context.Result;

            if (result is RedirectResult or RedirectToActionResult or Umbraco.Cms.Web.Website.ActionResults.RedirectToUmbracoPageResult or Umbraco.Cms.Web.Website.ActionResults.UmbracoPageResult)
            {
                return;
            }


            // Only the two accepted controller types get this far. The cast is needed to reach
            // ViewData, and it gives null for any controller that does not derive from Controller.
            var controller = context.Controller as Controller;

            if (controller is null) 
                return;

            // A master model the action set itself is kept, so the factory is called only when
            // ViewData has none yet.
            if(controller.ViewData.GetMasterModel() == null)
            {
                controller.ViewData.AddMasterModel(_masterModelFactory.Create());
            }
        }

    }
}
