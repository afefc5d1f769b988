// MideNex example: what a service host does with K2CheckServiceAction: it asks the K2 Server API whether another service is
// working (LocalConfig/checkservice) and mails when it is not; then waits for the check (up to 45 s) and ends.
// usage: MideNexExample <K2 Server API url> <service to check> <smtp host> <smtp port> <mail to>
using MideNex;
using Microsoft.Extensions.Logging.Abstractions;

var mail = new K2eMail
{
    from = new K2eMailAddress { address = "k2checks@localhost" },
    smtp = new K2eMailServer { host = args[2], port = int.Parse(args[3]) }
};
var checks = new K2CheckWinService { to = new[] { new K2eMailAddress { address = args[4] } }, anyday = new K2CheckServiceDay() };
new K2CheckServiceAction(new K2WebService { baseurl = args[0] }, "K2ConfigHandlerWeb", args[1], checks, mail, 1000, null, NullLogger.Instance, false).Start(true);
Thread.Sleep(TimeSpan.FromSeconds(45));
