using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Services;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game's backend client (the Belvinia SDK through the game's own BelviniaManager) against the server
    /// stand-in, started here on a free loopback port with a temporary data folder. The SDK's Controller
    /// component is set up as StartScene holds it; its Update, run by the engine stand-in's frames, delivers the
    /// replies.
    /// </summary>
    public class BackendTests : IDisposable
    {
        readonly BelviniaServer.Server server;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "belvinia-backend-" + Guid.NewGuid().ToString("N"));

        public BackendTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = BelviniaServer.Server.Start("http://127.0.0.1:" + port + "/", Path.Combine(dataDir, "server"), FindContent());

            EngineHost.Reset();
            EngineHost.DataPath = Path.Combine(dataDir, "game");
            EngineHost.BeginBuild();
            var controller = new GameObject("BelviniaController").AddComponent<FenvaLin.Services.BelviniaController>();
            controller.BaseUri = server.Prefix;
            controller.ApplicationID = "fenvalin";
            EngineHost.EndBuild(false);
        }

        public void Dispose()
        {
            SessionsService.Instance.CurrentSession = null;
            EngineHost.Reset();
            server.Dispose();
            Directory.Delete(dataDir, true);
        }

        static string FindContent([CallerFilePath] string sourceFile = "")
        {
            return Path.Combine(Path.GetDirectoryName(sourceFile), "..", "content");
        }

        /// <summary>
        /// Runs frames until the call answers through one of its callbacks (10 s at most).
        /// </summary>
        static (T result, Exception error) Call<T>(Action<Action<T>, Action<Exception>> call)
        {
            bool answered = false;
            T result = default(T);
            Exception error = null;
            call(r => { result = r; answered = true; }, e => { error = e; answered = true; });
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (!answered && DateTime.UtcNow < until)
            {
                EngineHost.Frame();
                Thread.Sleep(5);
            }
            Assert.True(answered, "no answer from the backend");
            return (result, error);
        }

        [Fact]
        public void AccountSessionAndTemplatedProfileThenExpiredSession()
        {
            BelviniaManager manager = BelviniaManager.Instance;
            var account = new Belvinia.Entities.Account() { email_address = "device1@test", password = "device1", fullname = "Player" };

            var created = Call<Belvinia.Entities.Account>((ok, err) => manager.CreateAccount(account, ok, err));
            Assert.Null(created.error);
            Assert.False(string.IsNullOrEmpty(created.result.id));

            var session = Call<Session>((ok, err) => manager.CreateSession(new LoginData() { email_address = "device1@test", password = "device1" }, ok, err));
            Assert.Null(session.error);
            Assert.Equal(created.result.id, session.result.account_id);
            Assert.Equal("fenvalin", session.result.application_id);

            var none = Call<Profile[]>((ok, err) => manager.GetProfile(ok, err));
            Assert.Null(none.error);
            Assert.Empty(none.result);

            var templated = Call<TemplatedProfile>((ok, err) => manager.CreateProfileFromTemplate(ok, err));
            Assert.Null(templated.error);

            var profiles = Call<Profile[]>((ok, err) => manager.GetProfile(ok, err));
            Assert.Null(profiles.error);
            Profile profile = Assert.Single(profiles.result);
            Assert.Equal(templated.result.id, profile.id);
            Assert.Equal(session.result.account_id, profile.account_id);
            Assert.True(profile.created.HasValue);
            Assert.True(profile.properties.ContainsKey("inventory_id"));

            // The server no longer accepts the session's token: the game hears "session expired".
            bool sessionExpired = false;
            manager.OnSessionExpiredException = () => sessionExpired = true;
            SessionsService.Instance.CurrentSession.Data["token"] = "refused-token";
            var refused = Call<Profile[]>((ok, err) => manager.GetProfile(ok, err));
            Assert.IsType<IllegalAccessException>(refused.error);
            Assert.Equal(401, Convert.ToInt32(refused.error.Data["status"]));
            Assert.True(sessionExpired);
        }
    }
}
