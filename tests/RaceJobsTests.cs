using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Issue 11 jobs: the tutorial race of the first start and a career stage, raced in the Gameplay scene from the menu.</summary>
    [Collection("engine")]
    public class RaceJobsTests
    {
        static string Text(string name)
        {
            GameObject g = Play.Find(name);
            Component c = g == null ? null : g.GetComponents<Component>().FirstOrDefault(x => x.GetType().GetProperty("text") != null);
            return c == null ? null : (string)Host.SceneKit.Get(c, "text");
        }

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
                Assert.True(p.Until(() =>
                {
                    if (Play.IsActive("ActionDialog")) p.Do("call InGameNotificationController.ChooseAction 0");
                    else if (TutorialStepOverlay() != null) p.Do("tap " + TutorialStepOverlay());
                    finished |= GameplayController.Instance != null && GameplayController.Instance.Finished;
                    return EngineHost.ActiveScene == "MainMenu";
                }, 900f), "tutorial race did not end; " + p.Trouble());
                Assert.True(finished, "the race ended before every rider finished");

                // The menu tutorials go on: back on the stage screen, the objective tutorial runs (profile step 3).
                Assert.True(p.UntilActive("StageScreen", 20f), p.Trouble());
                Assert.Equal("3", (string)Profile(p)["properties"]["TUTORIAL_STEP"]);
            }
        }

        [Fact]
        public void CareerStageRacesToTheResultsAndThePodium()
        {
            using (Play p = Play.NewGame("Racers", 20f))
            {
                // A player past the tutorials (the last menu tutorial records step 7).
                Profile(p)["properties"]["TUTORIAL_STEP"] = "7";
                p.Server.Store.Save();
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                Assert.True(p.UntilActive("CareerStepButton", 30f), p.Trouble());

                // The season's first competition (one stage): its card, the stage screen, the team, the stage.
                Assert.Equal("tapped CareerStepButton", p.Do("tap CareerStepButton"));
                Assert.True(p.UntilActive("EntryButton", 10f), p.Trouble());
                p.Do("tap EntryButton");
                Assert.True(p.UntilActive("StageScreen", 10f), p.Trouble());
                p.Wait(1f);
                p.Do("tap NextButton");
                p.Wait(1f);
                p.Do("tap NextButton");
                p.Wait(1f);
                Assert.Equal("tapped PlayStageButton", p.Do("tap PlayStageButton"));
                StartRace(p);

                // The player's action on a rider: the possible actions are offered, one is chosen and carried out.
                Assert.True(p.UntilActive("CyclistBox", 10f), p.Trouble());
                p.Do("tap CyclistBox");
                Assert.True(p.UntilActive("ActionDialog", 5f), p.Trouble());
                string[] actions = Text("ActionDialog/ActionsLabel").Split('\n');
                Assert.True(actions.Length > 1, p.Trouble());
                p.Do("call InGameNotificationController.ChooseAction 1");
                Assert.False(Play.IsActive("ActionDialog"));

                // Pause stops the race clock; fast-forward is offered.
                p.Do("tap PauseButton");
                string timer = Text("LabelTimer");
                p.Wait(3f);
                Assert.Equal(timer, Text("LabelTimer"));
                p.Do("tap PauseButton");
                p.Do("tap FastForwardButton");

                // The finish: results with the player's riders and their places, the standings, the objectives.
                Assert.True(p.UntilActive("ResultPagePrefab(Clone)/Rider1", 600f), "race not finished; " + p.Trouble());
                Assert.True(int.Parse(Text("Rider1/pos")) >= 1);
                Assert.True(p.UntilActive("ContinueButton", 10f), p.Trouble());
                Assert.Equal("1", Text("RankingRow(Clone)/labelRanking"));

                // Last stage of the competition: the podium, then back to the menu.
                p.Do("tap ContinueButton");
                Assert.True(p.UntilActive("EndTourButton", 10f), p.Trouble());
                Assert.False(string.IsNullOrEmpty(Text("TimeWinner/CyclistName")));
                p.Do("tap EndTourButton");
                Assert.True(p.UntilScene("MainMenu", 60f), p.Trouble());
            }
        }
    }
}
