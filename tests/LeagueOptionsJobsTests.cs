using System;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Leagues, options, notifications, player survey and Facebook from Options and at login.</summary>
    [Collection("engine")]
    public class LeagueOptionsJobsTests
    {
        /// <summary>The state of the on/off switch on the active object name (ENABLED, DISABLED or NONE).</summary>
        static string Switch(string name)
        {
            Component slider = Play.Find(name).GetComponents<Component>().First(c => c.GetType().Name == "SliderButton");
            return Host.SceneKit.Get(slider, "currentState").ToString();
        }

        /// <summary>The profile the server holds for the team name, and its inventory's items.</summary>
        static JObject Profile(Play p, string teamName)
        {
            return p.Server.Store.All("profiles").Single(x => string.Equals((string)x["properties"]?["UniqueTeamName"], teamName, StringComparison.OrdinalIgnoreCase));
        }

        static long Items(Play p, JObject profile, string label)
        {
            JObject inventory = p.Server.Store.Find("inventories", (string)profile["properties"]["inventory_id"]);
            return (long?)inventory["items"]?[label] ?? 0;
        }

        static void OpenOptions(Play p)
        {
            Assert.Equal("tapped OptionsButton", p.Do("tap OptionsButton"));
            Assert.True(p.UntilActive("OptionsScreen/SoundSwitch", 10f), p.Trouble());
            p.Wait(1f); // the screen comes in once the one before it has left
        }

        [Fact]
        public void LeaguesShowGroupInfoAndGlobalRankingAndPayTheSeasonRewardMessages()
        {
            using (Play p = Play.NewGame("Beta"))
            {
                // League points as a race's end submits them.
                p.Do("call BelviniaManager.SubmitLeagueScore 350");
                p.Wait(2f);
                p.NewDevice();
                p.LogIn("Alpha");
                JObject alpha = Profile(p, "Alpha");
                p.Do("call BelviniaManager.SubmitLeagueScore 400");
                p.Wait(2f);

                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Do("call FENVALINScreenManager.ToMainHub");
                Assert.True(p.Until(() => Text("LeaguesButton/LeagueAndRank/leagueLabel") == "Gold league", 30f), p.Trouble());
                // Promotion from no league to gold pays the level-up rewards of silver and gold.
                Assert.True(p.UntilActive("ClaimLeagueRewardButton", 10f), p.Trouble());
                Assert.Equal("New league!", Text("LeagueRewardsModal/titleLabel"));
                long soft = Items(p, alpha, "C_SOFT");
                p.Do("tap ClaimLeagueRewardButton");
                Assert.True(p.Until(() => Items(p, alpha, "C_SOFT") == soft + 3500, 10f), p.Trouble());

                p.Do("tap LeaguesButton");
                Assert.True(p.UntilActive("GroupRankingRow(Clone)", 10f), p.Trouble());
                Assert.Equal("Gold league group", Text("GroupRankingPage/titleLabel"));
                Assert.Equal(new[] { "ALPHA", "BETA" }, GameHost.Active("labelRider").Where(g => g.transform.parent.name == "GroupRankingRow(Clone)").Select(g => Text(g)).ToArray());
                Assert.Equal("Current league", GameHost.Active("pointsNeededLabel").Select(g => Text(g)).First());
                Assert.Equal("No best players yet this season", Text("NoBestPlayersYet"));
                // In the top league a race's points also go to the global ranking.
                p.Do("call BelviniaManager.SubmitLeagueScore 50");
                p.Wait(2f);

                // The season ends: the server ranks the group and sends the reward messages.
                p.Server.Clock = () => DateTime.UtcNow.AddDays(8);
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Do("call FENVALINScreenManager.ToMainHub");
                Assert.True(p.UntilActive("ClaimLeagueRewardButton", 30f), p.Trouble());
                Assert.Equal("League rewards", Text("LeagueRewardsModal/titleLabel"));
                Assert.Equal("4000", Text("LeagueSoftRewardBox"));
                soft = Items(p, alpha, "C_SOFT");
                p.Do("tap ClaimLeagueRewardButton");
                Assert.True(p.Until(() => Items(p, alpha, "C_SOFT") == soft + 4000, 10f), p.Trouble());
                Assert.True(p.Until(() => !p.Server.Store.All("messages").Any(m => (string)m["destination"] == (string)alpha["id"]), 10f), p.Trouble());
                // The new season: still in the gold league, whose group and global ranking start with no points.
                p.Do("tap LeaguesButton");
                Assert.True(p.Until(() => Text("GroupRankingPage/titleLabel") == "Gold league group", 10f), p.Trouble());
                Assert.Empty(GameHost.Active("GroupRankingRow(Clone)"));
                Assert.Equal("No best players yet this season", Text("NoBestPlayersYet"));
                Assert.Empty(GameHost.Active("GlobalRankingRow(Clone)"));
            }
        }

        [Fact]
        public void SurveyIsOfferedFromTheSecondSeasonShowsTheFormAndRewardsOnce()
        {
            using (Play p = Play.NewGame("Surveyor"))
            {
                JObject profile = Profile(p, "Surveyor");
                // A finished first season (as the career's season switch stores it).
                profile["properties"]["SeasonNumber"] = 2;
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Do("call FENVALINScreenManager.ToMainHub");
                Assert.True(p.UntilActive("SurveyLaterButton", 10f), p.Trouble());
                // "Later" only closes the question: it comes back on the next start.
                p.Do("tap SurveyLaterButton");
                Assert.True(p.Until(() => !Play.IsActive("SurveyQuestionModal"), 5f), p.Trouble());
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Do("call FENVALINScreenManager.ToMainHub");
                Assert.True(p.UntilActive("SurveyYesButton", 10f), p.Trouble());
                p.Do("tap SurveyYesButton");
                Component web = Play.Component("UniWebView");
                Assert.NotNull(web);
                Assert.True((bool)Host.SceneKit.Get(web, "Shown"));
                Assert.Equal("https://example.org/survey", Host.SceneKit.Get(web, "currentUrl"));

                // The player sends the form: its answer page ends the survey and the reward is offered.
                long soft = Items(p, profile, "C_SOFT"), hard = Items(p, profile, "C_HARD");
                Assert.Equal("called UniWebView.NavigateTo", p.Do("call UniWebView.NavigateTo https://example.org/survey/formResponse"));
                Assert.True(p.UntilActive("SurveyRewardClaimButton", 10f), p.Trouble());
                Assert.Equal("5000", Text("SurveySoftReward"));
                p.Do("tap SurveyRewardClaimButton");
                Assert.True(p.Until(() => Items(p, profile, "C_SOFT") == soft + 5000 && Items(p, profile, "C_HARD") == hard + 50, 10f), p.Trouble());
                p.Wait(6f);

                // Filled: not offered again.
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Do("call FENVALINScreenManager.ToMainHub");
                p.Wait(3f);
                Assert.False(Play.IsActive("SurveyQuestionModal"), p.Trouble());
            }
        }

        const string RiderCard = "MarketCards/Cards/CyclistCard(Clone)/CardActionButton";

        /// <summary>From the team screen's training page: a free slot, the first owned rider, the training offer accepted.</summary>
        static void StartTraining(Play p)
        {
            Assert.True(p.UntilActive("AddButton"), p.Trouble());
            p.Wait(1f);
            p.Do("tap AddButton");
            Assert.True(p.UntilActive(RiderCard), p.Trouble());
            p.Do("tap " + RiderCard);
            Assert.True(p.UntilActive("ChoiceTrainingModal/confirmButton"), p.Trouble());
            p.Do("tap ChoiceTrainingModal/confirmButton");
            Assert.True(p.UntilActive("SpeedUpButton"), p.Trouble());
        }

        [Fact]
        public void OnAndroidAStartedTrainingSchedulesItsNoticeUnlessNotificationsAreOff()
        {
            using (Play p = Play.NewGame("Notified"))
            {
                EngineHost.Platform = RuntimePlatform.Android; // what the host's --platform Android sets
                AndroidJavaObject.ScheduledNotifications.Clear();
                p.Do("call FENVALINScreenManager.ToTeam 0");
                StartTraining(p);
                AndroidScheduledNotification notice = AndroidJavaObject.ScheduledNotifications.Single();
                Assert.EndsWith(" has finished training.", notice.Message);
                Assert.InRange(notice.DelaySeconds, 1, 60);

                // Notifications off, then the training ends (sped up) and the next one starts: nothing is scheduled.
                OpenOptions(p);
                p.Do("tap NotificationsSwitch");
                Assert.Equal("DISABLED", Switch("NotificationsSwitch"));
                p.Do("tap OptionsBackButton");
                Assert.True(p.UntilActive("SpeedUpButton"), p.Trouble());
                p.Wait(1f);
                p.Do("tap SpeedUpButton");
                Assert.True(p.UntilActive("BenefitsButton"), p.Trouble());
                Assert.Empty(AndroidJavaObject.ScheduledNotifications);
                p.Do("tap BenefitsButton");
                Assert.True(p.UntilActive("BenefitsTrainingModal/confirmButton"), p.Trouble());
                p.Do("tap BenefitsTrainingModal/confirmButton");
                StartTraining(p);
                Assert.Empty(AndroidJavaObject.ScheduledNotifications);
            }
        }

        [Fact]
        public void OptionsSwitchesAreKeptAcrossARestart()
        {
            using (Play p = Play.NewGame("Switches"))
            {
                OpenOptions(p);
                Assert.Equal("ENABLED", Switch("SoundSwitch"));
                Assert.Equal("ENABLED", Switch("MusicSwitch"));
                Assert.Equal("ENABLED", Switch("NotificationsSwitch"));
                p.Do("tap SoundSwitch");
                p.Do("tap MusicSwitch");
                p.Do("tap NotificationsSwitch");
                Assert.Equal("DISABLED", Switch("SoundSwitch"));
                Assert.Equal("DISABLED", Switch("NotificationsSwitch"));
                p.Wait(12f); // the profile autosave (every 5 s) takes the notifications switch to the server

                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Wait(1f);
                OpenOptions(p);
                Assert.Equal("DISABLED", Switch("SoundSwitch"));
                Assert.Equal("DISABLED", Switch("MusicSwitch"));
                Assert.Equal("DISABLED", Switch("NotificationsSwitch"));
                p.Do("tap MusicSwitch");
                Assert.Equal("ENABLED", Switch("MusicSwitch"));
                Assert.Equal("SoundManager.get_MusicOn = True", p.Do("call SoundManager.get_MusicOn"));
            }
        }

        [Fact]
        public void FacebookAttachedFromOptionsLogsOutAndConnectsAgainAtLogin()
        {
            using (Play p = Play.NewGame("Social"))
            {
                string profileId = (string)Profile(p, "Social")["id"];
                OpenOptions(p);
                Assert.True(Play.IsActive("OptionsFacebookButton"));
                p.Do("tap OptionsFacebookButton");
                // No account uses this Facebook user yet: the merge question comes.
                Assert.True(p.UntilActive("MergeModal/MergeAccountsYesButton", 20f), p.Trouble());
                p.Do("tap MergeAccountsYesButton");
                Assert.True(p.UntilScene("StartScene", 30f), p.Trouble());
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Wait(1f);
                OpenOptions(p);
                Assert.True(Play.IsActive("FacebookLoggedPanel"), p.Trouble());
                Assert.False(string.IsNullOrEmpty(Text("FacebookName")));
                Assert.Equal("ID: " + profileId, Text("ProfileIdLabel"));

                // Logging out reloads the game on a new device account, which asks for a team name.
                p.Do("tap OptionsLogoutButton");
                Assert.True(p.UntilScene("Login"), p.Trouble());
                // Connecting Facebook at login brings back the attached profile.
                Assert.Equal("tapped FacebookLoginButton", p.Do("tap FacebookLoginButton"));
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Wait(1f);
                OpenOptions(p);
                Assert.Equal("ID: " + profileId, Text("ProfileIdLabel"));
                Assert.True(Play.IsActive("FacebookLoggedPanel"), p.Trouble());

                // A second login while one is running is refused, and the running one keeps the manager busy.
                FacebookManager.Instance.Logout(null);
                string busy = null, friendsRefused = null;
                FacebookManager.Instance.Login(null, null);
                FacebookManager.Instance.Login(null, e => busy = e);
                FacebookManager.Instance.GetFriends(f => { }, e => friendsRefused = e);
                Assert.NotNull(busy);
                Assert.NotNull(friendsRefused);
                Assert.True(p.Until(() => FacebookManager.Instance.IsLoggedIn, 10f), p.Trouble());
            }
        }
    }
}
