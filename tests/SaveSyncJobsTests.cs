using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Issue 8, the last two jobs: save and sync (local and profile copies, no internet, refused session) and download all assets.</summary>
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
        public void ARefusedSessionOpensTheSessionExpiredModal()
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
            }
        }

        static string Text(string name)
        {
            GameObject g = Play.Find(name);
            Component c = g == null ? null : g.GetComponents<Component>().FirstOrDefault(x => x.GetType().GetProperty("text") != null);
            return c == null ? null : (string)Host.SceneKit.Get(c, "text");
        }

        static void Tap(Play p, string name)
        {
            Assert.True(p.UntilActive(name, 30f), name + " not shown; " + p.Trouble());
            Assert.Equal("tapped " + name, p.Do("tap " + name));
        }

        [Fact]
        public void TheFirstRaceKeepsEveryRidersStatisticsAcrossARelaunch()
        {
            using (Play p = Play.NewGame("STAT STOATS"))
            {
                // A player past the tutorials races the season's first competition (one stage); nothing is saved yet.
                Profile(p)["properties"]["TUTORIAL_STEP"] = "7";
                p.Server.Store.Save();
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                Tap(p, "CareerStepButton");
                Tap(p, "EntryButton");
                Assert.True(p.UntilActive("StageScreen", 10f), p.Trouble());
                p.Wait(1f);
                for (int i = 0; i < 3; i++)
                {
                    Tap(p, "NextButton");
                    p.Wait(1f);
                }
                Tap(p, "ConfirmTeamButton");
                p.Wait(1f);
                Tap(p, "PlayStageButton");
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.True(p.Until(() => Text("GameLoaderScreen/LabelLoader") == "Start", 60f), p.Trouble());
                Tap(p, "StartButton");
                Tap(p, "FastForwardButton");
                Assert.True(p.UntilActive("ContinueButton", 600f), p.Trouble());
                Tap(p, "ContinueButton");
                Tap(p, "EndTourButton");
                Assert.True(p.UntilScene("MainMenu", 60f), p.Trouble());
                p.Wait(2f);

                // The server holds all five riders' statistics, and after a relaunch each rider's page shows the race.
                JObject stats = (JObject)p.Server.Store.All("relation_elements").Single(e => (string)e["relation_type"] == "CyclistsStatistics")["properties"];
                Assert.Equal(5, stats.Count);
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Wait(1f);
                p.Do("call FENVALINScreenManager.ToTeam 1");
                p.Wait(1f);
                Tap(p, "RidersTab");
                string card = "RiderCards/Cards/CyclistCard(Clone)/CardActionButton#";
                Assert.True(p.Until(() => Host.GameHost.Pick(card + 5).Count > 0, 10f), p.Trouble());
                for (int i = 1; i <= 5; i++)
                {
                    Assert.Equal("tapped " + card + i, p.Do("tap " + card + i));
                    Tap(p, "StatisticsPageButton");
                    Assert.Contains("Races: 1", Text("CompetitionsTable/CompetitionCell(Clone)/competitionNameLabel"));
                    Assert.False(Play.IsActive("StatisticsPage/NoData"), p.Trouble());
                    Tap(p, "CyclistDetailModal/buttonClose");
                    Assert.True(p.Until(() => !Play.IsActive("CyclistDetailModal"), 10f), p.Trouble());
                }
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
                Assert.True(p.Until(() => dropped.All(file => File.Exists(Path.Combine(cache, file))), 30f), p.Trouble());
            }
        }
    }
}
