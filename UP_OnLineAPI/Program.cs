using UP_OnLineAPI;
using UPData;

// The UP OnLine API host: settings "settings" from appsettings.json and the custom settings file that Ping writes,
// served under the path base its IIS application has (/UP_OnLineAPI for M4GO, /MagoWeb_UP_OnLineAPI for MagoWeb).
bool M4GO = UPControllerBase.IsM4GO();
string customsettings = M4GO
    ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings.json")
        .Replace("\\Standard\\", "\\Custom\\Companies\\AllCompanies\\")
        .Replace("\\UP_OnLine\\UP_OnLineAPI\\", "\\UP_OnLine\\Files\\Others\\AllUsers\\")
    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customsettings_MagoWebCustom.json")
        .Replace("\\UP_OnLine\\UP_OnLineAPI\\", "\\UP_OnLine\\Files\\Others\\");

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Configuration.AddJsonFile(customsettings, optional: false);
builder.Services.Configure<UPSettingsAPI>(builder.Configuration.GetSection("settings"));
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);

var app = builder.Build();
app.UsePathBase(M4GO ? "/UP_OnLineAPI" : "/MagoWeb_UP_OnLineAPI");
app.UseRouting();
app.MapControllers();
app.Run();
