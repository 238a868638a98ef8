/*
 * Drives GenericEmailService against a local SMTP server on a free port that writes each accepted
 * message to a file, then reloads those files with MimeKit to see what was sent. The service gets
 * settings pointing at that server, a FileHelperService rooted in a temporary folder holding an
 * HTML template, and an AppHelperService whose request host is "host". Tests cover filling
 * workflow placeholders and the template, attachments from files, streams and MIME parts,
 * validation errors raised before sending, and SMTP setting fallback with login-failure logging.
 * Settings are a shared field, so a test can change them before calling CreateService.
 */
using Application.Common.Models;
using Application.Common.Models.Configuration;
using Application.Common.Services;
using MailKit.Security;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit;
using Moq;
using SmtpStandIn;

namespace Application.Common.Tests;

public sealed class GenericEmailServiceTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("mail").FullName;
    private readonly SmtpStandInServer _server;
    private readonly GenericMailSettings _settings;
    private readonly Mock<ILogger<GenericEmailService>> _logger = new();

    public GenericEmailServiceTests()
    {
        // Port 0 picks a free port; the server accepts only the credentials that the settings
        // below repeat.
        _server = SmtpStandInServer.Start(0, "mailer", "secret", Path.Combine(_root, "received"));
        Directory.CreateDirectory(Path.Combine(_root, "mailtemplates"));
        // The template has {{MailTitle}}, {{MailHeading}} and {{MailBody}} slots, a style block
        // and a root-relative image, so one send shows placeholder filling, CSS inlining and
        // absolute URLs together.
        File.WriteAllText(Path.Combine(_root, "mailtemplates", "template.html"),
            "<html><head><style>h1 { color: red; }</style></head><body><h1>{{MailTitle}}</h1><h2>{{MailHeading}}</h2>" +
            "<div>{{MailBody}}</div><img src=\"/x.png\"></body></html>");
        // SecureSocketOptions.None makes MailKit connect to the local server without TLS.
        _settings = new GenericMailSettings
        {
            TemplatePath = "/mailtemplates/template.html",
            Smtp = new GenericMailSettingsSmtp
            {
                From = "site@example.com", Host = "127.0.0.1", Port = _server.Port, Username = "mailer",
                Password = "secret", SecureSocketOptions = SecureSocketOptions.None
            }
        };
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_root, true);
    }

    private GenericEmailService CreateService()
    {
        var environment = Mock.Of<IWebHostEnvironment>(e => e.ContentRootPath == _root && e.WebRootPath == _root + "/wwwroot");
        var httpContext = new DefaultHttpContext();
        httpContext.Request.Scheme = "http";
        httpContext.Request.Host = new HostString("host");
        return new GenericEmailService(_logger.Object, Options.Create(_settings),
            new AppHelperService(new HttpContextAccessor { HttpContext = httpContext }), new FileHelperService(environment));
    }

    /// <summary>
    /// Single() throws unless the server stored exactly one message, so each caller expects one
    /// send.
    /// </summary>
    private MimeMessage Received() => MimeMessage.Load(Directory.GetFiles(_server.Folder).Single());

    private static EmailWorkflowFields Workflow() => new()
    {
        From = "site@example.com", FromName = "Site", To = "{{email}}", Subject = "Hello {{topic}}",
        Heading = "Dear {{name}}", Body = "<p>From {{name}}</p>"
    };

    /// <summary>
    /// The name value holds markup so the sent HTML can show it encoded rather than rendered.
    /// </summary>
    private static readonly Dictionary<string, string> Variables = new()
    {
        ["email"] = "jane@example.com", ["topic"] = "Offer", ["name"] = "Jane <b>"
    };

    [Fact]
    public async Task A_workflow_is_sent_with_the_template_filled_encoded_absolute_and_inlined()
    {
        // {{email}}, {{topic}} and {{name}} are filled from Variables, so To becomes the address
        // and the subject "Hello Offer"; useDefaultTemplate sends the body through the template at
        // TemplatePath.
        await CreateService().ProcessEmailWorkflowsAsync(Variables, [Workflow()], useDefaultTemplate: true);

        var message = Received();
        Assert.Equal("jane@example.com", message.To.Mailboxes.Single().Address);
        Assert.Equal("Site", message.From.Mailboxes.Single().Name);
        Assert.Equal("Hello Offer", message.Subject);
        // The subject also fills {{MailTitle}}, and the h1 gets an inline style from the
        // template's style block, which a later assertion checks.
        Assert.Contains(">Hello Offer</h1>", message.HtmlBody);
        Assert.Contains("<h2>Dear Jane &lt;b&gt;</h2>", message.HtmlBody);
        Assert.Contains("<p>From Jane &lt;b&gt;</p>", message.HtmlBody);
        Assert.Contains("src=\"https://host/x.png\"", message.HtmlBody);
        Assert.Contains("<h1 style=\"color: red", message.HtmlBody);
        // No placeholder from either the workflow or the template is left in the body.
        Assert.DoesNotContain("{{", message.HtmlBody);
    }

    [Fact]
    public async Task Attachments_of_every_source_arrive_and_a_missing_file_is_skipped()
    {
        var file = Path.Combine(_root, "a.txt");
        File.WriteAllText(file, "from a file");
        var mimePart = new MimePart("text", "plain")
        {
            Content = new MimeContent(new MemoryStream("from a part"u8.ToArray())), FileName = "c.txt"
        };
        // Paths, streams and MimeParts all convert to MailAttachmentSource, and the dictionary key
        // becomes the attachment's file name, as the stream entry b.txt shows.
        var attachments = new Dictionary<string, MailAttachmentSource>
        {
            ["a.txt"] = file, ["b.txt"] = new MemoryStream("from a stream"u8.ToArray()), ["c.txt"] = mimePart,
            ["missing.txt"] = Path.Combine(_root, "missing.txt")
        };

        await CreateService().SendEmailWithTemplateAsync("site@example.com", "jane@example.com", "Files", "See attached",
            attachments: attachments);

        var received = Received().Attachments.OfType<MimePart>()
            .Select(part => part.FileName + ":" + new StreamReader(part.Content!.Open()).ReadToEnd());
        // The path to a nonexistent file is dropped without an error, and the rest keep dictionary
        // order.
        Assert.Equal(["a.txt:from a file", "b.txt:from a stream", "c.txt:from a part"], received);
    }

    [Fact]
    public async Task Stream_and_part_attachments_reach_every_workflow()
    {
        var mimePart = new MimePart("text", "plain")
        {
            Content = new MimeContent(new MemoryStream("from a part"u8.ToArray())), FileName = "c.txt"
        };
        var attachments = new Dictionary<string, MailAttachmentSource>
        {
            ["b.txt"] = new MemoryStream("from a stream"u8.ToArray()), ["c.txt"] = mimePart
        };
        var second = Workflow();
        second.To = "john@example.com";

        // Two workflows share one dictionary, so a stream and a part already read for the first
        // message must still give their full content to the second.
        await CreateService().ProcessEmailWorkflowsAsync(Variables, [Workflow(), second], attachments);

        foreach (var file in Directory.GetFiles(_server.Folder))
            Assert.Equal(["b.txt:from a stream", "c.txt:from a part"], MimeMessage.Load(file).Attachments.OfType<MimePart>()
                .Select(part => part.FileName + ":" + new StreamReader(part.Content!.Open()).ReadToEnd()));
        Assert.Equal(2, Directory.GetFiles(_server.Folder).Length);
    }

    [Fact]
    public async Task Invalid_workflows_and_templates_raise_the_codes_errors()
    {
        var service = CreateService();
        // Each case changes one field of a valid workflow and expects the send to throw; for
        // ArgumentNullException the text is read from ParamName.
        async Task<Exception> Fails(Action<EmailWorkflowFields> change, string? templatePath = null)
        {
            var workflow = Workflow();
            change(workflow);
            return await Assert.ThrowsAnyAsync<Exception>(() => service.ProcessEmailWorkflowsAsync(Variables, [workflow], templatePath: templatePath));
        }

        Assert.Equal("Sender address can't be empty", ((ArgumentNullException)await Fails(w => w.From = null)).ParamName);
        Assert.Equal("Recipient address can't be empty", ((ArgumentNullException)await Fails(w => w.To = " ")).ParamName);
        Assert.Equal("Subject can't be empty", ((ArgumentNullException)await Fails(w => w.Subject = "")).ParamName);
        // A To list in which no entry parses as an address counts as having no recipient.
        Assert.Equal("No valid recipient address found", (await Fails(w => w.To = "nobody; @example.com")).Message);
        // A template path with no file leaves the body empty, which is reported as an error.
        Assert.Equal("Email body can't be empty", (await Fails(_ => { }, "/mailtemplates/none.html")).Message);
        // None of the failed sends reaches the server.
        Assert.Empty(Directory.GetFiles(_server.Folder));
    }

    [Fact]
    public async Task Smtp_settings_fall_back_one_by_one_and_a_refused_login_is_logged_and_rethrown()
    {
        // The wrong password in the shared settings is used by the first send, which passes no
        // password of its own.
        _settings.Smtp.Password = "wrong";
        var service = CreateService();

        // A null sender is accepted: the From address falls back to the settings value, as the
        // later successful send shows.
        await Assert.ThrowsAsync<AuthenticationException>(() => service.SendEmailAsync(null!, "jane@example.com", "Hi", "<p>Hi</p>"));
        // The authentication failure is logged once at Error level and then rethrown to the
        // caller.
        _logger.Verify(l => l.Log(LogLevel.Error, It.IsAny<EventId>(), It.IsAny<It.IsAnyType>(), It.IsAny<Exception>(),
            It.IsAny<Func<It.IsAnyType, Exception?, string>>()), Times.Once);

        // A per-call password replaces only that setting; host, port, user and sender still come
        // from settings.
        await service.SendEmailAsync(null!, "jane@example.com", "Hi", "<p>Hi</p>", password: "secret");
        Assert.Equal("site@example.com", Received().From.Mailboxes.Single().Address);
    }
}
