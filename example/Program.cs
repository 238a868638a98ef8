using Application.Common;
using Application.Common.Migrations;
using Application.Common.Models.Configuration;
using Application.Common.Services;
using Application.Common.Startup;
using Example;
using SixLabors.ImageSharp.Web.DependencyInjection;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Notifications;
using Umbraco.StandIn;

var builder = WebApplication.CreateBuilder(args);

// What Umbraco and the site would register.
builder.Services.AddUmbracoStandIn(builder.Configuration);
builder.Services.AddTransient<INotificationHandler<UmbracoApplicationStartingNotification>, EmailLogDbMigration>();
builder.Services.Configure<GenericMailSettings>(builder.Configuration.GetSection(GenericMailSettings.ConfigurationKey));
builder.Services.Configure<EncryptionSettings>(builder.Configuration.GetSection(EncryptionSettings.ConfigurationKey));
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<FileHelperService>();
builder.Services.AddScoped<AppHelperService>();
builder.Services.AddScoped<GenericEmailService>();
builder.Services.AddScoped<EncryptionService>();
builder.Services.AddScoped<MemberHelperService>();
builder.Services.AddSingleton<IMasterModelFactory, SiteMasterModelFactory>();
builder.Services.AddControllersWithViews(options => options.Filters.Add<MasterModelFilter>());
builder.Services.AddImageSharp();
builder.Services.AddImageSharpAutoConversion(builder.Configuration);
builder.Services.AddStaticFileCacheControl();

var app = builder.Build();

// Rewriting comes first so that every later middleware sees the rewritten path.
app.UseIISUrlRewriter(app.Environment);
app.UseCustomErrorPages(app.Environment);
// ImageSharp has to come before static files, or an image request would be served raw, without
// processing.
app.UseImageSharp();
app.UseStaticFiles();
app.UseRouting();
app.UseDebugInfoEndpoint(app.Environment, app.Configuration);
app.MapDefaultControllerRoute();

app.Run();

public partial class Program
{
}
