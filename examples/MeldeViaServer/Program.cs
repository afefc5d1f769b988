// MeldeVia.Server example: points the K2 Server API's lock manager at another address in its custom settings file.
// usage: MeldeViaServerExample <appsettings.json> <custom settings file> <LockManager url>
using MeldeVia.Server;

K2SettingsAPI settings = K2SettingsAPI.Load(args[0], null, args[1], null);
Console.WriteLine("LockManager: " + settings.M4GOLockManager?.baseurl);
settings.M4GOLockManager ??= new K2WebService();
settings.M4GOLockManager.baseurl = args[2];
Console.WriteLine(K2SettingsAPI.SaveTo(args[0], null, null, settings, args[1]) ? "saved to " + args[1] : "nothing to save");
