/*
 * Builds and runs the web host with controllers, the cloud service, the install helper and a
 * startup task. AppConstants.Initialize runs before the logger is built, and the logger reads
 * AppConstants.LogPath.
 */
using CRSL.Helper.Artifacts;
using CRSL.Helper.ControllerHelper.AppLifeCycleControllerHelper;
using CRSL.Helper.Services;
using SellaLix.Helper.Services;
using Serilog;

var builder = WebApplication.CreateBuilder(args);

AppConstants.Initialize(builder.Configuration);

Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Debug()
    .WriteTo.Console()
    .WriteTo.File(Path.Combine(AppConstants.LogPath, "CRSL-.log"), rollingInterval: RollingInterval.Day)
    .CreateLogger();

builder.Services.AddControllers();
builder.Services.AddSingleton<CloudService>();
builder.Services.AddTransient<InstallActionHelper>();
builder.Services.AddHostedService<StartupTask>();

var app = builder.Build();
app.MapControllers();
app.Run();
