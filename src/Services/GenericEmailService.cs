/*
 * Builds HTML emails and sends them over SMTP with MailKit. ProcessEmailWorkflowsAsync and
 * SendEmailWithTemplateAsync both fill a template, or the given body, with the subject, heading,
 * body and message variables. They then pass the HTML through MailUtils.AddAbsolutePaths, inline
 * the CSS with PreMailer and hand the result to SendEmailAsync. SendEmailAsync parses the
 * addresses, adds file, stream or MIME part attachments, and opens its own SMTP connection for
 * each message. Any server setting that is not passed in comes from the configured
 * GenericMailSettings.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using MimeKit;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Application.Common.Helpers;
using Application.Common.Models;
using Application.Common.Models.Configuration;
using Microsoft.Extensions.Options;
using PreMailer.Net;

namespace Application.Common.Services;

public class GenericEmailService
{
    private readonly ILogger<GenericEmailService> _logger;
    private readonly GenericMailSettings _mailSettings;
    private readonly AppHelperService _appHelperService;
    private readonly FileHelperService _fileHelperService;

    public GenericEmailService(
        ILogger<GenericEmailService> logger,
        IOptions<GenericMailSettings> mailSettings,
        AppHelperService appHelperService,
        FileHelperService fileHelperService)
    {
        _logger = logger;
        _mailSettings = mailSettings.Value;
        _appHelperService = appHelperService;
        _fileHelperService = fileHelperService;
    }

    /// <summary>
    /// Sends one email per workflow, in order, and the first workflow that fails validation or
    /// sending throws and stops the rest. Each workflow object is changed in place by placeholder
    /// substitution, so passing the same instances to a second call finds the placeholders already
    /// filled.
    /// </summary>
    public virtual async Task ProcessEmailWorkflowsAsync(Dictionary<string, string> messageVariables,
        IEnumerable<EmailWorkflowFields> emailWorkflows,
        Dictionary<string, MailAttachmentSource>? attachments = null,
        string? templatePath = null, bool useDefaultTemplate = false,
        string? host = null, int? port = null,
        SecureSocketOptions? secureSocketOptions = null, string? username = null,
        string? password = null)
    {
        // Obtained once and shared by every workflow in the loop.
        var absoluteUrl = _appHelperService.GetAbsoluteUrl(isDev: false);

        foreach (var workflow in emailWorkflows)
        {
            // These checks run on the raw fields, before placeholders are replaced. A value made
            // only of a placeholder therefore passes here and is checked again in SendEmailAsync
            // after substitution.
            if (string.IsNullOrWhiteSpace(workflow.FromAddress))
            {
                throw new ArgumentNullException("Sender address can't be empty");
            }

            if (string.IsNullOrWhiteSpace(workflow.To))
            {
                throw new ArgumentNullException("Recipient address can't be empty");
            }

            if (string.IsNullOrWhiteSpace(workflow.Subject))
            {
                throw new ArgumentNullException("Subject can't be empty");
            }

            // Substitutes variables into the workflow's own fields, so the subject, body and
            // address fields read below already hold their final values.
            ReplacePlaceholders(workflow, messageVariables);

            // A template is loaded when either flag asks for one, and GetMailTemplateAsync falls
            // back to the configured template path when templatePath is null. Otherwise the
            // workflow body itself is used as the whole HTML.
            var htmlBody = useDefaultTemplate || templatePath != null
                ? await GetMailTemplateAsync(templatePath)
                : workflow.Body;

            // A template that cannot be read comes back null and ends up here, as does a blank
            // workflow body.
            if (string.IsNullOrWhiteSpace(htmlBody))
            {
                throw new Exception("Email body can't be empty");
            }

            var body = new StringBuilder(htmlBody);

            // StringBuilder.Replace removes the token when the new value is null, so a workflow
            // without a Heading leaves no {{MailHeading}} text behind.
            htmlBody = body
                .Replace("{{MailTitle}}", workflow.Subject)
                .Replace("{{MailHeading}}", workflow.Heading)
                .Replace("{{MailBody}}", workflow.Body).ToString();

            // Runs after the fields are inserted, so variables written in the template itself are
            // filled as well.
            htmlBody = MailUtils.ReplacePlaceholders(htmlBody, messageVariables, isRaw: false);
            htmlBody = MailUtils.AddAbsolutePaths(htmlBody, absoluteUrl);

            // We need a to move the CSS to be inline instead of referenced to a <style></style> block
            // to make sure our email looks fine in all email clients
            var result = PreMailer.Net.PreMailer.MoveCssInline(htmlBody);
            // Only the resulting HTML is kept, and any warnings PreMailer reports in the result
            // are ignored.
            htmlBody = result.Html;

            // Attachments and server settings are the same for every workflow; only the addresses,
            // subject and HTML differ.
            await SendEmailAsync(workflow.FromAddress, workflow.To, workflow.Subject, htmlBody,
                cc: workflow.Cc,
                bcc: workflow.Bcc,
                replyTo: workflow.ReplyTo,
                attachments: attachments,
                host: host,
                port: port,
                secureSocketOptions: secureSocketOptions,
                username: username,
                password: password);
        }
    }

    /// <summary>
    /// Sends a single message. It always loads a template, from the configured template path when
    /// templatePath is blank, and it uses the subject both as the mail title and as the heading.
    /// </summary>
    public virtual async Task SendEmailWithTemplateAsync(
        string from,
        string to,
        string subject,
        string body,
        string? templatePath = null,
        string? cc = null,
        string? bcc = null,
        Dictionary<string, MailAttachmentSource>? attachments = null,
        string? replyTo = null,
        Dictionary<string, string>? messageVariables = null,
        string? host = null,
        int? port = null,
        SecureSocketOptions? secureSocketOptions = null,
        string? username = null,
        string? password = null)
    {
        var htmlBody = await GetMailTemplateAsync(templatePath);

        if (string.IsNullOrWhiteSpace(htmlBody))
        {
            throw new Exception("Email body can't be empty");
        }

        // Variables are substituted before the subject and body are inserted. Placeholders inside
        // those two values are left as written, unlike in ProcessEmailWorkflowsAsync.
        if (messageVariables?.Any() == true)
        {
            htmlBody = MailUtils.ReplacePlaceholders(htmlBody, messageVariables, isRaw: false);
        }

        htmlBody = htmlBody
            .Replace("{{MailTitle}}", subject)
            .Replace("{{MailHeading}}", subject)
            .Replace("{{MailBody}}", body);

        htmlBody = MailUtils.AddAbsolutePaths(htmlBody, _appHelperService.GetAbsoluteUrl(isDev: false));

        // We need a to move the CSS to be inline instead of referenced to a <style></style> block
        // to make sure our email looks fine in all email clients
        var result = PreMailer.Net.PreMailer.MoveCssInline(htmlBody);
        htmlBody = result.Html;

        // optimizeBodyHtml is not passed, so its false default applies.
        await SendEmailAsync(from, to, subject, htmlBody, cc, bcc, replyTo, attachments, host: host,
                port: port, secureSocketOptions: secureSocketOptions, username: username, password: password);
    }

    /// <summary>
    /// Validates and parses the addresses, builds the MIME message with its attachments, then
    /// connects, authenticates, sends and disconnects with a new SmtpClient. A failure during
    /// sending is logged and rethrown to the caller.
    /// </summary>
    public virtual async Task SendEmailAsync(
        string from,
        string to,
        string subject,
        string body,
        string? cc = null,
        string? bcc = null,
        string? replyTo = null,
        Dictionary<string, MailAttachmentSource>? attachments = null,
        bool optimizeBodyHtml = false,
        string? host = null,
        int? port = null,
        SecureSocketOptions? secureSocketOptions = null,
        string? username = null,
        string? password = null)
    {
        // Only a null sender falls back to the configured address; an empty or unparsable one
        // throws below.
        from ??= _mailSettings.Smtp.From;

        if (!MailUtils.TryParseMailboxAddress(from, out var sender))
        {
            throw new ArgumentNullException("Sender address can't be empty");
        }

        if (string.IsNullOrWhiteSpace(to))
        {
            throw new ArgumentNullException("Recipient address can't be empty");
        }

        if (string.IsNullOrWhiteSpace(subject))
        {
            throw new ArgumentNullException("Subject can't be empty");
        }

        if (string.IsNullOrWhiteSpace(body))
        {
            throw new ArgumentNullException("Email body can't be empty");
        }

        using var message = new MimeMessage();

        var builder = new BodyBuilder();

        message.From.Add(sender);

        var toAddresses = to.Trim();
        var ccAddresses = cc?.Trim();
        var bccAddresses = bcc?.Trim();
        var separators = new[] { ',', ';' };

        // Addresses may be separated by commas or semicolons, and entries that fail to parse are
        // dropped silently. For example, a list of three entries with one unparsable entry yields
        // two To recipients.
        foreach (var recipientAddress in toAddresses.Split(separators, StringSplitOptions.RemoveEmptyEntries))
        {
            if (MailUtils.TryParseMailboxAddress(recipientAddress, out var recipient))
            {
                message.To.Add(recipient);
            }
        }

        // Only the To list must end up non-empty; Reply-To, Cc and Bcc may all be empty after
        // parsing.
        if (message.To.Count == 0)
        {
            throw new Exception("No valid recipient address found");
        }

        foreach (var replyToAddress in replyTo?.Split(separators, StringSplitOptions.RemoveEmptyEntries) ??
                                       Array.Empty<string>())
        {
            if (MailUtils.TryParseMailboxAddress(replyToAddress, out var replyToRecipient))
            {
                message.ReplyTo.Add(replyToRecipient);
            }
        }

        foreach (var ccAddress in ccAddresses?.Split(separators, StringSplitOptions.RemoveEmptyEntries) ??
                                  Array.Empty<string>())
        {
            if (MailUtils.TryParseMailboxAddress(ccAddress, out var ccRecipient))
            {
                message.Cc.Add(ccRecipient);
            }
        }

        foreach (var bccAddress in bccAddresses?.Split(separators, StringSplitOptions.RemoveEmptyEntries) ??
                                   Array.Empty<string>())
        {
            if (MailUtils.TryParseMailboxAddress(bccAddress, out var bccRecipient))
            {
                message.Bcc.Add(bccRecipient);
            }
        }

        if (attachments?.Any() == true)
        {
            foreach (var attachment in attachments)
            {
                if (attachment.Value is FilePathSource filePathSource)
                {
                    // A FilePathSource whose file does not exist is skipped without error, and the
                    // message is still sent without it.
                    if (File.Exists(filePathSource.FilePath))
                    {
                        // Disposed at the end of this block, once AddAsync has read it.
                        using var fileStream =
                            new FileStream(filePathSource.FilePath, FileMode.Open, FileAccess.Read);
                        await builder.Attachments.AddAsync(attachment.Key, fileStream);
                    }
                }
                else if (attachment.Value is StreamSource streamSource)
                {
                    // Rewinds before reading because the same StreamSource is attached again for
                    // every workflow, and an earlier read leaves the position at the end. A stream
                    // that cannot seek throws here.
                    streamSource.Stream.Position = 0;
                    await builder.Attachments.AddAsync(attachment.Key, streamSource.Stream);
                }
                else if (attachment.Value is MimePartSource mimePartSource)
                {
                    // The caller's MimePart object itself goes into the message, which is why it
                    // is removed again after sending.
                    builder.Attachments.Add(mimePartSource.MimePart);
                }
            }
        }

        // Wraps the body in a complete XHTML document only when asked to and when the body has no
        // <html tag, matched without regard to case. The subject is HTML-encoded for the title,
        // while the body is inserted as it is.
        if (optimizeBodyHtml && body.IndexOf("<html", StringComparison.OrdinalIgnoreCase) == -1)
        {
            var htmlBody = string.Empty;

            htmlBody += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
            htmlBody += "<html xmlns=\"http://www.w3.org/1999/xhtml\">";
            htmlBody += "<head>";
            htmlBody += "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />";
            htmlBody += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />";
            htmlBody += $"<title>{HttpUtility.HtmlEncode(subject)}</title>";
            htmlBody += "<style type=\"text/css\"></style>";
            htmlBody += "</head>";
            htmlBody += $"<body>{body}</body>";
            htmlBody += "</html>";

            body = htmlBody;
        }

        builder.HtmlBody = body;

        message.Subject = subject;
        message.Body = builder.ToMessageBody();

        try
        {
            // Each null argument is replaced by its configured value on its own, so a caller may
            // override only the host and keep the configured port and credentials.
            host ??= _mailSettings.Smtp.Host;
            port ??= _mailSettings.Smtp.Port;
            secureSocketOptions ??= _mailSettings.Smtp.SecureSocketOptions;
            username ??= _mailSettings.Smtp.Username;
            password ??= _mailSettings.Smtp.Password;

            // Thrown inside the try, so a missing host is also logged before it reaches the
            // caller.
            if (host == null)
            {
                throw new Exception("Missing SMTP host settings");
            }

            // A new connection is opened for every message, so sending several workflows connects
            // and authenticates once per workflow.
            using var smtpClient = new SmtpClient();

            await smtpClient.ConnectAsync(host, port.Value, secureSocketOptions.Value);
            await smtpClient.AuthenticateAsync(username, password);
            await smtpClient.SendAsync(message);
            // Passing true sends QUIT to the server before closing the connection.
            await smtpClient.DisconnectAsync(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to send email");
            // throw; rethrows the same exception with its original stack trace.
            throw;
        }

        // The caller's MIME parts are shared by every workflow, so they are detached before the
        // message is disposed.
        if (attachments != null && message.Body is Multipart mixed)
        {
            // Only MIME parts are detached, because file and stream attachments become new parts
            // built for this message alone.
            foreach (var mimePartSource in attachments.Values.OfType<MimePartSource>())
            {
                mixed.Remove(mimePartSource.MimePart);
            }
        }
    }

    /// <summary>
    /// Overwrites every text field of the workflow with its substituted value; a null
    /// messageVariables is passed on to MailUtils as it is.
    /// </summary>
    private void ReplacePlaceholders(EmailWorkflowFields workflow, Dictionary<string, string>? messageVariables)
    {
        workflow.Subject = MailUtils.ReplacePlaceholders(workflow.Subject, messageVariables, isRaw: false);
        workflow.Body = MailUtils.ReplacePlaceholders(workflow.Body, messageVariables, isRaw: false);
        workflow.To = MailUtils.ReplacePlaceholders(workflow.To, messageVariables, isRaw: false);
        workflow.ReplyTo = MailUtils.ReplacePlaceholders(workflow.ReplyTo, messageVariables, isRaw: false);
        workflow.Cc = MailUtils.ReplacePlaceholders(workflow.Cc, messageVariables, isRaw: false);
        workflow.Bcc = MailUtils.ReplacePlaceholders(workflow.Bcc, messageVariables, isRaw: false);
        workflow.From = MailUtils.ReplacePlaceholders(workflow.From, messageVariables, isRaw: false);
        workflow.FromName = MailUtils.ReplacePlaceholders(workflow.FromName, messageVariables, isRaw: false);
    }

    /// <summary>
    /// Reads the template relative to the content root, not the web root, and a blank path falls
    /// back to the configured TemplatePath. A missing or unreadable file yields null because
    /// FileHelperService catches the error.
    /// </summary>
    public virtual async Task<string?> GetMailTemplateAsync(string? mailTemplatePath = null)
    {
        return string.IsNullOrWhiteSpace(mailTemplatePath)
            ? await _fileHelperService.GetFileContentAsync(_mailSettings.TemplatePath, useWebRootPath: false)
            : await _fileHelperService.GetFileContentAsync(mailTemplatePath, useWebRootPath: false);
    }
}
