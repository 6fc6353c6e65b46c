// The Gameplay scene as the host builds it (the race controller, its prefabs and UI, the pre-race screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// A button listener set on a prefab, as the inspector's persistent listener is: the engine copies the target
    /// reference into each instance (listeners added in code are not copied), and Awake adds target.Method(Argument)
    /// to the instance's Button.
    /// </summary>
    public class PrefabClick : MonoBehaviour
    {
        public Component Target;
        public string Method;
        public string Argument;

        void Awake()
        {
            object[] args = string.IsNullOrEmpty(Argument) ? new object[0] : new object[] { Argument };
            MethodInfo m = Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.Public);
            if (args.Length > 0) args[0] = SceneKit.Convert(Argument, m.GetParameters()[0].ParameterType);
            GetComponent<Button>().onClick.AddListener(() =>
            {
                try
                {
                    m.Invoke(Target, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            });
        }
    }

    public static partial class Scenes
    {
        /// <summary>A Button inside a prefab whose instances run target.method (see PrefabClick).</summary>
        static Button RaceButton(GameObject buttonObject, Component target, string method, string argument = null)
        {
            Button button = buttonObject.AddComponent<Button>();
            if (target == null) return button;
            PrefabClick click = buttonObject.AddComponent<PrefabClick>();
            click.Target = target;
            click.Method = method;
            click.Argument = argument;
            return button;
        }

        /// <summary>
        /// Gameplay: the GameplayController with its rider prefab and UI prefab (cameras and gate prefabs are the engine's
        /// placeholders), the pre-race GameLoaderScreen (objectives, loader tutorial, start button, the weekly-event loader
        /// prefab), and the TutorialUI with one tappable overlay per in-race tutorial step.
        /// </summary>
        public static void BuildGameplay()
        {
            GameObject gameplay = Root("GameplayController");
            Component controller = Add(gameplay, "GameplayController");
            if (controller != null) EngineHost.LeaveNull(controller, "SceneLoader");
            Set(controller, "CyclistPrefab", CyclistPrefab());
            Set(controller, "GameplayUIPrefab", GameplayUIPrefab());

            // ScreenManager is abstract (its one concrete class is the menu's): the loader screen stands alone and builds
            // itself from its Update.
            GameObject canvas = Root("GameplayCanvas");
            Component loader = AddChild(canvas, "GameLoaderScreen", "GameLoaderScreen");
            if (loader != null)
            {
                GameObject l = loader.gameObject;
                Set(loader, "StartButton", OnClick(Child(l, "StartButton"), loader, "RedirectToGame"));
                Set(loader, "CanvasGroup", l.AddComponent<CanvasGroup>());
                SetList(loader, "ObjectivesList", Objectives(l, 3));
                Set(loader, "CompetitionThumb", ThumbView(l));
                Set(loader, "Tutorial", Tutorial(l, "LoaderTutorial", "TutorialLoadScreenController", "LOADER", 2));
                Set(loader, "WeeklyEventLoaderPrefab", WeeklyEventLoaderPrefab());
            }

            GameObject tutorialRoot = Root("TutorialUI");
            Component tutorial = Add(tutorialRoot, "TutorialUI");
            if (tutorial != null)
            {
                foreach (FieldInfo f in tutorial.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.FieldType.Name != "IngameTutorialStepUI") continue;
                    GameObject step = Child(tutorialRoot, f.Name, false);
                    Component stepUI = Add(step, "IngameTutorialStepUI");
                    OnClick(step, stepUI, "Tapped");
                    f.SetValue(tutorial, stepUI);
                }
            }
        }

        /// <summary>A prefab with the component typeName on its root.</summary>
        static Component PrefabWith(string name, string typeName)
        {
            return Add(EngineHost.CreatePrefab(name), typeName);
        }

        static GameObject PathChild(GameObject parent, string path)
        {
            GameObject go = parent;
            foreach (string part in path.Split('/'))
            {
                Transform t = go.transform.Find(part);
                go = t != null ? t.gameObject : Child(go, part);
            }
            return go;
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
            GameObject main = PathChild(c, "Animation/Main");
            Add(main, "CyclistAnimationMain");
            main.AddComponent<MeshRenderer>();
            GameObject jersey = PathChild(c, "Animation/Jersey");
            Add(jersey, "CyclistAnimationJersey");
            jersey.AddComponent<MeshRenderer>();
            PathChild(c, "Animation/Outline").AddComponent<Animator>();
            PathChild(c, "Shadow/Sprite").AddComponent<SpriteRenderer>();
            PathChild(c, "EffortIndicator/Sprite").AddComponent<SpriteRenderer>();
            PathChild(c, "TrailsConteiner").AddComponent<Animation>();
            for (int i = 0; i < 3; i++) PathChild(c, "TrailsConteiner/Trail/Sprite" + i).AddComponent<SpriteRenderer>();
            PathChild(c, "NameLabelsParent/NameLabel").AddComponent<TextMesh>();
            PathChild(c, "NameLabelsParent/NameShadowLabel").AddComponent<TextMesh>();
            GameObject selection = PathChild(c, "SelectionIndicator/Sprite");
            selection.AddComponent<SpriteRenderer>();
            selection.AddComponent<Animation>();
            GameObject points = PathChild(c, "PointsAquiredAnimation");
            Add(points, "CyclistPointsAquiredAnimation");
            points.SetActive(false); // shown by its Show when the rider scores at a gate
            PathChild(c, "MoraleParticles").AddComponent<ParticleSystem>();
            PathChild(c, "EnergySpendingParticleAnimation").AddComponent<ParticleSystem>();
            return prefab;
        }

        /// <summary>GameplayUI and the four prefabs its Awake instantiates (top/middle bars, bottom bar, results, podium).</summary>
        static GameObject GameplayUIPrefab()
        {
            Component ui = PrefabWith("GameplayUIPrefab", "GameplayUI");
            if (ui == null) return null;
            Set(ui, "MainGameplayUIPrefab", MainUIPrefab());
            Set(ui, "BottomGameplayUIPrefab", BottomUIPrefab());
            Set(ui, "GameplayResultsPrefab", ResultsPrefab());
            Set(ui, "GameplayPodiumPrefab", PodiumPrefab());
            return ui.gameObject;
        }

        /// <summary>
        /// Children "UIController" (the top bar: one card per player rider, the action dialog whose lines are chosen with
        /// ChooseAction) and "MiddleUIController" (the notification bubbles, placeholders with their buttons).
        /// </summary>
        static GameObject MainUIPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("MainGameplayUIPrefab");
            GameObject top = Child(prefab, "UIController");
            Component topUI = Add(top, "InGameTopUIController");
            Set(topUI, "InGameNotificationController", AddChild(top, "ActionDialog", "InGameNotificationController"));
            Set(topUI, "CyclistCardsContainer", Child(top, "CyclistCards").transform);
            Component card = PrefabWith("CyclistCardPrefab", "InGameCardController");
            if (card != null)
            {
                RaceButton(Child(card.gameObject, "CyclistBox"), card, "ToggleOpening");
                Set(card, "ButtonFocus", RaceButton(Child(card.gameObject, "FocusButton"), null, null));
            }
            Set(topUI, "CyclistCardPrefab", card != null ? card.gameObject : null);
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
            Set(bottom, "RectPauseButton", RaceButton(Child(b, "PauseButton"), bottom, "TogglePause").transform);
            GameObject fastForward = RaceButton(Child(b, "FastForwardButton"), bottom, "ToogleFastForwarding").gameObject;
            Set(bottom, "FastForwardingLabel", Child(fastForward, "FastForwardingLabel").AddComponent<TMPro.TextMeshProUGUI>());
            Set(bottom, "ButtonLeave", Child(b, "ButtonLeave").AddComponent<Button>());

            Component group = PrefabWith("PrefabPeloton", "InGameGroupUIController");
            if (group != null) Set(group, "Button", group.gameObject.AddComponent<Button>());
            Set(bottom, "PrefabPeloton", group != null ? group.gameObject : null);

            Component pin = PrefabWith("PrefabPin", "TopologyPinController");
            List<Color> colors = new List<Color>();
            for (int i = 0; i < 9; i++) colors.Add(Color.white);
            SetList(pin, "Colors", colors);
            Set(bottom, "PrefabPin", pin != null ? pin.gameObject : null);

            Component objective = PrefabWith("InGameObjectivePrefab", "InGameObjectives");
            Set(bottom, "InGameObjectivePrefab", objective != null ? objective.gameObject : null);
            return prefab;
        }

        /// <summary>count objective rows (SingleObjectiveController) under parent.</summary>
        static List<Component> Objectives(GameObject parent, int count)
        {
            List<Component> list = new List<Component>();
            for (int i = 0; i < count; i++) list.Add(AddChild(parent, "Objective" + (i + 1), "SingleObjectiveController"));
            return list;
        }

        /// <summary>A CompetitionThumbView with one icon per stage subtype (its list is indexed by the subtype).</summary>
        static Component ThumbView(GameObject parent)
        {
            Component thumb = AddChild(parent, "CompetitionThumb", "CompetitionThumbView");
            if (thumb == null) return null;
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
        /// A tutorial panel (a TutorialMainScreenController subclass) with one step of `animators` animated panels,
        /// started inactive as the scene holds it.
        /// </summary>
        static Component Tutorial(GameObject parent, string name, string typeName, string label, int animators)
        {
            Component tutorial = AddChild(parent, name, typeName, false);
            if (tutorial == null) return null;
            Set(tutorial, "Label", label);
            Set(tutorial, "MainAnimator", tutorial.gameObject.AddComponent<Animator>());
            Type stepType = FindType("TutorialMainScreenController").GetNestedType("TutorialStep");
            object step = Activator.CreateInstance(stepType);
            List<Animator> panels = new List<Animator>();
            for (int i = 0; i < animators; i++)
            {
                GameObject panel = Child(tutorial.gameObject, name + "Panel" + (i + 1), false);
                OnClick(panel, tutorial, "Next");
                panels.Add(panel.AddComponent<Animator>());
            }
            Set(step, "ListAnimatorSteps", panels);
            Set(step, "MainAnimationTrigger", "Show");
            IList steps = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(stepType));
            steps.Add(step);
            Set(tutorial, "ListTutorialSteps", steps);
            return tutorial;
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
            if (filler == null) return prefab;
            GameObject rows = Child(table, "MatchmakingRows");
            Set(filler, "matchMakingContainer", rows.AddComponent<ScrollRect>());
            SetList(filler, "matchMakingElements", new[] { AddChild(rows, "PlayerRow", "MatchmakingElement") });
            Set(filler, "StartButton", RaceButton(Child(table, "StartButton"), filler, "RedirectToGame"));
            return prefab;
        }

        /// <summary>The standings (RankingController): five tabs (time, mountain, sprint, additional, team), the team-only toggle, its row prefab.</summary>
        static GameObject RankingPrefab(string name)
        {
            Component ranking = PrefabWith(name, "RankingController");
            if (ranking == null) return null;
            GameObject r = ranking.gameObject;
            List<Component> tabs = new List<Component>();
            foreach (string tab in new[] { "TimeTab", "MountainTab", "SprintTab", "AdditionalTab", "TeamTab" })
            {
                GameObject t = Child(r, tab);
                Component c = Add(t, "TeamButtonsTabs");
                Set(c, "button", t.AddComponent<Button>());
                tabs.Add(c);
            }
            SetList(ranking, "FiltersButtonList", tabs);
            GameObject teamOnly = Child(r, "TeamOnlyButton");
            Component teamButton = Add(teamOnly, "TwoStatesButton");
            Set(teamButton, "button", teamOnly.AddComponent<Button>());
            Set(ranking, "TeamButton", teamButton);
            Set(ranking, "DetailList", Child(r, "Rows").transform);
            Component row = PrefabWith("RankingRow", "RankingDetailContainer");
            Set(ranking, "DetailPrefab", row != null ? row.gameObject : null);
            return r;
        }

        /// <summary>
        /// ResultScreen: its pages (results with five rider rows and three objectives; standings) in the dragged panel, the
        /// page buttons and ContinueButton to confirmCallback.
        /// </summary>
        static GameObject ResultsPrefab()
        {
            Component screen = PrefabWith("GameplayResultsPrefab", "ResultScreen");
            if (screen == null) return null;
            GameObject s = screen.gameObject;
            Set(screen, "ContinueButton", RaceButton(Child(s, "ContinueButton"), screen, "confirmCallback"));
            Set(screen, "ButtonRanking", Child(s, "ButtonRanking").AddComponent<Button>());
            Set(screen, "ButtonResult", Child(s, "ButtonResult").AddComponent<Button>());
            Set(screen, "RankingPrefab", RankingPrefab("RankingPagePrefab"));

            Component result = PrefabWith("ResultPagePrefab", "ResultController");
            if (result != null)
            {
                List<Component> rows = new List<Component>();
                for (int i = 0; i < 5; i++) rows.Add(AddChild(result.gameObject, "Rider" + (i + 1), "DetailResultController"));
                SetList(result, "DetailList", rows);
                GameObject objectives = Child(result.gameObject, "Objectives");
                Set(result, "ObjectivesTopParent", objectives);
                SetList(result, "ObjectivesList", Objectives(objectives, 3));
                Set(screen, "ResultPrefab", result.gameObject);
            }
            return s;
        }

        /// <summary>PodiumScreen: the five podium slots (time, sprint, mountain, additional, team), the standings button and EndTour.</summary>
        static GameObject PodiumPrefab()
        {
            Component screen = PrefabWith("GameplayPodiumPrefab", "PodiumScreen");
            if (screen == null) return null;
            GameObject s = screen.gameObject;
            Component podium = AddChild(s, "Podium", "PodiumController");
            List<Component> slots = new List<Component>();
            foreach (string slot in new[] { "TimeWinner", "SprintWinner", "MountainWinner", "AdditionalWinner", "BestTeam" })
            {
                slots.Add(AddChild(podium.gameObject, slot, "CyclistPodiumController"));
            }
            SetList(podium, "CyclistsPodiumController", slots);
            Set(screen, "PodiumController", podium);
            RaceButton(Child(s, "EndTourButton"), screen, "EndTour");
            RaceButton(Child(s, "ShowRankingButton"), screen, "ShowRanking");
            GameObject container = Child(s, "RankingContainer", false);
            RaceButton(Child(container, "CloseRankingButton"), screen, "CloseRanking");
            Set(screen, "RankingContainer", container.transform);
            Set(screen, "RankingContainerParent", container.transform);
            Set(screen, "RankingPrefab", RankingPrefab("PodiumRankingPrefab"));
            return s;
        }
    }
}
