using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules of the Belvinia server stand-in, checked through HTTP: the server is started on a free loopback
    /// port with a temporary data folder and the content/ of the repository.
    /// </summary>
    public class ServerTests : IDisposable
    {
        readonly BelviniaServer.Server server;
        readonly HttpClient http = new HttpClient();
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "belvinia-server-" + Guid.NewGuid().ToString("N"));

        public ServerTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = BelviniaServer.Server.Start("http://127.0.0.1:" + port + "/", dataDir, FindContent());
        }

        public void Dispose()
        {
            server.Dispose();
            http.Dispose();
            Directory.Delete(dataDir, true);
        }

        /// <summary>content/ of the repository this file sits in (the build output may be elsewhere).</summary>
        static string FindContent([CallerFilePath] string sourceFile = "")
        {
            return Path.Combine(Path.GetDirectoryName(sourceFile), "..", "content");
        }

        (int status, JToken body) Send(string method, string path, string token = null, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), server.Prefix + path);
            if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
            request.Headers.Add("Belvinia-Request-Id", Guid.NewGuid().ToString());
            if (body != null) request.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            var response = http.Send(request);
            string text = response.Content.ReadAsStringAsync().Result;
            return ((int)response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        /// <summary>A new account, its session and its profile made from the default template: (token, profile id).</summary>
        (string token, string profile) NewPlayer(string email)
        {
            Send("POST", "accounts", null, new { email_address = email, password = "pw", fullname = email });
            var session = Send("POST", "sessions", null, new { email_address = email, password = "pw", application_id = "fenvalin" }).body;
            string token = (string)session["token"];
            var profile = Send("POST", "profiles", token, new { profile_template = "default_profile", application_id = "fenvalin", account_id = (string)session["account_id"] });
            Assert.Equal(201, profile.status);
            return (token, (string)profile.body["id"]);
        }

        [Fact]
        public void InventoryNeverGoesNegative()
        {
            var (token, profile) = NewPlayer("a@test");
            var before = Send("GET", "inventories/" + profile, token).body;
            long soft = (long)before["C_SOFT"];

            // Removing more than is held removes nothing.
            Assert.False((bool)Send("POST", "inventories/" + profile + "/remove", token, new JObject { ["C_SOFT"] = soft + 1, ["C_HARD"] = 1 }).body);
            // A purchase that cannot be paid is refused and changes nothing.
            var buy = Send("POST", "transactions", token, new { profile_id = profile, item_label = "TeamSlot_3", price = new JObject { ["C_HARD"] = 100 } });
            Assert.Equal(400, buy.status);
            Assert.Equal("InsufficientFunds", (string)buy.body["type"]);
            Assert.True(JToken.DeepEquals(before, Send("GET", "inventories/" + profile, token).body));

            // Spending exactly what is held leaves the currency at 0, still listed.
            Assert.True((bool)Send("POST", "inventories/" + profile + "/remove", token, new JObject { ["C_SOFT"] = soft }).body);
            Assert.Equal(0, (long)Send("GET", "inventories/" + profile, token).body["C_SOFT"]);

            // A receipt the store did not sign credits nothing.
            var iap = Send("POST", "iap/transactions", token, new { profile_id = profile, package_id = "iappackage-iap_hard-currency-1_01" }).body;
            var verify = Send("PUT", "iap/transactions/" + (string)iap["id"], token,
                new { payload = "{\"orderId\":\"1\",\"productId\":\"com.example.belvinia.hard1\"}", signature = "forged", localized_price = "1" });
            Assert.Equal(402, verify.status);
            Assert.Equal((long)before["C_HARD"], (long)Send("GET", "inventories/" + profile, token).body["C_HARD"]);
        }

        [Fact]
        public void LeaguePlacementAndSeasonRewards()
        {
            var (tokenA, a) = NewPlayer("la@test");
            var (tokenB, b) = NewPlayer("lb@test");
            Assert.Equal(404, Send("GET", "leagues/fenvalin/" + a, tokenA).status);

            Send("POST", "leagues/fenvalin/" + a + "/scores", tokenA, new { value = 60 });
            Send("POST", "leagues/fenvalin/" + b + "/scores", tokenB, new { value = 40 });
            Send("POST", "leagues/fenvalin/" + a + "/scores", tokenA, new { value = 50 });
            Assert.Equal("silver", (string)Send("GET", "leagues/fenvalin/" + a, tokenA).body["name"]);
            Assert.Equal("bronze", (string)Send("GET", "leagues/fenvalin/" + b, tokenB).body["name"]);
            var group = (JArray)Send("GET", "leagues/fenvalin/" + b + "/scores", tokenB).body;
            Assert.Equal(b, (string)Assert.Single(group)["profile_id"]);

            // The season ends: each rewarded rank gets one message, whose attachments are credited once.
            var season = Send("GET", "leaderboards/fenvalin/name/LEAGUES", tokenA).body;
            DateTime end = DateTime.Parse((string)season["expires"]).ToUniversalTime();
            server.Clock = () => end.AddMinutes(1);
            var messages = (JArray)Send("GET", "messages/fenvalin?destination=" + b + "&type=league_reward", tokenB).body;
            var message = Assert.Single(messages);
            Assert.Equal(1, (int)message["properties"]["rank"]);
            long hard = (long)Send("GET", "inventories/" + b, tokenB).body["C_HARD"];
            Assert.Equal(200, Send("POST", "messages/" + (string)message["id"] + "/receive", tokenB, new { profile_id = b }).status);
            Assert.Equal(412, Send("POST", "messages/" + (string)message["id"] + "/receive", tokenB, new { profile_id = b }).status);
            Assert.Equal(hard + (long)message["properties"]["attachments"]["C_HARD"], (long)Send("GET", "inventories/" + b, tokenB).body["C_HARD"]);
            Assert.True(DateTime.Parse((string)Send("GET", "leaderboards/fenvalin/name/LEAGUES", tokenA).body["expires"]).ToUniversalTime() > end);
        }
    }
}
