using System;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>
    /// The races: the tutorial race of the first start, a career stage (with the morale items and rider statistics it leaves),
    /// a weekly multiplayer event and the daily challenge, raced in the Gameplay scene from the menu.
    /// </summary>
    [Collection("engine")]
    public class RaceJobsTests
    {
        static JObject Profile(Play p)
        {
            return p.Server.Store.All("profiles").Single();
        }

        /// <summary>The name of the active overlay of the in-race tutorial step, or null.</summary>
        static string TutorialStepOverlay()
        {
            GameObject g = EngineHost.AllGameObjects().FirstOrDefault(x => x.activeInHierarchy && x.name.EndsWith("_STEP_UI"));
            return g == null ? null : g.name;
        }

        /// <summary>From the loader to the start: waits for the loading to end, then taps StartButton.</summary>
        static void StartRace(Play p)
        {
            Assert.True(p.UntilScene("Gameplay", 60f), "race scene not reached; " + p.Trouble());
            Assert.True(p.Until(() => Text("GameLoaderScreen/LabelLoader") == "Start", 60f), "race not loaded; " + p.Trouble());
            Assert.Equal("tapped StartButton", p.Do("tap StartButton"));
        }

        [Fact]
        public void FirstStartPlaysTheTutorialRaceThenTheStageScreenTutorial()
        {
            using (Play p = Play.NewGame("Tutors", 20f))
            {
                // First start: the team is shown, then the stage screen (stage tutorial) leads to the tutorial race.
                Assert.Equal("tapped StartButton", p.Do("tap StartButton"));
                Assert.True(p.UntilActive("PlayStageButton", 20f), p.Trouble());
                Assert.Equal("tapped PlayStageButton", p.Do("tap PlayStageButton"));
                StartRace(p);

                // The race stops at each explained step: the player taps the overlay, or picks an action in the dialog.
                Assert.True(p.Until(() => TutorialStepOverlay() != null, 20f), p.Trouble());
                Assert.Equal("WAITING_TO_TAP_ON_SPRINTER_STEP_UI", TutorialStepOverlay());
                Assert.Equal("tapped WAITING_TO_TAP_ON_SPRINTER_STEP_UI", p.Do("tap WAITING_TO_TAP_ON_SPRINTER_STEP_UI"));
                Assert.True(p.UntilActive("ActionDialog", 5f), p.Trouble());
                Assert.StartsWith("0: ", Text("ActionDialog/ActionsLabel"));
                p.Do("call InGameNotificationController.ChooseAction 0");
                Assert.Equal("WAITING_FOR_RIVAL_TO_ESCAPE_STEP_UI", TutorialStepOverlay());

                // The rest of the race: tap what the tutorial asks for until the race has finished and the menu is back.
                bool finished = false;
                string failed = "";
                IngameTutorialStep reached = IngameTutorialStep.CYCLIST_BOXES_EXPLANATION;
                Assert.True(p.Until(() =>
                {
                    if (GameplayController.Instance != null && GameplayController.Instance.Adaptee is GameplayControllerHandlerTutorial h && h.TutorialStep > reached) reached = h.TutorialStep;
                    string done = "";
                    if (Play.IsActive("ActionDialog")) done = p.Do("call InGameNotificationController.ChooseAction 0");
                    else if (TutorialStepOverlay() != null) done = p.Do("tap " + TutorialStepOverlay());
                    if (done.Contains(" failed: ")) failed += done + " (" + ((GameplayControllerHandlerTutorial)GameplayController.Instance.Adaptee).TutorialStep + "); ";
                    finished |= GameplayController.Instance != null && GameplayController.Instance.Finished;
                    return EngineHost.ActiveScene == "MainMenu";
                }, 900f), "tutorial race did not end; " + p.Trouble());
                Assert.True(finished, "the race ended before every rider finished");
                Assert.True(reached >= IngameTutorialStep.OTHERS_FINISHING, "the tutorial stopped at " + reached);
                // Every step of the script found the riders it acts on (no exception from the tutorial handler).
                failed += string.Join("; ", EngineHost.Exceptions.Where(e => (e.StackTrace ?? "").Contains(nameof(GameplayControllerHandlerTutorial))).Select(e => e.Message));
                Assert.True(failed == "", failed);

                // The menu tutorials go on: back on the stage screen, the objective tutorial runs (profile step 3).
                Assert.True(p.UntilActive("StageScreen", 20f), p.Trouble());
                Assert.True(p.Until(() => (string)Profile(p)["properties"]["TUTORIAL_STEP"] == "3", 10f), "profile tutorial step " + (string)Profile(p)["properties"]["TUTORIAL_STEP"]);

                // The next launch opens on the hub with the seasons tutorial; tapping it through leads on to the leagues one.
                p.Restart();
                Assert.True(p.UntilActive("SeasonsTutorialStep1", 60f), p.Trouble());
                Assert.True(p.Until(() => (string)Profile(p)["properties"]["TUTORIAL_STEP"] == "4", 10f), "profile tutorial step " + (string)Profile(p)["properties"]["TUTORIAL_STEP"]);
                for (int i = 1; i <= 5; i++)
                {
                    Assert.Equal("tapped SeasonsTutorialStep" + i, p.Do("tap SeasonsTutorialStep" + i));
                    p.Wait(1.5f);
                }
                p.Do("tap HomeButton");
                Assert.True(p.UntilActive("LeaguesTutorialStep1", 20f), p.Trouble());
                Assert.True(p.Until(() => (string)Profile(p)["properties"]["TUTORIAL_STEP"] == "5", 10f), "profile tutorial step " + (string)Profile(p)["properties"]["TUTORIAL_STEP"]);
            }
        }

        static void OpenWeeklyStages(Play p)
        {
            Assert.True(p.UntilActive("WeeklyEventScreen/NextButton", 20f), p.Trouble());
            p.Wait(1f);
            for (int i = 0; i < 3; i++)
            {
                p.Do("tap NextButton");
                p.Wait(1f);
            }
        }

        /// <summary>An event race: the opponents' list (the player's row first), start, unpause (it starts paused), to the results.</summary>
        static int RaceEventStage(Play p)
        {
            Assert.True(p.UntilScene("Gameplay", 60f), "race scene not reached; " + p.Trouble());
            Assert.True(p.Until(() => Text("MatchmakingTable/LabelLoader") == "Start", 60f), "opponents not found; " + p.Trouble());
            int rows = GameHost.Active("PlayerRow(Clone)").Count;
            Assert.Equal("tapped StartButton", p.Do("tap StartButton"));
            p.Wait(1f);
            Assert.Equal("tapped PauseButton", p.Do("tap PauseButton"));
            p.Do("tap FastForwardButton");
            Assert.True(p.Until(() => !string.IsNullOrEmpty(Text("ResultPagePrefab(Clone)/Rider1/pos")), 600f), "race not finished; " + p.Trouble());
            Assert.True(int.Parse(Text("Rider1/pos")) >= 1);
            Assert.True(p.UntilActive("ContinueButton", 10f), p.Trouble());
            p.Do("tap ContinueButton");
            Assert.True(p.UntilScene("MainMenu", 60f), p.Trouble());
            return rows;
        }

        [Fact]
        public void WeeklyEventRacesBothStagesThenClaimsTheParticipationReward()
        {
            using (Play p = Play.Veteran("Weeklies"))
            {
                for (int stage = 0; stage < 2; stage++)
                {
                    // The hub's first event card (the weekly cup), then my ranks, leaderboards, team, stages.
                    if (stage == 0) Assert.Equal("tapped EnterEventButton", p.Do("tap EnterEventButton"));
                    OpenWeeklyStages(p);
                    Assert.Equal("tapped " + (stage == 0 ? "LeftStageButton" : "RightStageButton"), p.Do("tap " + (stage == 0 ? "LeftStageButton" : "RightStageButton")));
                    Assert.True(RaceEventStage(p) >= 3, "opponents expected in the list");
                }

                // Back on the event screen: the ranks the server gives, both stages counted, the first reward claimable.
                Assert.True(p.UntilActive("WeeklyEventScreen", 20f), p.Trouble());
                Assert.True(p.Until(() => Text("YellowJersey/RankLabel") != null && Text("YellowJersey/RankLabel").StartsWith("1"), 20f), p.Trouble());
                Assert.True(p.Server.Store.All("scores").Any(), "no event score on the server");
                Assert.Equal("Races: 2", Text("TotalPartsLabel"));
                for (int i = 0; i < 3; i++)
                {
                    p.Do("tap NextButton");
                    p.Wait(1f);
                }
                int soft = p.Count("C_SOFT");
                Assert.Equal("tapped ClaimTier1", p.Do("tap ClaimTier1"));
                Assert.True(p.Until(() => p.Count("C_SOFT") == soft + 100, 20f), "participation reward not credited; " + p.Trouble());

                // Another player (another device, same server) meets this team among the opponents the server gives.
                p.NewDevice();
                p.LogIn("Rivals");
                p.PastTheTutorials("Rivals");
                p.Do("tap EnterEventButton");
                OpenWeeklyStages(p);
                p.Do("tap LeftStageButton");
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.True(p.Until(() => Text("MatchmakingTable/LabelLoader") == "Start", 60f), "opponents not found; " + p.Trouble());
                Assert.Equal("RIVALS", Text("PlayerRow/teamName"));
                Assert.Equal("WEEKLIES", Text("PlayerRow(Clone)/teamName")); // the server's players come before the bots
            }
        }

        [Fact]
        public void DailyChallengeRacesItsRandomFlatStageAndGivesItsReward()
        {
            using (Play p = Play.Veteran("Dailies"))
            {
                Assert.Equal("tapped EnterChallengeButton", p.Do("tap EnterChallengeButton"));
                Assert.True(p.UntilActive("DailyChallengeScreen/NextButton", 20f), p.Trouble());
                p.Wait(1f);
                p.Do("tap NextButton");
                p.Wait(1f);
                Assert.Equal("tapped StartChallengeButton", p.Do("tap StartChallengeButton"));
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.True(p.Until(() => GameplayController.Instance != null && GameplayController.Instance.Map != null, 60f), p.Trouble());
                EtapeStaticData stage = GameplayController.Instance.Map.EtapeData.StaticData;
                Assert.Equal(EtapeSubType.NORMAL_FLAT, stage.SubType);
                Assert.InRange(stage.DistanceKM, 2f, 5f);
                Assert.Equal(3, RaceEventStage(p)); // the challenge's opponent count

                // Back on the challenge: the rank from the server's leaderboard, one race counted, the first reward claimed.
                Assert.True(p.UntilActive("DailyChallengeScreen", 20f), p.Trouble());
                Assert.True(p.Until(() => Text("RankPage/rankLabel") != null && Text("RankPage/rankLabel").StartsWith("1"), 20f), p.Trouble());
                p.Do("tap NextButton");
                p.Wait(1f);
                Assert.Equal("1/5", Text("totalPartsLabel"));
                int soft = p.Count("C_SOFT");
                Assert.Equal("tapped ClaimTier1", p.Do("tap ClaimTier1"));
                Assert.True(p.Until(() => p.Count("C_SOFT") == soft + 50, 20f), "participation reward not credited; " + p.Trouble());
            }
        }

        /// <summary>The server's morale items of the one inventory, of every kind.</summary>
        static int MoraleItems(Play p)
        {
            return new[] { "Morale_DirectorAttention", "Morale_Spa", "Morale_Sponsor", "Morale_PressConference" }.Sum(p.Count);
        }

        [Fact]
        public void CareerStageRacesWithTheBoosterToThePodiumThenPaysItsMoraleItemsOnceAndKeepsEveryRidersStatistics()
        {
            using (Play p = Play.Veteran("Racers"))
            {
                // The season's first competition (one stage): its card, the stage screen, the team, the stage, the start.
                p.Tap("CareerStepButton");
                p.Tap("EntryButton");
                p.PlayStage();
                StartRace(p);

                // A rider's possible actions are offered; the second rider gives all he has (offered once the race is under
                // way). From the race's seventh minute the booster may be used: its first-use hint shows and holds the race.
                Assert.True(p.Until(() =>
                {
                    string actions = Play.IsActive("ActionDialog") ? Text("ActionDialog/ActionsLabel") : "";
                    string giveAll = actions.Split('\n').FirstOrDefault(a => a.EndsWith("Give all you have"));
                    if (giveAll != null) p.Do("call InGameNotificationController.ChooseAction " + giveAll.Substring(0, giveAll.IndexOf(':')));
                    else if (Time.frameCount % 20 == 0) p.Do("tap CyclistBox#2");
                    return Play.IsActive("MoraleUsedFirstTimePopupParent");
                }, 600f), p.Trouble());
                string timer = Text("LabelTimer");
                p.Wait(2f);
                Assert.Equal(timer, Text("LabelTimer"));

                // Tapping the hint lets the race run on; the card's booster button spends the rider's morale.
                Assert.Equal("tapped MoraleUsedFirstTimePopupParent", p.Do("tap MoraleUsedFirstTimePopupParent"));
                p.Wait(2f);
                Assert.NotEqual(timer, Text("LabelTimer"));
                p.Tap("useMoraleButton");
                Assert.Contains(GameplayController.Instance.PlayerCyclists, c => c.IsUsingMoraleBooster());

                // Pause stops the race clock; fast-forward is offered.
                p.Do("tap PauseButton");
                timer = Text("LabelTimer");
                p.Wait(3f);
                Assert.Equal(timer, Text("LabelTimer"));
                p.Do("tap PauseButton");
                p.Do("tap FastForwardButton");

                // The finish: results with the player's riders and their places, the standings, the objectives.
                Assert.True(p.Until(() => !string.IsNullOrEmpty(Text("ResultPagePrefab(Clone)/Rider1/pos")), 600f), "race not finished; " + p.Trouble());
                Assert.True(int.Parse(Text("Rider1/pos")) >= 1);
                Assert.True(p.UntilActive("ContinueButton", 10f), p.Trouble());
                Assert.Equal("1", Text("RankingRow(Clone)/labelRanking"));

                // Last stage of the competition: the podium, then back to the menu.
                p.Do("tap ContinueButton");
                Assert.True(p.UntilActive("EndTourButton", 10f), p.Trouble());
                Assert.False(string.IsNullOrEmpty(Text("TimeWinner/CyclistName")));
                p.Do("tap EndTourButton");
                Assert.True(p.UntilScene("MainMenu", 60f), p.Trouble());

                // The morale items the stage earned wait in the received-items modal; confirming adds them to the inventory.
                Assert.True(p.Until(() => GameHost.Active("ItemsReceived/MoraleItemCard(Clone)").Count > 0, 20f), p.Trouble());
                int shown = GameHost.Active("ItemsReceived/MoraleItemCard(Clone)/Quantity").Sum(g => int.Parse(Text(g).Substring(1)));
                Assert.Equal(0, MoraleItems(p));
                p.Do("tap MoraleItemsReceivedModal/confirmButton");
                Assert.True(p.Until(() => MoraleItems(p) == shown && !Play.IsActive("MoraleItemsReceivedModal")), p.Trouble());
                Assert.Equal(shown, (int)Profile(p)["properties"]["MoraleItemsReceived"]);

                // The server holds all five riders' statistics.
                JObject stats = (JObject)p.Server.Store.All("relation_elements").Single(e => (string)e["relation_type"] == "CyclistsStatistics")["properties"];
                Assert.Equal(5, stats.Count);

                // After a relaunch there is nothing more to receive, and each rider's statistics page shows the race.
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Wait(3f);
                Assert.False(Play.IsActive("MoraleItemsReceivedModal"));
                Assert.Equal(shown, MoraleItems(p));
                p.Do("call FENVALINScreenManager.ToTeam 1");
                p.Wait(1f);
                p.Tap("RidersTab");
                string card = "RiderCards/Cards/CyclistCard(Clone)/CardActionButton#";
                Assert.True(p.Until(() => GameHost.Pick(card + 5).Count > 0, 10f), p.Trouble());
                for (int i = 1; i <= 5; i++)
                {
                    Assert.Equal("tapped " + card + i, p.Do("tap " + card + i));
                    p.Tap("StatisticsPageButton");
                    Assert.Contains("Races: 1", Text("CompetitionsTable/CompetitionCell(Clone)/competitionNameLabel"));
                    Assert.False(Play.IsActive("StatisticsPage/NoData"), p.Trouble());
                    p.Tap("CyclistDetailModal/buttonClose");
                    Assert.True(p.Until(() => !Play.IsActive("CyclistDetailModal"), 10f), p.Trouble());
                }
            }
        }
    }
}
