/*
 * Builds and runs the web module: each service is registered as a singleton backed by memory, seed
 * configuration, disk or a mail pickup folder, alongside MVC, Razor Pages, cookie sign-in and
 * Hangfire, and then the request pipeline is assembled. The in-memory log and user services are
 * each registered once and then exposed again through their interfaces, so all consumers share one
 * instance.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.Communication.Business;
using GALREVAN.EmailService.Business;
using GALREVAN.FileManagementService.Business;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.SignalRUtils;
using GALREVAN.Identity.Business;
using GALREVAN.ProjectManagement.Business;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Hangfire;
using Microsoft.AspNetCore.Authentication.Cookies;

var builder = WebApplication.CreateBuilder(args);

// A missing TenantSettings section makes Get return null, so this section must exist in
// configuration.
builder.Services.AddSingleton(builder.Configuration.GetSection("TenantSettings").Get<TenantSettings>()!);
builder.Services.AddSingleton<InMemoryLogService>();
// The interface resolves to the concrete singleton, so the task service's log writes reach the
// same list that ILogService reads.
builder.Services.AddSingleton<ILogService>(sp => sp.GetRequiredService<InMemoryLogService>());
builder.Services.AddSingleton<InMemoryUserService>();
// HomeController takes the concrete type and other code takes IUserService; forwarding gives both
// the same seeded users.
builder.Services.AddSingleton<IUserService>(sp => sp.GetRequiredService<InMemoryUserService>());
builder.Services.AddSingleton<ITaskService, InMemoryTaskService>();
builder.Services.AddSingleton<IProjectService, InMemoryProjectService>();
builder.Services.AddSingleton<ITaskRelationModelFactory, TaskRelationModelFactory>();
// Open generic registration: each closed IBroadcaster<T> resolves to its own single
// Broadcaster<T>.
builder.Services.AddSingleton(typeof(IBroadcaster<>), typeof(Broadcaster<>));
builder.Services.AddSingleton<ICommentService, InMemoryCommentService>();
builder.Services.AddSingleton<IBaseCategoryService, InMemoryBaseCategoryService>();
builder.Services.AddSingleton<IFileValidator, FileValidator>();
builder.Services.AddSingleton<IFileService, DiskFileService>();
builder.Services.AddSingleton<IEmailService, PickupEmailService>();

builder.Services.AddControllersWithViews();
// Allowing all Unicode ranges keeps Razor from escaping non-Latin text, such as Vietnamese, into
// numeric character references.
builder.Services.AddSingleton(HtmlEncoder.Create(UnicodeRanges.All));
builder.Services.AddRazorPages();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/Home/UserLogin");
// Jobs live only in process memory and are lost on restart.
builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
builder.Services.AddHangfireServer();

var app = builder.Build();

// Files under the web root, uploads included, are served here, before authentication runs.
app.UseStaticFiles();
// Routing must come first so that authentication and authorization can see the chosen endpoint's
// metadata.
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
// Neither segment has a default, so a path needs both a controller and an action; "/" matches no
// conventional route.
app.MapControllerRoute("default", "{controller}/{action}");
app.MapRazorPages();

app.Run();

public partial class Program;
