/*
 * Starts the whole example web application in memory through WebApplicationFactory<Program> and
 * sends real HTTP requests to it. Each client points the site at a SQLite file in a per-test
 * temporary folder and at an SMTP port chosen by the test. The tests cover page rendering, image
 * resizing and format negotiation, HTTPS redirection and a rewrite rule, Production error pages,
 * the development-only configuration endpoint, static-file caching, the contact form's mail path
 * and the EmailLog table made at start-up. Every factory built is kept and disposed before the
 * folder is deleted.
 */
using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using SixLabors.ImageSharp;
using SmtpStandIn;

namespace Application.Common.Tests;

/// <summary>The example site as it starts, with its own SQLite file.</summary>
public sealed class ExampleSiteTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so the database file and received mail never mix
    /// between tests.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("site").FullName;
    private readonly List<IDisposable> _disposables = [];

    public void Dispose()
    {
        _disposables.ForEach(d => d.Dispose());
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Each call builds a new factory, so two clients in one test are separate hosts sharing only
    /// the SQLite file; the default SMTP port of 1 is used where a test expects sending to fail.
    /// </summary>
    private HttpClient Client(string environment = "Development", int smtpPort = 1, string baseAddress = "https://localhost")
    {
        var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseEnvironment(environment)
            .ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:umbracoDbDSN"] = $"Data Source={_root}/site.sqlite;Pooling=False",
                ["MailSettings:Smtp:Port"] = smtpPort.ToString()
            })));
        _disposables.Add(factory);
        // Redirects are not followed so tests can read the status and Location header of the
        // redirect response itself.
        return factory.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri(baseAddress), AllowAutoRedirect = false });
    }

    [Fact]
    public async Task The_page_shows_the_master_model_from_the_sites_factory()
    {
        Assert.Contains("<h1>Example site</h1>", await Client().GetStringAsync("/"));
    }

    [Fact]
    public async Task Images_are_capped_at_2400_px_and_turned_into_webp_unless_noformat()
    {
        var client = Client();
        // Offering image/webp in Accept lets the image pipeline switch format, and the response's
        // Vary: Accept reflects that; the noformat request shows the switch can be turned off.
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/webp"));

        var webp = await client.GetAsync("/images/wide.jpg?width=4000");
        var jpeg = await client.GetAsync("/images/wide.jpg?width=4000&noformat");

        Assert.Equal("image/webp", webp.Content.Headers.ContentType?.MediaType);
        Assert.Contains("Accept", webp.Headers.Vary);
        // Both responses come back 2400 px wide although 4000 was asked for, so the cap applies
        // with or without format conversion.
        Assert.Equal(2400, Image.Identify(await webp.Content.ReadAsStreamAsync()).Width);
        Assert.Equal("image/jpeg", jpeg.Content.Headers.ContentType?.MediaType);
        Assert.Equal(2400, Image.Identify(await jpeg.Content.ReadAsStreamAsync()).Width);
    }

    [Fact]
    public async Task Http_is_redirected_to_https_and_the_rewrite_rule_applies()
    {
        // A plain-http base address is answered with a redirect to the same path on https.
        var http = await Client(baseAddress: "http://localhost").GetAsync("/css/site.css");
        var rule = await Client().GetAsync("/old-contact");

        Assert.Equal("https://localhost/css/site.css", http.Headers.Location?.ToString());
        Assert.Equal(HttpStatusCode.MovedPermanently, rule.StatusCode);
        Assert.Equal("/", rule.Headers.Location?.ToString());
    }

    [Fact]
    public async Task Errors_show_the_custom_error_pages()
    {
        var client = Client("Production");

        var notFound = await client.GetAsync("/no-such-page");
        // With SMTP port 1 the send fails, and in Production that failure reaches the client as
        // the custom 500 page.
        var failedMail = await client.PostAsync("/Contact/Submit", Form("jane@example.com"));

        Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
        Assert.Contains("Error 404", await notFound.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, failedMail.StatusCode);
        Assert.Contains("Error 500", await failedMail.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_debug_endpoint_shows_the_configuration_in_Development_only()
    {
        Assert.Contains("umbracoDbDSN", await Client().GetStringAsync("/debug-config"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client("Production").GetAsync("/debug-config")).StatusCode);
    }

    [Fact]
    public async Task Static_files_are_cached_for_a_year_except_under_umbraco()
    {
        var client = Client();

        var site = await client.GetAsync("/css/site.css");
        // The back-office file must still be served with 200 but without the Cache-Control header
        // that other static files get.
        var backOffice = await client.GetAsync("/umbraco/backoffice.css");

        // 31536000 seconds is 365 × 86400, one year.
        Assert.Equal("public, max-age=31536000", site.Headers.CacheControl?.ToString());
        Assert.Equal(HttpStatusCode.OK, backOffice.StatusCode);
        Assert.Null(backOffice.Headers.CacheControl);
    }

    [Fact]
    public async Task The_contact_form_mails_a_valid_message_and_refuses_a_bad_address()
    {
        // Port 0 lets the SMTP server choose a free port, and each accepted message is written as
        // a file in the received folder, which the test counts.
        using var server = SmtpStandInServer.Start(0, "mailer", "secret", Path.Combine(_root, "received"));
        var client = Client(smtpPort: server.Port);

        // An invalid address still redirects to the page; the error alert appears on the next GET
        // and no mail file is written.
        var bad = await client.PostAsync("/Contact/Submit", Form("not an address"));
        Assert.Equal("/", bad.Headers.Location?.ToString());
        Assert.Contains("alert-danger", await client.GetStringAsync("/"));
        Assert.Empty(Directory.GetFiles(server.Folder));

        await client.PostAsync("/Contact/Submit", Form("jane@example.com"));
        Assert.Contains("alert-success", await client.GetStringAsync("/"));
        // After the valid post exactly one file is received, and it holds the message text from
        // Form.
        Assert.Contains("Hello from Jane", File.ReadAllText(Directory.GetFiles(server.Folder).Single()));
    }

    [Fact]
    public async Task Start_up_creates_the_EmailLog_table()
    {
        // One request is enough to start the host and so run the start-up migration.
        await Client().GetAsync("/");

        using var connection = new SqliteConnection($"Data Source={_root}/site.sqlite;Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name = '_EmailLog'";
        // SQLite returns COUNT(*) as a 64-bit integer, hence 1L.
        Assert.Equal(1L, command.ExecuteScalar());
    }

    private static FormUrlEncodedContent Form(string email)
        => new(new Dictionary<string, string> { ["email"] = email, ["message"] = "Hello from Jane" });
}
