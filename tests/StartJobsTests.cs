/*
 * Drives the game from launch through its first screens with a Play session and checks both what
 * is shown and what the server store holds. Each test opens a Play inside using, so it is disposed
 * at the end. Play.Start begins a fresh launch. Play.NewGame is given a team name and leaves a
 * profile with that name in the store. Waits go through Until-style calls that take a time limit
 * in seconds, and every failed wait reports p.Trouble() as its message. CurrentScreen reads the
 * active hub screen after a fixed pause, so any screen change has finished first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>The start chain and the first screens: first launch, team name, later launch, main hub and the back key.</summary>
    [Collection("engine")]
    public class StartJobsTests
    {
        /// <summary>
        /// Expected progress texts, one per loading step, in the order the first launch shows them;
        /// the test compares the whole list, so adding, removing or reordering a step needs a
        /// change here.
        /// </summary>
        static readonly string[] StepTexts =
        {
            "Checking files...", "Reading the manifest...", "Listing files...", "Downloading data...", "Reading game data...",
            "Signing in...", "Loading the shop...", "Loading your team...", "Loading the career...", "Loading challenges...", "Launching...",
        };

        [Fact]
        public void FirstLaunchLoadsInOrderMakesTheAccountAndAsksForATeamName()
        {
            using (Play p = Play.Start())
            {
                List<string> seen = new List<string>();
                Assert.True(p.Until(() =>
                {
                    string text = Text("progressDescriptionText");
                    // The condition runs on every poll, so a text is recorded only when it differs
                    // from the last one recorded; for example polls reading A, A, B, A give [A, B,
                    // A], and empty or null texts are skipped.
                    if (!string.IsNullOrEmpty(text) && (seen.Count == 0 || seen[seen.Count - 1] != text)) seen.Add(text);
                    // Polling ends once the Login scene is active, or fails after 300 seconds.
                    return EngineHost.ActiveScene == "Login";
                }, 300f), p.Trouble());

                // Every loading step shows its progress text, in the order of the steps.
                Assert.Equal(StepTexts, seen);

                // The download steps must leave these data files in the cache folder under the
                // data directory.
                Assert.True(File.Exists(Path.Combine(p.DataDir, "cache", "fenvalin2016_static_cyclists")));
                Assert.True(File.Exists(Path.Combine(p.DataDir, "cache", "menu-scene")));
                // First launch makes exactly one account and one profile, and at least one
                // session, in the server store.
                Assert.Single(p.Server.Store.All("accounts"));
                Assert.NotEmpty(p.Server.Store.All("sessions"));
                Assert.Single(p.Server.Store.All("profiles"));

                Assert.True(Play.IsActive("TeamNameScreen"));
                // Confirm stays disabled until a name has been accepted.
                Assert.False(Play.Interactable("ConfirmButton"));
            }
        }

        [Fact]
        public void TeamNameRefusesEmptyAndTakenNamesAndSavesANewOne()
        {
            using (Play p = Play.NewGame("FAST HARES"))
            {
                // A new device reaches the team-name screen again, while the FAST HARES profile
                // already exists for the name check to collide with.
                p.NewDevice();
                Assert.True(p.UntilScene("Login"), p.Trouble());

                // A name that another team holds: red tick, no confirming.
                p.TypeName("fast hares");
                // The lower-case spelling is refused as well, so the taken-name check ignores
                // case.
                Assert.True(p.UntilActive("RedTick", 30f), p.Trouble());
                Assert.False(Play.Interactable("ConfirmButton"));

                // A free name is accepted, then emptying the field takes the acceptance back.
                p.TypeName("SLOW TORTOISES");
                Assert.True(p.UntilActive("GreenTick", 30f), p.Trouble());
                // Clearing the field must both disable confirm and hide the green tick left by the
                // previous name.
                p.TypeName("");
                Assert.False(Play.Interactable("ConfirmButton"));
                Assert.False(Play.IsActive("GreenTick"));

                p.LogIn("SLOW TORTOISES");
                string[] names = p.Server.Store.All("profiles").Select(x => (string)x["properties"]["UniqueTeamName"]).ToArray();
                // Sorted before comparing, since the order in which the store lists profiles is
                // not what is checked.
                Assert.Equal(new[] { "FAST HARES", "SLOW TORTOISES" }, names.OrderBy(n => n).ToArray());
            }
        }

        [Fact]
        public void LaterLaunchLogsInWithTheDeviceSessionStraightToTheMainMenu()
        {
            using (Play p = Play.NewGame("RETURNING RAMS"))
            {
                // Session count before the restart, to prove that the later launch adds a session.
                int sessions = p.Server.Store.All("sessions").Count();
                p.Restart();
                bool sawLogin = false;
                Assert.True(p.Until(() =>
                {
                    // The flag is or-ed on every poll, so even a single poll that sees Login fails
                    // the test.
                    sawLogin |= EngineHost.ActiveScene == "Login";
                    return EngineHost.ActiveScene == "MainMenu";
                }, 300f), p.Trouble());
                Assert.False(sawLogin);
                // Still one account: the later launch adds a session but makes no new account.
                Assert.Single(p.Server.Store.All("accounts"));
                Assert.True(p.Server.Store.All("sessions").Count() > sessions);
                // The loaded profile singleton carries the name chosen in NewGame.
                Assert.Equal("RETURNING RAMS", FenvaLin.Player.PlayerProfile.Instance.UniqueTeamName);
            }
        }
            /// <summary>The screen now shown (the active AbstractScreen), once the half-second change is over.</summary>
        static string CurrentScreen(Play p)
        {
            // Pauses 1.5 seconds, longer than the half-second change, so the screen read is the
            // one that was reached.
            p.Wait(1.5f);
            // Only screens whose parent is MainMenuCanvas count; the first active one is taken,
            // and null is returned when there is none.
            Component screen = Host.GameHost.ActiveComponents("AbstractScreen").FirstOrDefault(c => c.transform.parent != null && c.transform.parent.name == "MainMenuCanvas");
            return screen == null ? null : screen.name;
        }

        [Fact]
        public void MainHubShowsTeamAndCurrenciesItsButtonsLeadToScreensAndBackAndBackQuits()
        {
            using (Play p = Play.NewGame("HUB RIDERS"))
            {
                // A new team opens on its five riders; the top bar shows the player's currencies.
                Assert.Equal("ShowTeamScreen", CurrentScreen(p));
                // A new team's screen shows one card per rider, five cards in all.
                Assert.Equal(5, Host.GameHost.Active("CyclistCard(Clone)").Count);
                Assert.Equal(FenvaLin.Player.PlayerInventory.Instance.SoftCurrencyAmount.ToString(), Text("SoftCurrency"));
                Assert.Equal(FenvaLin.Player.PlayerInventory.Instance.HardCurrencyAmount.ToString(), Text("HardCurrency"));
                // A new team starts with some soft currency.
                Assert.NotEqual("0", Text("SoftCurrency"));
                // Do answers with text describing what it did, and the test compares that text
                // exactly.
                Assert.Equal("tapped HomeButton", p.Do("tap HomeButton"));
                Assert.Equal("MainScreen", CurrentScreen(p));

                // Past the tutorials, the hub's buttons lead to their screens and the back key back to the hub.
                p.PastTheTutorials("HUB RIDERS");
                Assert.Equal("MainScreen", CurrentScreen(p));
                // Each pair holds a hub button and the screen it opens; every round trip ends on
                // MainScreen, so the next pair starts from the hub.
                foreach (string[] pair in new[]
                {
                    new[] { "TeamButton", "TeamManagment" }, new[] { "BikeButton", "BikeScreen" }, new[] { "ShopButton", "ShopScreen" },
                    new[] { "OptionsButton", "OptionsScreen" }, new[] { "LeaguesButton", "LeaguesScreen" }, new[] { "CareerStepButton", "EventsScreen" },
                })
                {
                    Assert.Equal("tapped " + pair[0], p.Do("tap " + pair[0]));
                    Assert.Equal(pair[1], CurrentScreen(p));
                    Assert.Equal("tapped BackButton", p.Do("tap BackButton"));
                    Assert.Equal("MainScreen", CurrentScreen(p));
                }

                // Back on the hub asks whether to quit; closing keeps the game, confirming quits it.
                p.Do("tap BackButton");
                Assert.True(p.UntilActive("QuitModal", 5f), p.Trouble());
                p.Do("tap QuitModal/buttonClose");
                p.Wait(1f);
                Assert.False(Play.IsActive("QuitModal"));
                // Closing the modal must leave the quit request unset.
                Assert.False(EngineHost.QuitRequested);
                p.Do("tap BackButton");
                // Tap presses the yes button in the reopened modal, and the quit request must then
                // be set.
                p.Tap("QuitYesButton");
                Assert.True(EngineHost.QuitRequested);
            }
        }

        [Fact]
        public void BackKeyIsIgnoredDuringTheFirstTutorialAndWhileAModalIsOpen()
        {
            using (Play p = Play.NewGame("BACK GUARDS"))
            {
                // The first tutorial runs: back does nothing.
                p.Do("tap HomeButton");
                Assert.Equal("MainScreen", CurrentScreen(p));
                p.Do("tap TeamButton");
                Assert.Equal("TeamManagment", CurrentScreen(p));
                // The tap itself succeeds; what matters is that the screen does not change.
                Assert.Equal("tapped BackButton", p.Do("tap BackButton"));
                Assert.Equal("TeamManagment", CurrentScreen(p));

                // Past the tutorials, back does nothing while a modal is open (the event's time-ranking rider-card reward).
                p.PastTheTutorials("BACK GUARDS");
                p.Do("tap EnterEventButton");
                // Allows up to 20 seconds for the event screen and its reward button to appear.
                Assert.True(p.UntilActive("YellowJersey/CardRewardButton", 20f), p.Trouble());
                Assert.Equal("tapped YellowJersey/CardRewardButton", p.Do("tap YellowJersey/CardRewardButton"));
                Assert.True(p.UntilActive("CyclistCardRewardInfoModal", 5f), p.Trouble());
                // The modal shows the reward rider's card, identified by name.
                Assert.Equal("Matteo Arvani", Text("CyclistCardRewardInfoModal/CardContainer/CyclistCard(Clone)/labelName"));
                p.Do("tap BackButton");
                // Back leaves both the screen and the open modal as they were.
                Assert.Equal("WeeklyEventScreen", CurrentScreen(p));
                Assert.True(Play.IsActive("CyclistCardRewardInfoModal"));
            }
        }
    }
}
