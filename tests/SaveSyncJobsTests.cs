using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Save and sync (local and profile copies, no internet, refused session) and download all assets.</summary>
    [Collection("engine")]
    public class SaveSyncJobsTests
    {
        static JObject Profile(Play p)
        {
            return p.Server.Store.All("profiles").Single();
        }

        /// <summary>PushNotificationsOn in the profile's PlayerStateData on the server.</summary>
        static bool ServerPush(Play p)
        {
            return (bool)JObject.Parse((string)Profile(p)["properties"]["PlayerStateData"])["PushNotificationsOn"];
        }

        /// <summary>PushNotificationsOn in the device's own copy (ES2 key PlayerStateData_PROFILEID).</summary>
        static bool LocalPush(string profileId)
        {
            return (bool)JObject.Parse(ES2.Load<string>("PlayerStateData_" + profileId))["PushNotificationsOn"];
        }

        [Fact]
        public void StateIsSavedLocallyAndToTheProfileAndTheNoInternetModalComesAndGoes()
        {
            using (Play p = Play.NewGame("SAVE AND SYNC"))
            {
                string id = (string)Profile(p)["id"];
                Assert.Equal("tapped OptionsButton", p.Do("tap OptionsButton"));
                Assert.Equal("tapped NotificationsSwitch", p.Do("tap NotificationsSwitch"));
                // The autosave writes the change to the device and to the profile.
                Assert.True(p.Until(() => !LocalPush(id) && !ServerPush(p), 30f), p.Trouble());

                p.StopServer();
                // Saves are stamped to the second; the offline one has to be the later copy.
                Thread.Sleep(1100);
                Assert.Equal("tapped NotificationsSwitch", p.Do("tap NotificationsSwitch"));
                Assert.True(p.UntilActive("NoInternetModal", 30f), p.Trouble());
                Assert.True(LocalPush(id));

                // Asking again while the server is still away brings the modal back.
                Assert.Equal("tapped NoInternetModal/confirmButton", p.Do("tap NoInternetModal/confirmButton"));
                p.Wait(3f);
                Assert.True(Play.IsActive("NoInternetModal"), p.Trouble());

                p.StartServer();
                Assert.False(ServerPush(p));
                Assert.Equal("tapped NoInternetModal/confirmButton", p.Do("tap NoInternetModal/confirmButton"));
                Assert.True(p.Until(() => !Play.IsActive("NoInternetModal"), 10f), p.Trouble());

                // The next launch finds the device copy newer than the profile's and syncs it.
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                Assert.True(p.Until(() => ServerPush(p), 30f), p.Trouble());
            }
        }

        [Fact]
        public void ARefusedSessionOpensTheSessionExpiredModalWhoseButtonSignsInAnew()
        {
            using (Play p = Play.NewGame("NO SESSION"))
            {
                BelviniaServer.Store store = p.Server.Store;
                p.StopServer();
                foreach (JObject session in store.All("sessions")) store.Remove("sessions", session);
                store.Save();
                p.StartServer();

                p.Do("tap OptionsButton");
                Assert.Equal("tapped NotificationsSwitch", p.Do("tap NotificationsSwitch"));
                Assert.True(p.UntilActive("SessionExpiredModal", 30f), p.Trouble());
                Assert.False(Play.IsActive("NoInternetModal"));

                // Its button starts the game again from StartScene: the device signs in anew, back to its team.
                p.Tap("SessionExpiredModal/confirmButton");
                Assert.True(p.UntilScene("StartScene", 10f), p.Trouble());
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                Assert.Single(p.Server.Store.All("sessions"));
            }
        }

        [Fact]
        public void TheDownloadModalDownloadsAllAssets()
        {
            using (Play p = Play.NewGame("ALL ASSETS"))
            {
                // The device dropped some cached bundles: two the team page shows and two it does not.
                string cache = Path.Combine(p.DataDir, "cache");
                string[] dropped = { "flagssmall-gfx", "teamjerseys-gfx", "weekly-event-jerseys-lv-gfx", "bikeparts-gfx" };
                foreach (string file in dropped) File.Delete(Path.Combine(cache, file));
                // On loopback a bundle downloads within the frame the modal opens, and the modal would close at once: keep it up.
                GameObject modal = EngineHost.AllGameObjects().First(g => g.name == "DownloadAssetsModal");
                Host.SceneKit.Set(modal.GetComponent(Host.SceneKit.FindType("DownloadAssetsModalController")), "CloseAfterDownload", false);

                Assert.Equal("called FENVALINScreenManager.ToTeam", p.Do("call FENVALINScreenManager.ToTeam 1"));
                Assert.True(p.UntilActive("DownloadAssetsModal", 10f), p.Trouble());
                Assert.Equal("tapped DownloadAssetsModal/confirmButton", p.Do("tap DownloadAssetsModal/confirmButton"));
                Assert.Equal("tapped DownloadAllAssetsButton", p.Do("tap DownloadAllAssetsButton"));
                // The downloader is dropped when it reports the end: by then every file is on disk.
                Assert.True(p.Until(() => modal.GetComponent<FenvaLin.ResourcesManagement.Loading.BelviniaAllBundleDownloader>() == null, 30f), p.Trouble());
                Assert.All(dropped, file => Assert.True(File.Exists(Path.Combine(cache, file)), file));
            }
        }
    }
}
