// The host's scene registry: for each scene of the game, the root objects with their components and inspector values, as
// the game's code shows the scene files held them. Game classes are looked up by name; references left unset here get
// the engine's placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Registers every scene with the engine; the SDK controller gets the backend address and application id.</summary>
        public static void Register(string backend, string applicationId)
        {
            EngineHost.Scenes["StartScene"] = () => BuildStartScene(backend, applicationId);
            EngineHost.Scenes["Load"] = BuildLoad;
            EngineHost.Scenes["Login"] = BuildLogin;
            EngineHost.Scenes["MainMenu"] = BuildMainMenu;
            EngineHost.Scenes["Gameplay"] = BuildGameplay;
        }

        /// <summary>A root BelviniaBundleSceneLoader that loads levelName from bundle (roots only can outlive their scene).</summary>
        static Component SceneLoader(string name, string bundle, string levelName)
        {
            Component loader = Add(Root(name), "FenvaLin.ResourcesManagement.Loading.BelviniaBundleSceneLoader");
            Set(loader, "sceneAssetBundle", bundle);
            Set(loader, "levelName", levelName);
            Set(loader, "isAdditive", false);
            Set(loader, "runAtStart", false);
            Set(loader, "autoDestroy", true);
            return loader;
        }

        /// <summary>A loading step of the start loader, on its own child object.</summary>
        static Component Step(GameObject parent, string typeName, string processName, string descriptionId)
        {
            Component step = AddChild(parent, processName, "FenvaLin.Loaders.Behaviours." + typeName);
            Set(step, "LoadingProcessName", processName);
            Set(step, "DisplayableDescriptionLocalizationID", descriptionId);
            return step;
        }

        /// <summary>A FilesLoading step whose group downloader (on the same object) runs the given downloaders at once.</summary>
        static Component FilesStep(GameObject parent, string processName, string descriptionId, params Component[] downloaders)
        {
            Component step = Step(parent, "FilesLoading", processName, descriptionId);
            Component group = Add(step.gameObject, "FenvaLin.ResourcesManagement.Loading.BelviniaFileGroupDownloader");
            Set(group, "downloadAtStart", false);
            SetList(group, "downloaders", downloaders);
            foreach (Component d in downloaders)
            {
                d.transform.SetParent(step.transform, false);
            }
            Set(step, "groupDownloader", group);
            return step;
        }

        static Component Downloader(string typeName, string name, params string[] files)
        {
            Component d = Add(new GameObject(name), "FenvaLin.ResourcesManagement.Loading." + typeName);
            Set(d, "downloadAtStart", false);
            SetList(d, "filesToLoad", files);
            return d;
        }

        /// <summary>
        /// StartScene: the SDK controller, the start loader with its steps in the order their dependencies force (version file,
        /// platform manifest, start-files sheet, then sheets/AI networks/bundles at once, static data, account, items, player,
        /// career, challenges, bundle data), and the two scene loaders (Login and MainMenu).
        /// </summary>
        public static void BuildStartScene(string backend, string applicationId)
        {
            Component sdk = Add(Root("BelviniaController"), "FenvaLin.Services.BelviniaController");
            Set(sdk, "BaseUri", backend);
            Set(sdk, "ApplicationID", applicationId);
            Set(sdk, "IsLogEnabled", false);
            Set(sdk, "IsLogPersisted", false);

            GameObject canvas = Root("StartCanvas");
            Component loader = Add(canvas, "FenvaLin.Loaders.StartSceneLoader");
            Set(loader, "beginLoadingAtStart", true);
            Child(canvas, "ServerErrorPopup", false);
            Child(canvas, "NoInternetPopup", false);
            Set(loader, "ServerErrorPopup", canvas.transform.Find("ServerErrorPopup").gameObject);
            Set(loader, "NoInternetPopup", canvas.transform.Find("NoInternetPopup").gameObject);

            GameObject steps = Root("LoadingSteps");
            Component sheets = Downloader("BelviniaSheetDownloader", "SheetDownloader");
            Component encog = Downloader("BelviniaEncogDownloader", "EncogDownloader");
            Component bundles = Downloader("BelviniaBundleDownloader", "BundleDownloader");
            EngineHost.LeaveNull(bundles, "Loader");
            Component startFiles = Downloader("BelviniaStartFilesSheetDownloader", "StartFilesDownloader", "fenvalin2016_start_files");
            Set(startFiles, "StaticDataDownloader", sheets);
            Set(startFiles, "EncogDataDownloader", encog);
            Set(startFiles, "AssetBundleDownloader", bundles);

            List<Component> list = new List<Component>
            {
                FilesStep(steps, "FilesVersion", "ID_LOADING_STEP_FILES_VERSION",
                    Downloader("BelviniaFileVersionCheckFileDownloader", "VersionDownloader", "FilesVersionNumber")),
                FilesStep(steps, "PlatformManifest", "ID_LOADING_STEP_MANIFEST",
                    Downloader("BelviniaPlatformManifestDownloader", "ManifestDownloader")),
                FilesStep(steps, "StartFiles", "ID_LOADING_STEP_START_FILES", startFiles),
                FilesStep(steps, "Files", "ID_LOADING_STEP_ASSET_BUNDLES", sheets, encog, bundles),
                Step(steps, "StaticDataLoading", "StaticData", "ID_LOADING_STEP_STATIC_DATA"),
                Step(steps, "AccountLoading", "Account", "ID_LOADING_STEP_ACCOUNT"),
                Step(steps, "ItemDatabaseLoading", "ItemDatabase", "ID_LOADING_STEP_ITEMS"),
                Step(steps, "PlayerLoading", "Player", "ID_LOADING_STEP_PLAYER"),
                Step(steps, "CareerLoading", "Career", "ID_LOADING_STEP_CAREER"),
                Step(steps, "ChallengesLoading", "Challenges", "ID_LOADING_STEP_CHALLENGES"),
                Step(steps, "AdditionalStaticDataFromBundlesLoading", "AdditionalStaticData", "ID_LOADING_STEP_LAUNCHING"),
            };
            SetList(loader, "loadingBehaviours", list);
            Set(loader, "loginSceneLoader", SceneLoader("LoginSceneLoader", "login-scene", "Login"));
            Set(loader, "mainMenuSceneLoader", SceneLoader("MainMenuSceneLoader", "menu-scene", "MainMenu"));
        }

        /// <summary>Load: the SceneRedirector, whose scene loader loads the target scene from its bundle.</summary>
        public static void BuildLoad()
        {
            Component redirector = Add(Root("SceneRedirector"), "SceneRedirector");
            Component loader = SceneLoader("SceneLoader", "", "");
            Set(redirector, "SceneLoader", loader);
        }

        /// <summary>A ModalManager holding one inactive modal object per name (class by name; "AbstractModalController" for plain ones).</summary>
        static Component Modals(params string[] nameAndClass)
        {
            GameObject root = Root("ModalManager");
            Component manager = Add(root, "ModalManager");
            List<string> names = new List<string>();
            List<Component> modals = new List<Component>();
            for (int i = 0; i < nameAndClass.Length; i += 2)
            {
                Component modal = AddChild(root, nameAndClass[i], nameAndClass[i + 1], false);
                names.Add(nameAndClass[i]);
                modals.Add(modal);
            }
            SetList(manager, "modalNames", names);
            SetList(manager, "modals", modals);
            return manager;
        }

        /// <summary>The scene's ModalManager root object (the last one made), or null.</summary>
        static GameObject ModalManagerRoot()
        {
            return EngineHost.AllGameObjects().LastOrDefault(g => g.name == "ModalManager" && g.transform.parent == null);
        }

        /// <summary>The (inactive) modal object named name under the scene's ModalManager, or null.</summary>
        static Component FindModal(string name, string typeName)
        {
            GameObject root = ModalManagerRoot();
            Transform t = root == null ? null : root.transform.Find(name);
            return t == null ? null : ComponentOf(t.gameObject, typeName);
        }

        /// <summary>
        /// The modal named name (made and added to the ModalManager when the list lacks it), active so that it wakes with the
        /// scene and hides itself when it starts, as AbstractModalController expects.
        /// </summary>
        static Component ActiveModal(string name, string typeName)
        {
            GameObject root = ModalManagerRoot();
            if (root == null) return null;
            Transform t = root.transform.Find(name);
            Component modal = t != null ? ComponentOf(t.gameObject, typeName) : AddChild(root, name, typeName);
            if (t == null)
            {
                Component manager = ComponentOf(root, "ModalManager");
                ((IList)Get(manager, "modalNames")).Add(name);
                ((IList)Get(manager, "modals")).Add(modal);
            }
            if (modal != null) modal.gameObject.SetActive(true);
            return modal;
        }

        /// <summary>The modal's "confirmButton" and "buttonClose" (when closeMethod is given) wired to its methods, unless already set.</summary>
        static void ModalButtons(Component modal, string confirmMethod, string closeMethod)
        {
            if (modal == null) return;
            if (Get(modal, "confirmButton") == null) Set(modal, "confirmButton", OnClick(Child(modal.gameObject, "confirmButton"), modal, confirmMethod));
            if (Get(modal, "buttonClose") == null && closeMethod != null) Set(modal, "buttonClose", OnClick(Child(modal.gameObject, "buttonClose"), modal, closeMethod));
        }

        /// <summary>
        /// The buttons every modal of the scene's ModalManager has, as the modal prefabs hold them: a "confirmButton" running
        /// onConfirm and a "buttonClose" running Close, each made only where the scene's own wiring set none (run last).
        /// </summary>
        static void WireModalButtons()
        {
            Type baseType = FindType("AbstractModalController");
            Component manager = ComponentOf(ModalManagerRoot(), "ModalManager");
            if (manager == null || baseType == null) return;
            // The morale popups' buttons run their own Custom* methods (wired with the morale screens).
            string[] own = { "MoraleItemBuyConfirmationPopup", "MoraleItemsReceivedModal" };
            foreach (Component modal in ((IEnumerable)Get(manager, "modals")).OfType<Component>().Where(m => baseType.IsInstanceOfType(m) && !own.Contains(m.name)))
            {
                ModalButtons(modal, "onConfirm", "Close");
            }
        }

        /// <summary>Children name1..nameN of parent, each carrying typeName.</summary>
        static List<Component> Several(GameObject parent, string name, string typeName, int count)
        {
            List<Component> list = new List<Component>();
            for (int i = 1; i <= count; i++) list.Add(AddChild(parent, name + i, typeName));
            return list;
        }

        /// <summary>A child carrying a Button and the switch typeName (TwoStatesButton, TeamButtonsTabs, SliderButton) whose button it is.</summary>
        static Component Tab(GameObject parent, string name, string typeName)
        {
            GameObject go = Child(parent, name);
            Component tab = Add(go, typeName);
            Set(tab, "button", go.AddComponent<Button>());
            return tab;
        }

        /// <summary>A tutorial panel (inactive, as the scenes hold them) with its label, its screen (when given) and main animator.</summary>
        static Component TutorialPanel(GameObject parent, string name, string typeName, string label, Component screen)
        {
            Component tutorial = AddChild(parent, name, typeName, false);
            Set(tutorial, "Label", label);
            if (screen != null) Set(tutorial, "Screen", screen);
            Set(tutorial, "MainAnimator", tutorial.gameObject.AddComponent<Animator>());
            return tutorial;
        }

        /// <summary>A TutorialStep (of TutorialMainScreenController) that plays "Show" and the given animators.</summary>
        static object TutorialStep(IEnumerable<Animator> animators)
        {
            object step = Activator.CreateInstance(FindType("TutorialMainScreenController").GetNestedType("TutorialStep"));
            Set(step, "MainAnimationTrigger", "Show");
            SetList(step, "ListAnimatorSteps", animators);
            return step;
        }

        /// <summary>
        /// A tutorial panel with one step of count animated panels (name + panelSuffix + 1..count, inactive), a tap on each
        /// running the tutorial's Next.
        /// </summary>
        static Component NextStepTutorial(GameObject parent, string name, string typeName, string label, Component screen, string panelSuffix, int count)
        {
            Component tutorial = TutorialPanel(parent, name, typeName, label, screen);
            List<Animator> panels
 = new List<Animator>();
            for (int i = 1; i <= count; i++)
            {
                GameObject panel = OnClick(Child(tutorial.gameObject, name + panelSuffix + i, false), tutorial, "Next").gameObject;
                panels.Add(panel.AddComponent<Animator>());
            }
            SetList(tutorial, "ListTutorialSteps", new[] { TutorialStep(panels) });
            return tutorial;
        }

        /// <summary>
        /// Login: the LoginScreen with its team-name screen (name field, confirm button, ticks), the social screen, the loading
        /// mark and the two popups, their buttons wired to the screen's public methods; its loader opens MainMenu; the modals it uses.
        /// </summary>
        public static void BuildLogin()
        {
            GameObject canvas = Root("LoginCanvas");
            Component login = Add(canvas, "LoginScreen");

            GameObject teamName = Child(canvas, "TeamNameScreen");
            GameObject input = Child(teamName, "InputField");
            OnEndEdit(input, login, "ValidateTeamName");
            Text inputText = AddChild<Text>(input, "InputFieldText");
            Button confirm = OnClick(Child(teamName, "ConfirmButton"), login, "GoToFacebookScreen");
            OnClick(Child(teamName, "FacebookLoginButton"), login, "OnFBConnectClick");
            GameObject greenTick = Child(teamName, "GreenTick", false);
            GameObject redTick = Child(teamName, "RedTick", false);

            GameObject facebook = Child(canvas, "FacebookScreen", false);
            OnClick(Child(facebook, "FacebookConnectButton"), login, "OnFBConnectClick");
            OnClick(Child(facebook, "ContinueButton"), login, "OnContinueClick");

            GameObject loading = Child(canvas, "Loading", false);
            GameObject merge = Child(canvas, "MergePopup", false);
            OnClick(Child(merge, "MergeYesButton"), login, "OnMergeAccounts", true);
            OnClick(Child(merge, "MergeNoButton"), login, "OnMergeAccounts", false);
            GameObject noAccount = Child(canvas, "NoAccountPopup", false);
            OnClick(Child(noAccount, "NoAccountCloseButton"), login, "HidePopups");

            Set(login, "TeamNameScreen", teamName);
            Set(login, "FacebookScreen", facebook);
            Set(login, "Loading", loading);
            Set(login, "MergePopup", merge);
            Set(login, "NoAccountPopup", noAccount);
            Set(login, "ConfirmButton", confirm);
            Set(login, "GreenTick", greenTick);
            Set(login, "RedTick", redTick);
            Set(login, "InputField", input.GetComponent<InputField>());
            Set(login, "InputFieldText", inputText);
            Set(login, "Loader", SceneLoader("MainMenuSceneLoader", "menu-scene", "MainMenu"));
            Modals("ServerErrorModal", "AbstractModalController", "NoInternetModal", "AbstractModalController");
            WireModalButtons();
        }

    }
}

