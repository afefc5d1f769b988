using K2_ServerAPI;
using MideNex;
using Microsoft.Extensions.Options;

// The K2 Server API host: settings from appsettings.json and the customsettings file that Ping writes,
// served under the path base its IIS application has (/K2_ServerAPI for M4GO, /MagoWeb_K2_ServerAPI for MagoWeb).
bool M4GO = K2ControllerBase.IsM4GO();
string appsettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
string customsettings = M4GO
    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings.json")
        .Replace("\\Standard\\", "\\Custom\\Companies\\AllCompanies\\")
        .Replace("\\K2_Server\\K2_ServerAPI\\", "\\K2_Server\\Files\\Others\\AllUsers\\")
    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings_MagoWebCustom.json")
        .Replace("\\K2_Server\\K2_ServerAPI\\", "\\K2_Server\\Files\\Others\\");

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<IOptions<K2SettingsAPI>>(services =>
    Options.Create(K2SettingsAPI.Load(appsettings, customsettings, M4GO, null, services.GetRequiredService<ILogger<K2SettingsAPI>>())));
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);

var app = builder.Build();
app.UsePathBase(M4GO ? "/K2_ServerAPI" : "/MagoWeb_K2_ServerAPI");
app.UseRouting();
app.MapControllers();
app.Run();
