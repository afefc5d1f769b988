using System;
using System.Linq;
using MeldeVia.Server;
using Newtonsoft.Json.Linq;
using UP.OnLine;
using Xunit;

namespace MonoTests
{
    /// <summary>
    /// The UP.OnLine client against the running K2 Server and UP OnLine APIs on the host UPONLINE_HOST (MagoWeb paths),
    /// with the rows UpOnLineClientTests makes.
    /// </summary>
    public class UPOnLineClientTests
    {
        private static readonly string Host = Environment.GetEnvironmentVariable("UPONLINE_HOST");
        private static UPOnLine Client(out string Token) => new UPOnLine(Host, "", false, 1, out Token);
        private static string Dec(JToken Value, string Token) => string.IsNullOrEmpty((string)Value) ? (string)Value : K2Crypt.DecryptString((string)Value, Token);

        [Fact]
        public void TheClientFindsBothApisAndTakesAToken()
        {
            var client = Client(out string token);
            Assert.True(Guid.TryParse(token, out _));
            Assert.True(client.PingK2(null, null));
            Assert.True(client.PingUP(null, null));
            Assert.Equal(token, client.GetToken().Result);
            Assert.Equal(TimeSpan.FromMinutes(1), client.Timeout);

            // an installation that is not there: both APIs are reported not alive
            var missing = new UPOnLine(Host, "NONE", true, 1, out string none);
            Assert.Contains("/NONE/UP_OnLineAPI/not alive!", missing.LastErrorMsg);
            Assert.Contains("/NONE/K2_ServerAPI/not alive!", missing.LastErrorMsg);
        }

        [Fact]
        public void TheRequestsServiceIsControlled()
        {
            var client = Client(out string token);
            Assert.Equal("Running", client.GetRequestsServiceStatus(token).Result.description);
            Assert.Equal("Paused", client.PauseRequestsService(token, 1).Result.description);
            Assert.Equal("Running", client.ContinueRequestsService(token, 1).Result.description);
            Assert.Equal("Stopped", client.StopRequestsService(token, 1).Result.description);
            Assert.Equal("Running", client.StartRequestsService(token, 1).Result.description);
        }

        [Fact]
        public void RequestsArePostedListedRetriedDeletedAndTheirLogRead()
        {
            var client = Client(out string token);
            Assert.True(client.PostRequest(token, new UPNewRequest { company = "ACME", user = "k2admin", job = "J1", description = "From the client" }).Result);
            JToken posted = JArray.Parse(client.GetRequests("ACME", "k2admin").Result)
                .Single(r => Dec(r["description"], token) == "From the client");
            string guid = Dec(posted["guid"], token);
            DateTime date = (DateTime)posted["date"];
            Assert.True(client.RetryRequest(token, new UPRetryRequest { company = "ACME", guid = guid, date = date, runat = DateTime.Now.AddHours(1) }).Result);
            Assert.True(client.DeleteRequest(token, "ACME", date, guid).Result);
            Assert.DoesNotContain(guid, JArray.Parse(client.GetRequests("ACME", "k2admin").Result).Select(r => Dec(r["guid"], token)));

            Assert.Equal("<Log><Message>Done</Message></Log>", client.GetRequestLog(token, "ACME", new DateTime(2026, 12, 1, 8, 0, 0), "DONE-1").Result);
        }

        [Fact]
        public void TasksAreListedAndRun()
        {
            var client = Client(out string token);
            JToken task = JArray.Parse(client.GetTasks("ACME", null).Result).Single();
            Assert.Equal("T1", Dec(task["task"], token));
            Assert.True(client.PostTasks(token, new UPRunTask { company = "ACME", task = "T1", runat = new DateTime(2026, 12, 30, 6, 0, 0), nextstep = 1 }).Result);
        }

        [Fact]
        public void NotifiesAndJobsEndInTheClientsErrorHandling()
        {
            var client = Client(out string token);
            Assert.Null(client.GetNotifiesServiceStatus(token).Result);
            Assert.Contains("api/Notifies/servicestatus not completed with status: NotFound", client.LastErrorMsg);
            Assert.Null(client.GetJobs("ACME", "J1").Result);
            Assert.Contains("api/Jobs/get not completed with status: NotFound", client.LastErrorMsg);
        }
    }
}
