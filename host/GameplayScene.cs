// The Gameplay scene as the host builds it (the race controller, its prefabs and UI, the pre-race screen).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Gameplay: the GameplayController with its rider prefab and UI prefab (cameras and gate prefabs are the engine's
        /// placeholders), the pre-race GameLoaderScreen (objectives, loader tutorial, start button, the weekly-event loader
        /// prefab), and the TutorialUI with one tappable overlay per in-race tutorial step.
        /// </summary>
        public static void BuildGameplay()
        {
            GameObject gameplay = Root("GameplayController");
            Component controller = Add(gameplay, "GameplayController");
            EngineHost.LeaveNull(controller, "SceneLoader");
            Set(controller, "CyclistPrefab", CyclistPrefab());
            Set(controller, "GameplayUIPrefab", GameplayUIPrefab());

            // ScreenManager is abstract (its one concrete class is the menu's): the loader screen stands alone and builds
            // itself from its Update.
            GameObject canvas = Root("GameplayCanvas");
            Component loader = AddChild(canvas, "GameLoaderScreen", "GameLoaderScreen");
            GameObject l = loader.gameObject;
            Set(loader, "StartButton", OnClick(Child(l, "StartButton"), loader, "RedirectToGame"));
            Set(loader, "CanvasGroup", l.AddComponent<CanvasGroup>());
            SetList(loader, "ObjectivesList", Several(l, "Objective", "SingleObjectiveController", 3));
            Set(loader, "CompetitionThumb", ThumbView(l));
            Set(loader, "Tutorial", NextStepTutorial(l, "LoaderTutorial", "TutorialLoadScreenController", "LOADER", null, "Panel", 2));
            Set(loader, "WeeklyEventLoaderPrefab", WeeklyEventLoaderPrefab());

            GameObject tutorialRoot = Root("TutorialUI");
            Component tutorial = Add(tutorialRoot, "TutorialUI");
            foreach (FieldInfo f in tutorial.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType.Name != "IngameTutorialStepUI") continue;
                GameObject step = Child(tutorialRoot, f.Name, false);
                Component stepUI = Add(step, "IngameTutorialStepUI");
                OnClick(step, stepUI, "Tapped");
                f.SetValue(tutorial, stepUI);
            }
        }

        /// <summary>
        /// The rider: CyclistAnimationHandler finds its parts by name under "Container" (LWF body and jersey layers with
        /// their renderers, outline animator, shadow, effort and trail sprites, name labels, selection mark, points
        /// animation and particles); the game adds CyclistPlayer/CyclistNPC itself.
        /// </summary>
        static GameObject CyclistPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("CyclistPrefab");
            GameObject c = Child(prefab, "Container");
            GameObject main = ChildAt(c, "Animation/Main");
            Add(main, "CyclistAnimationMain");
            main.AddComponent<MeshRenderer>();
            GameObject jersey = ChildAt(c, "Animation/Jersey");
            Add(jersey, "CyclistAnimationJersey");
            jersey.AddComponent<MeshRenderer>();
            ChildAt(c, "Animation/Outline").AddComponent<Animator>();
            ChildAt(c, "Shadow/Sprite").AddComponent<SpriteRenderer>();
            ChildAt(c, "EffortIndicator/Sprite").AddComponent<SpriteRenderer>();
            ChildAt(c, "TrailsConteiner").AddComponent<Animation>();
            for (int i = 0; i < 3; i++) ChildAt(c, "TrailsConteiner/Trail/Sprite" + i).AddComponent<SpriteRenderer>();
            ChildAt(c, "NameLabelsParent/NameLabel").AddComponent<TextMesh>();
            ChildAt(c, "NameLabelsParent/NameShadowLabel").AddComponent<TextMesh>();
            GameObject selection = ChildAt(c, "SelectionIndicator/Sprite");
            selection.AddComponent<SpriteRenderer>();
            selection.AddComponent<Animation>();
            GameObject points = ChildAt(c, "PointsAquiredAnimation");
            Add(points, "CyclistPointsAquiredAnimation");
            points.SetActive(false); // shown by its Show when the rider scores at a gate
            ChildAt(c, "MoraleParticles").AddComponent<ParticleSystem>();
            ChildAt(c, "EnergySpendingParticleAnimation").AddComponent<ParticleSystem>();
            return prefab;
        }

        /// <summary>GameplayUI and the four prefabs its Awake instantiates (top/middle bars, bottom bar, results, podium).</summary>
        static GameObject GameplayUIPrefab()
        {
            Component ui = PrefabWith("GameplayUIPrefab", "GameplayUI");
            Set(ui, "MainGameplayUIPrefab", MainUIPrefab());
            Set(ui, "BottomGameplayUIPrefab", BottomUIPrefab());
            Set(ui, "GameplayResultsPrefab", ResultsPrefab());
            Set(ui, "GameplayPodiumPrefab", PodiumPrefab());
            return ui.gameObject;
        }

        /// <summary>
        /// Children "UIController" (the top bar: one card per player rider, with its morale booster button and the booster's
        /// first-use hint, a tap on either going on with the race; the action dialog whose lines are chosen with ChooseAction)
        /// and "MiddleUIController" (the notification bubbles, placeholders with their buttons).
        /// </summary>
        static GameObject MainUIPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("MainGameplayUIPrefab");
            GameObject top = Child(prefab, "UIController");
            Component topUI = Add(top, "InGameTopUIController");
            Set(topUI, "InGameNotificationController", AddChild(top, "ActionDialog", "InGameNotificationController"));
            Set(topUI, "CyclistCardsContainer", Child(top, "CyclistCards").transform);
            Component card = PrefabWith("CyclistCardPrefab", "InGameCardController");
            PrefabOnClick(Child(card.gameObject, "CyclistBox"), card, "ToggleOpening");
            Set(card, "ButtonFocus", AddChild<Button>(card.gameObject, "FocusButton"));
            Set(card, "useMoraleButton", PrefabOnClick(Child(card.gameObject, "useMoraleButton", false), card, "UseMoraleClicked"));
            GameObject hint = Child(card.gameObject, "MoraleUsedFirstTimePopupParent", false);
            PrefabOnClick(hint, card, "MoraleFirstTimePossiblePopupTapped");
            Set(card, "MoraleUsedFirstTimePopupParent", hint);
            Set(topUI, "CyclistCardPrefab", card.gameObject);
            Add(Child(prefab, "MiddleUIController"), "InGameMiddleUIController");
            return prefab;
        }

        /// <summary>
        /// Child "BottomUIController": pause and fast-forward buttons to TogglePause/ToogleFastForwarding (the leave, music
        /// and sound buttons are wired by its Awake), the group marker, gate pin and objective prefabs.
        /// </summary>
        static GameObject BottomUIPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("BottomGameplayUIPrefab");
            GameObject b = Child(prefab, "BottomUIController");
            Component bottom = Add(b, "InGameBottomUIController");
            Set(bottom, "RectPauseButton", PrefabOnClick(Child(b, "PauseButton"), bottom, "TogglePause").transform);
            GameObject fastForward = PrefabOnClick(Child(b, "FastForwardButton"), bottom, "ToogleFastForwarding").gameObject;
            Set(bottom, "FastForwardingLabel", Label(fastForward, "FastForwardingLabel"));
            Set(bottom, "ButtonLeave", AddChild<Button>(b, "ButtonLeave"));

            Component group = PrefabWith("PrefabPeloton", "InGameGroupUIController");
            Set(group, "Button", group.gameObject.AddComponent<Button>());
            Set(bottom, "PrefabPeloton", group.gameObject);

            Component pin = PrefabWith("PrefabPin", "TopologyPinController");
            SetList(pin, "Colors", Enumerable.Repeat(Color.white, 9));
            Set(bottom, "PrefabPin", pin.gameObject);

            Component objective = PrefabWith("InGameObjectivePrefab", "InGameObjectives");
            Set(bottom, "InGameObjectivePrefab", objective.gameObject);
            return prefab;
        }

        /// <summary>A CompetitionThumbView with one icon per stage subtype (its list is indexed by the subtype).</summary>
        static Component ThumbView(GameObject parent)
        {
            Component thumb = AddChild(parent, "CompetitionThumb", "CompetitionThumbView");
            Set(thumb, "type", "NORMAL_FLAT");
            List<GameObject> icons = new List<GameObject>();
            foreach (string name in new[] { "Flat", "Bumpy", "Mountain", "Cobblestone", "TimeTrial", "TeamTimeTrial" })
            {
                icons.Add(Child(thumb.gameObject, "Icon" + name, false));
            }
            SetList(thumb, "iconList", icons);
            return thumb;
        }

        /// <summary>
        /// The hot-seat pre-race list: a root whose child "MatchmakingTable" holds the MatchmakingTableFiller with the
        /// player's row (the template of the opponents' rows) and the start button to RedirectToGame.
        /// </summary>
        static GameObject WeeklyEventLoaderPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("WeeklyEventLoaderPrefab");
            GameObject table = Child(prefab, "MatchmakingTable");
            Component filler = Add(table, "MatchmakingTableFiller");
            GameObject rows = Child(table, "MatchmakingRows");
            Set(filler, "matchMakingContainer", rows.AddComponent<ScrollRect>());
            SetList(filler, "matchMakingElements", new[] { AddChild(rows, "PlayerRow", "MatchmakingElement") });
            Set(filler, "StartButton", PrefabOnClick(Child(table, "StartButton"), filler, "RedirectToGame"));
            return prefab;
        }

        /// <summary>The standings (RankingController): five tabs (time, mountain, sprint, additional, team), the team-only toggle, its row prefab.</summary>
        static GameObject RankingPrefab(string name)
        {
            Component ranking = PrefabWith(name, "RankingController");
            GameObject r = ranking.gameObject;
            SetList(ranking, "FiltersButtonList", new[] { "TimeTab", "MountainTab", "SprintTab", "AdditionalTab", "TeamTab" }.Select(tab => Tab(r, tab, "TeamButtonsTabs")).ToList());
            Set(ranking, "TeamButton", Tab(r, "TeamOnlyButton", "TwoStatesButton"));
            Set(ranking, "DetailList", Child(r, "Rows").transform);
            Component row = PrefabWith("RankingRow", "RankingDetailContainer");
            Set(ranking, "DetailPrefab", row.gameObject);
            return r;
        }

        /// <summary>
        /// ResultScreen: its pages (results with five rider rows and three objectives; standings) in the dragged panel, the
        /// page buttons and ContinueButton to confirmCallback.
        /// </summary>
        static GameObject ResultsPrefab()
        {
            Component screen = PrefabWith("GameplayResultsPrefab", "ResultScreen");
            GameObject s = screen.gameObject;
            Set(screen, "ContinueButton", PrefabOnClick(Child(s, "ContinueButton"), screen, "confirmCallback"));
            Set(screen, "ButtonRanking", AddChild<Button>(s, "ButtonRanking"));
            Set(screen, "ButtonResult", AddChild<Button>(s, "ButtonResult"));
            Set(screen, "RankingPrefab", RankingPrefab("RankingPagePrefab"));

            Component result = PrefabWith("ResultPagePrefab", "ResultController");
            SetList(result, "DetailList", Several(result.gameObject, "Rider", "DetailResultController", 5));
            GameObject objectives = Child(result.gameObject, "Objectives");
            Set(result, "ObjectivesTopParent", objectives);
            SetList(result, "ObjectivesList", Several(objectives, "Objective", "SingleObjectiveController", 3));
            Set(screen, "ResultPrefab", result.gameObject);
            return s;
        }

        /// <summary>PodiumScreen: the five podium slots (time, sprint, mountain, additional, team), the standings button and EndTour.</summary>
        static GameObject PodiumPrefab()
        {
            Component screen = PrefabWith("GameplayPodiumPrefab", "PodiumScreen");
            GameObject s = screen.gameObject;
            Component podium = AddChild(s, "Podium", "PodiumController");
            List<Component> slots = new List<Component>();
            foreach (string slot in new[] { "TimeWinner", "SprintWinner", "MountainWinner", "AdditionalWinner", "BestTeam" })
            {
                slots.Add(AddChild(podium.gameObject, slot, "CyclistPodiumController"));
            }
            SetList(podium, "CyclistsPodiumController", slots);
            Set(screen, "PodiumController", podium);
            PrefabOnClick(Child(s, "EndTourButton"), screen, "EndTour");
            PrefabOnClick(Child(s, "ShowRankingButton"), screen, "ShowRanking");
            GameObject container = Child(s, "RankingContainer", false);
            PrefabOnClick(Child(container, "CloseRankingButton"), screen, "CloseRanking");
            Set(screen, "RankingContainer", container.transform);
            Set(screen, "RankingContainerParent", container.transform);
            Set(screen, "RankingPrefab", RankingPrefab("PodiumRankingPrefab"));
            return s;
        }
    }
}
