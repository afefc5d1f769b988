// UP.OnLine example (run with mono): the client of the UP OnLine and K2 Server APIs on one MagoWeb host.
// usage: mono UPOnLineExample.exe <host:port> <company> <user> <job>
using System;
using UP.OnLine;

static class Program
{
    static void Main(string[] args)
    {
        var client = new UPOnLine(args[0], "", false, 1, out string token);
        Console.WriteLine("token: " + token + " " + client.LastErrorMsg);
        Console.WriteLine("ping: K2 " + client.PingK2(null, null) + ", UP " + client.PingUP(null, null));
        Console.WriteLine("requests service: " + client.GetRequestsServiceStatus(token).Result?.description);
        Console.WriteLine("post: " + client.PostRequest(token, new UPNewRequest { company = args[1], user = args[2], job = args[3], description = "UP.OnLine example" }).Result);
        Console.WriteLine("requests: " + client.GetRequests(args[1], args[2]).Result);
        Console.WriteLine("tasks: " + client.GetTasks(args[1], null).Result);
        Console.WriteLine("notifies: " + (client.GetNotifiesServiceStatus(token).Result?.description ?? client.LastErrorMsg));
    }
}
