using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Web;
using Application.Common.Extensions;
using Application.Common.Helpers;
using Application.Common.Models;
using Application.Common.Models.Configuration;
using Application.Common.Models.Database;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NPoco;
using PreMailer.Net;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Application.Common.Services;

/// <summary>
/// Sends HTML mail over SMTP and, unless told otherwise, records each message with at least one
/// recipient in the _EmailLog table before sending.
/// </summary>
public class EmailService
{
    private readonly ILogger<EmailService> _logger;
    private readonly GlobalSettings? _globalSettings;
    private readonly AppHelperService _appHelperService;
    private readonly FileHelperService _fileHelperService;
    private readonly IScopeProvider _scopeProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailService"/> class.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="globalSettings"></param>
    /// <param name="appHelperService"></param>
    /// <param name="fileHelperService"></param>
    /// <param name="scopeProvider"></param>
    public EmailService(
        ILogger<EmailService> logger,
        IOptions<GlobalSettings?> globalSettings,
        AppHelperService appHelperService,
        FileHelperService fileHelperService,
        IScopeProvider scopeProvider)
    {
        _logger = logger;
        _globalSettings = globalSettings.Value;
        _appHelperService = appHelperService;
        _fileHelperService = fileHelperService;
        _scopeProvider = scopeProvider;
    }

    /// <summary>
    /// Processes and sends email workflows with placeholder replacement and attachments.
    /// </summary>
    /// <param name="messageVariables">Dictionary of variables to replace in the email templates.</param>
    /// <param name="emailWorkflows">Collection of email workflows to be processed.</param>
    /// <param name="emailType">Optional email type to be included in the email log.</param>
    /// <param name="attachments">Optional dictionary of attachments to include in the email.</param>
    /// <param name="formUrl">Optional form URL to be included in the email log.</param>
    /// <param name="templatePath">Optional path to the email template.</param>
    /// <param name="useDefaultTemplate">Flag indicating whether to use the default email template. If false and there is no template provided, email body from the workflow will be used as the email body.</param>
    /// <param name="formModel">Optional form model to be serialized and included in the email log.</param>
    /// <param name="saveLog">Whether to save the email log to the database. Defaults to true.</param>
    public virtual async Task ProcessEmailWorkflowsAsync(Dictionary<string, string> messageVariables,
        IEnumerable<EmailWorkflowFields> emailWorkflows,
        string? emailType = null,
        Dictionary<string, object?>? attachments = null,
        string? formUrl = null,
        string? templatePath = null,
        bool useDefaultTemplate = false,
        object? formModel = null,
        bool saveLog = true)
    {
        var absoluteUrl = _appHelperService.GetAbsoluteUrl();
        foreach (var workflow in emailWorkflows)
        {
            // Workflows missing a sender name, sender, recipient or subject are skipped silently
            // rather than failing the whole batch.
            if (!string.IsNullOrWhiteSpace(workflow.FromName) && !string.IsNullOrWhiteSpace(workflow.From) &&
                !string.IsNullOrWhiteSpace(workflow.To) && !string.IsNullOrWhiteSpace(workflow.Subject))
            {
                // This mutates the caller's workflow objects, so placeholders are resolved before
                // the template is chosen and the fields are reused below.
                ReplacePlaceholders(workflow, messageVariables);
                // A loaded template wins whenever a path is given or the default is requested;
                // otherwise the workflow body itself is the whole email.
                var templateBody = (useDefaultTemplate || templatePath != null)
                    ? await _fileHelperService.GetMailTemplateAsync(templatePath)
                    : workflow.Body;
                if (templateBody == null) throw new Exception("Email body can't be empty");
                
                // Title, heading and body are injected first so placeholders inside the workflow
                // body are then filled by the variable pass that follows.
                var emailBody = new StringBuilder(templateBody)
                    .Replace("{{MailTitle}}", workflow.Subject)
                    .Replace("{{MailHeading}}", workflow.Heading.ReplaceBrackets().ToString())
                    .Replace("{{MailBody}}", workflow.Body)
                    .ToString();
                emailBody = MailUtils.ReplacePlaceholders(emailBody, messageVariables);
                emailBody = MailUtils.AddAbsolutePaths(emailBody, absoluteUrl);
                // CSS is inlined last so styles reach every element added by the earlier
                // replacements and path rewriting.
                emailBody = PreMailer.MoveCssInline(emailBody, false).Html;
                // Passing false for optimizeBodyHtml keeps the template's own html document
                // instead of wrapping it again.
                await SendEmailAsync(workflow.From, workflow.FromName, workflow.To, workflow.Subject, emailBody,
                    workflow.Cc, workflow.Bcc, workflow.ReplyTo, emailType, attachments, formUrl, false, formModel, saveLog);
            }
        }
    }

    /// <summary>
    ///  Sends the email with provided template.
    /// </summary>
    /// <param name="from">Sender email</param>
    /// <param name="fromName">Sender name</param>
    /// <param name="to">Recipient email</param>
    /// <param name="subject">Email subject</param>
    /// <param name="body">Email body</param>
    /// <param name="templatePath">Template path. If empty, default template is used.</param>
    /// <param name="cc">CC email</param>
    /// <param name="bcc">BCC email</param>
    /// <param name="emailType">Email type. Used to search emails in database.</param>
    /// <param name="attachments">Email attachment pair. Can be file path string, Stream or Attachment</param>
    /// <param name="formUrl">Form Url. Used to save it to the database.</param>
    /// <param name="replyTo">Reply to email</param>
    /// <param name="formModel">Form model. Serialized to json and used to reply form the database.</param>
    /// <param name="saveLog">
    /// Whether the email log should be saved to the database. Can be useful when the email is sent by a robot amd you don't want to clog your database.
    /// </param>
    /// <param name="messageVariables">Dictionary of variables to replace in the email templates.</param>
    public virtual async Task SendEmailWithTemplateAsync(string from, string fromName, string to, string subject, string body,
        string? templatePath = null, string? cc = null, string? bcc = null, string? emailType = null,
        Dictionary<string, object?>? attachments = null, string? formUrl = null, string? replyTo = null,
        object? formModel = null, bool saveLog = true, Dictionary<string, string>? messageVariables = null)
    {
        // Here the template is always loaded, so a missing template aborts the send rather than
        // falling back to the plain body.
        var templateBody = await _fileHelperService.GetMailTemplateAsync(templatePath);
        if (templateBody == null) throw new Exception("Email body can't be empty");

        // Variables are applied before the body is inserted, so placeholders inside the caller's
        // body are left as written.
        if (messageVariables is { Count: > 0 })
            templateBody = MailUtils.ReplacePlaceholders(templateBody, messageVariables);
        
        templateBody = templateBody
            .Replace("{{MailTitle}}", subject)
            .Replace("{{MailHeading}}", subject)
            .Replace("{{MailBody}}", body);
        templateBody = MailUtils.AddAbsolutePaths(templateBody, _appHelperService.GetAbsoluteUrl());
        templateBody = PreMailer.MoveCssInline(templateBody, false).Html;
        await SendEmailAsync(from, fromName, to, subject, templateBody, cc, bcc, replyTo, emailType, attachments,
            formUrl, false, formModel, saveLog);
    }

    /// <summary>
    /// Sends the email with provided parameters.
    /// </summary>
    /// <param name="from">Sender email address</param>
    /// <param name="fromName">Sender name</param>
    /// <param name="to">Recipient email address</param>
    /// <param name="subject">Email subject line</param>
    /// <param name="body">Email HTML body content</param>
    /// <param name="cc">CC email address(es), comma or semicolon separated</param>
    /// <param name="bcc">BCC email address(es), comma or semicolon separated</param>
    /// <param name="replyTo">Reply-to email address(es), comma or semicolon separated</param>
    /// <param name="emailType">Email type identifier for logging and filtering</param>
    /// <param name="attachments">Email attachments dictionary. Supports file paths, Streams, or pre-configured Attachment objects</param>
    /// <param name="formUrl">Form URL reference used for database logging</param>
    /// <param name="optimizeBodyHtml">Whether to optimize and format the HTML body for better email client compatibility</param>
    /// <param name="formModel">Form model object that will be serialized to JSON for database logging</param>
    /// <param name="saveLog">Whether to save the email log to the database</param>
    /// <returns></returns>
    public virtual async Task SendEmailAsync(string from, string fromName, string to, string subject, string body,
        string? cc = null,
        string? bcc = null, string? replyTo = null, string? emailType = null,
        Dictionary<string, object?>? attachments = null, string? formUrl = null, bool optimizeBodyHtml = false,
        object? formModel = null, bool saveLog = true)
    {
        // Only null is rejected here; empty strings pass and are handled by the address filtering
        // below.
        if (from == null) throw new ArgumentNullException("Sender address can't be empty");
        if (to == null) throw new ArgumentNullException("Recipient address can't be empty");
        if (subject == null) throw new ArgumentNullException("Subject can't be empty");
        if (body == null) throw new ArgumentNullException("Email body can't be empty");
        // With no form model, the log stores these send parameters as JSON instead of the raw
        // body.
        formModel ??= new { from, fromName, to, subject, body, cc, bcc, replyTo, emailType, formUrl };

        using MailMessage message = new MailMessage();

        // If the value cannot be reduced to an address, the configured SMTP sender is used
        // instead.
        from = from.MailboxToEmailAddress();
        if (from == null) from = _globalSettings?.Smtp?.From;
        message.From = new MailAddress(from, fromName);

        var separators = new[] { ',', ';' };
        to = to.Trim();
        cc = cc?.Trim();
        bcc = bcc?.Trim();

        foreach (var toAddress in to.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            if (toAddress.IsValidMailAddress())
                message.To.Add(new MailAddress(toAddress));

        foreach (var replyToAddress in replyTo?.Split(separators, StringSplitOptions.RemoveEmptyEntries) ??
                                       Array.Empty<string>())
            if (replyToAddress.IsValidMailAddress()) message.ReplyToList.Add(new MailAddress(replyToAddress));

        foreach (var ccAddress in cc?.Split(separators, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>())
            if (ccAddress.IsValidMailAddress())
                message.CC.Add(new MailAddress(ccAddress));

        foreach (var bccAddress in bcc?.Split(separators, StringSplitOptions.RemoveEmptyEntries) ??
                                   Array.Empty<string>())
            if (bccAddress.IsValidMailAddress())
                message.Bcc.Add(new MailAddress(bccAddress));

        // Attachments may be a file path, a Stream or a ready Attachment; null values and any
        // other type are ignored.
        if (attachments?.Any() == true)
            foreach (var attachment in attachments)
            {
                if (attachment.Value == null) continue;
                switch (attachment.Value)
                {
                    case string filePath:
                    {
                        var att = new Attachment(filePath, "application/octet-stream")
                        {
                            Name = attachment.Key
                        };
                        message.Attachments.Add(att);
                        break;
                    }
                    case Stream attStream:
                        // Rewinding matters because the stream may already have been read, for
                        // example while validating an upload.
                        attStream.Position = 0;
                        message.Attachments.Add(new Attachment(attStream, attachment.Key,
                            "application/octet-stream"));
                        break;
                    case Attachment att:
                        message.Attachments.Add(att);
                        break;
                }
            }

        // The wrapper is added only when asked for and only when the body has no html element of
        // its own.
        if (optimizeBodyHtml && body.IndexOf("<html", StringComparison.OrdinalIgnoreCase) == -1)
        {
            var originalBody = body;
            body = string.Empty;
            body +=
                "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
            body += "<html xmlns=\"http://www.w3.org/1999/xhtml\">";
            body += "<head>";
            body += "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />";
            body += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />";
            // The subject is HTML-encoded so characters like < or & cannot break the document
            // head.
            body += "<title>" + HttpUtility.HtmlEncode(subject) + "</title>";
            body += "<style type=\"text/css\"></style>";
            body += "</head>";
            body += "<body>" + originalBody + "</body>";
            body += "</html>";
        }

        message.Subject = subject;
        message.SubjectEncoding = Encoding.UTF8;
        message.Body = body;
        message.BodyEncoding = Encoding.UTF8;
        message.IsBodyHtml = true;

        // With no valid recipient nothing is logged and nothing is sent, and no error is raised.
        if (message.To.Any())
        {
            if (saveLog)
            {
                // A logging failure is recorded but never stops the email from being sent.
                try
                {
                    using (var scope = _scopeProvider.CreateScope())
                    {
                        //Insert data into database
                        await scope.Database.InsertAsync(new EmailLog
                        {
                            Type = emailType,
                            Url = formUrl,
                            From = from,
                            FromName = fromName,
                            To = to,
                            Cc = cc,
                            Bcc = bcc,
                            Subject = subject,
                            Message = formModel != null ? SerializeModelToJson(formModel) : body
                        });
                        // Without Complete the scope rolls back and the log row is discarded.
                        scope.Complete();
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to save email log to database");
                }
            }

            using var smtpClient = new SmtpClient();
            try
            {
                ConfigureSmtpClient(smtpClient);
                // Send failures are logged and rethrown so callers can react; the log row is
                // already stored at this point.
                await smtpClient.SendMailAsync(message);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to send email");
                throw;
            }
        }

        // Streams and Attachment objects belong to the caller and are shared by every workflow, so
        // they are detached before the message is disposed.
        foreach (var shared in message.Attachments.Where(a =>
                     attachments!.ContainsValue(a) || attachments.ContainsValue(a.ContentStream)).ToList())
            message.Attachments.Remove(shared);
    }

    /// <summary>
    /// SSL is always enabled, so the configured host and port must accept encrypted connections.
    /// </summary>
    private void ConfigureSmtpClient(SmtpClient smtpClient)
    {
        if (_globalSettings?.Smtp?.Host == null)
        {
            throw new Exception("Missing SMTP settings");
        }

        smtpClient.Host = _globalSettings.Smtp.Host;
        smtpClient.Port = _globalSettings.Smtp.Port;
        smtpClient.Credentials =
            new NetworkCredential(_globalSettings.Smtp.Username, _globalSettings.Smtp.Password);
        smtpClient.EnableSsl = true;
    }

    private string SerializeModelToJson(object model)
    {
        return RemoveUploadsFromModel(model).SerializeToJsonString()!;
    }

    /// <summary>
    /// Upload and stream properties are cleared in place on the caller's object so file content
    /// never reaches the JSON log.
    /// </summary>
    private object RemoveUploadsFromModel(object model)
    {
        foreach (var property in model.GetType().GetProperties())
            if (typeof(IFormFile).IsAssignableFrom(property.PropertyType) || property.PropertyType == typeof(Stream))
                property.SetValue(model, null);

        return model;
    }

    private void ReplacePlaceholders(EmailWorkflowFields workflow, Dictionary<string, string> messageVariables)
    {
        workflow.Subject = MailUtils.ReplacePlaceholders(workflow.Subject, messageVariables);
        workflow.Body = MailUtils.ReplacePlaceholders(workflow.Body, messageVariables);
        workflow.To = MailUtils.ReplacePlaceholders(workflow.To, messageVariables);
        workflow.ReplyTo = MailUtils.ReplacePlaceholders(workflow.ReplyTo, messageVariables);
        workflow.Cc = MailUtils.ReplacePlaceholders(workflow.Cc, messageVariables);
        workflow.Bcc = MailUtils.ReplacePlaceholders(workflow.Bcc, messageVariables);
        workflow.From = MailUtils.ReplacePlaceholders(workflow.From, messageVariables);
        workflow.FromName = MailUtils.ReplacePlaceholders(workflow.FromName, messageVariables);
    }
}
