using Application.Common.Helpers;
using Application.Common.Models;
using Application.Common.Models.Configuration;
using Application.Common.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Umbraco.Cms.Web.Website.ActionResults;
using Umbraco.Cms.Web.Website.Controllers;

namespace Example.Controllers;

/// <summary>The contact form: mails the message to the site's address.</summary>
public class ContactController : SurfaceController
{
    private readonly GenericEmailService _emailService;
    private readonly GenericMailSettings _mailSettings;

    public ContactController(GenericEmailService emailService, IOptions<GenericMailSettings> mailSettings)
    {
        _emailService = emailService;
        _mailSettings = mailSettings.Value;
    }

    [HttpPost]
    public async Task<IActionResult> Submit(string email, string message)
    {
        // An invalid address adds an error notification and redirects home without sending
        // anything.
        if (!MailUtils.IsValidEmailAddress(email))
        {
            NotificationUtils.AddErrorMessage(this, "Please enter a valid e-mail address.");
            // Redirecting rather than rendering keeps the TempData notification for the next
            // request.
            return new RedirectToUmbracoPageResult("/");
        }

        // From and To are both the configured sender, so the mail goes to the site's own mailbox.
        // The visitor's address appears only as ReplyTo, and the {{email}} and {{message}}
        // placeholders match the dictionary keys passed below.
        var workflow = new EmailWorkflowFields
        {
            From = _mailSettings.Smtp.From, To = _mailSettings.Smtp.From, ReplyTo = "{{email}}",
            Subject = "Contact form", Heading = "Message from {{email}}", Body = "<p>{{message}}</p>"
        };
        await _emailService.ProcessEmailWorkflowsAsync(new Dictionary<string, string> { ["email"] = email, ["message"] = message },
            [workflow], useDefaultTemplate: true);

        NotificationUtils.AddSuccessMessage(this, "Thank you, your message has been sent.");
        return new RedirectToUmbracoPageResult("/");
    }
}
