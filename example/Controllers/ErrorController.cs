using Microsoft.AspNetCore.Mvc;

namespace Example.Controllers;

public class ErrorController : Controller
{
    /// <summary>
    /// The int constraint stops a non-numeric code from matching this route.
    /// </summary>
    [Route("error/{code:int}")]
    public IActionResult Index(int code) => View(code);
}
