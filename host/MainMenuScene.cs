// The MainMenu scene as the host builds it (its root components, screens, modals and the listeners the scene wires).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the MainMenu scene with the SceneKit helpers. First the modals are created from a
        /// flat table of pairs: the even entry is the object name and the odd entry the component
        /// type, so "FatalErrorModal" gets an AbstractModalController. Next come the canvas with
        /// FENVALINScreenManager and its screens, and three separate root objects for the HUD, the
        /// survey handler and the tutorial controller. BuildMainMenu then calls the Wire methods in
        /// a fixed order, and later ones read fields that earlier ones stored, such as the hub card
        /// prefabs and CareerCardList on MainScreen. Objects are linked by member and child names
        /// passed as strings, so those strings must match what the screen and modal classes
        /// declare; the TutorialController's ListTutorial is extended by CareerTutorial and rebuilt
        /// last by WireTutorials.
        /// </summary>
        static readonly string[] MainMenuModals =
        {
            "BenefitsTrainingModal", "BenefitsTrainingModalController",
            "BikePartUpgradeModal", "BikePartUpgradeModalController",
            "BuyCardModal", "BuyCardModalController",
            "BuyCashModal", "BuyCashModalController",
            "BuyJerseyModal", "BuyJerseyModal",
            "ChangeCardsModal", "ChangeCardsModalController",
            "ChoiceTrainingModal", "ChoiceTrainingModalController",
            "ConfirmTeamModal", "ConfirmTeamModalController",
            "CyclistCardRewardGivenModal", "CyclistCardRewardGivenModal",
            "CyclistCardRewardInfoModal", "CyclistCardRewardInfoModal",
            "DownloadAssetsModal", "DownloadAssetsModalController",
            "EnergyAlertModal", "EnergyAlertModalController",
            "FatalErrorModal", "AbstractModalController",
            "InfoModal", "InfoModal",
            "LeagueRewardsModal", "LeagueRewardsModal",
            "LevelUpModal", "FenvaLin.UI.LevelUpModalController",
            "MergeModal", "AbstractModalController",
            "NoInternetModal", "AbstractModalController",
            "NoSpaceAvailableModal", "NoSpaceAvailableModalController",
            "NotEnoughCashModal", "NotEnoughCashModalController",
            "NotEnoughStaminaModal", "NotEnoughStaminaModalController",
            "QuitModal", "QuitModalController",
            "RateAppModal", "RateAppModalController",
            "ServerBusyModal", "AbstractModalController",
            "ServerErrorModal", "AbstractModalController",
            "SessionExpiredModal", "AbstractModalController",
            "SpecialRewardModal", "SpecialRewardModalController",
            "StandardPurchaseModal", "StandardPurchaseModalController",
            "SurveyQuestionModal", "SurveyQuestionModal",
            "SurveyRewardModal", "SurveyRewardModal",
            "SyncProgressModal", "AbstractModalController",
            "WaitingModal", "AbstractModalController",
        };

        /// <summary>
        /// MainMenu: the FENVALINScreenManager with its screens (inactive until its Awake turns them on), the HUD, the tutorial
        /// controller, the survey handler and the ModalManager with the named modals.
        /// </summary>
        public static void BuildMainMenu()
        {
            // Modals runs before anything else so that the ActiveModal and FindModal lookups
            // inside the Wire methods below can reach the modal objects; each name/type pair of
            // MainMenuModals becomes one modal.
            Modals(MainMenuModals);
            GameObject canvas = Root("MainMenuCanvas");
            Component manager = Add(canvas, "FENVALINScreenManager");
            // Pairs again: the even entry is both the child object's name and the manager's field
            // name, the odd entry the screen component type, e.g. "StageScreen" holds a
            // StagesScreen and "WeeklyEventScreen" a WeeklyScreen.
            string[] screens =
            {
                "ShowTeamScreen", "ShowTeamScreen",
                "StageScreen", "StagesScreen",
                "MainScreen", "MainScreen",
                "TeamManagment", "TeamManagmentScreen",
                "BikeScreen", "BikeScreen",
                "WeeklyEventScreen", "WeeklyScreen",
                "DailyChallengeScreen", "DailyChallengeScreen",
                "LeaguesScreen", "LeaguesScreen",
                "ShopScreen", "ShopScreen",
                "EventsScreen", "EventsScreen",
                "OptionsScreen", "OptionsScreen",
            };
            List<Component> screenList = new List<Component>();
            for (int i = 0; i < screens.Length; i += 2)
            {
                // Each screen is added inactive through the false argument; the method summary
                // above says which code turns them on.
                Component screen = AddChild(canvas, screens[i], screens[i + 1], false);
                screenList.Add(screen);
                // Only the first nine pairs get a named manager field: i runs 0, 2, ..., 20 and
                // the test stops after ShopScreen at i = 16, so EventsScreen (i = 18) and
                // OptionsScreen (i = 20) sit only in screenList. WireHub finds EventsScreen there
                // by type name and WireLeaguesOptionsSurvey reaches OptionsScreen through
                // ScreenOn.
                if (i < 18) Set(manager, screens[i], screen);
            }
            // screenList holds all eleven screens in table order; WireHub reads it back as an
            // Array for the top HUD link and for the career cards' target screen.
            SetList(manager, "screenList", screenList);
            // The HUD, the survey handler and the tutorial controller are root objects outside the
            // canvas; the manager reaches them only through these three fields, which WireHub,
            // WireLeaguesOptionsSurvey and WireTutorials read back.
            Set(manager, "topUI", Add(Root("MainHUD"), "MainHUD"));
            Set(manager, "PlayerSurveyHandler", Add(Root("PlayerSurveyHandler"), "PlayerSurveyHandler"));
            // The TutorialController root must exist before the wiring below, because
            // CareerTutorial looks it up by name among all objects to register each tutorial it
            // makes.
            Set(manager, "TutorialController", Add(Root("TutorialController"), "TutorialController"));
            // The order matters: WireTeamScreens points the MoraleItems list made by WireMorale at
            // its team controller; WireHub stores the hub card prefabs and CareerCardList that
            // WireEvents and WireTutorials read; WireTutorials scans for the tutorials all earlier
            // calls created.
            WireBikeTrainingMorale(canvas);
            WireLeaguesOptionsSurvey(canvas);
            WireCareerShopAndLevelUp(canvas);
            WireTeamScreens(canvas);
            WireHub(canvas);
            WireEvents(canvas);
            WireTutorials(canvas);
            WireDownloadAssetsModal();
            WireModalButtons();
        }

        // ---- The download-assets modal (its confirm/close buttons: WireModalButtons) ----

        /// <summary>
        /// DownloadAssetsModal: the progress bar and size label, and the "download all" panel its confirm button opens, holding
        /// DownloadAllAssetsButton (-> DownloadAllAssets) and DownloadAllAssetsNoButton (-> CloseDownloadAllAssetsPanel).
        /// </summary>
        static void WireDownloadAssetsModal()
        {
            Component modal = ActiveModal("DownloadAssetsModal", "DownloadAssetsModalController");
            // Without the download modal nothing of it is built; the rest of the scene does not
            // depend on it.
            if (modal == null) return;
            Set(modal, "ProgressSlider", AddChild<Slider>(modal.gameObject, "ProgressBar"));
            Set(modal, "DownloadSizeLabel", Label(modal.gameObject, "DownloadSize"));
            // The panel is created inactive and stored before its buttons, which are placed under
            // it rather than on the modal root.
            GameObject panel = Child(modal.gameObject, "DownloadAllAssetsPanel", false);
            Set(modal, "DownloadAllAssetsPanel", panel);
            // Only the yes button is kept in a field, and as a GameObject (hence .gameObject on
            // the Button OnClick returns); the no button just gets its listener.
            Set(modal, "DownloadAllAssetsButton", OnClick(Child(panel, "DownloadAllAssetsButton"), modal, "DownloadAllAssets").gameObject);
            OnClick(Child(panel, "DownloadAllAssetsNoButton"), modal, "CloseDownloadAllAssetsPanel");
        }

        // ---- The hub (MainScreen), the HUD bars and their buttons, the quit modal (the modals' common buttons: Scenes.cs) ----

        /// <summary>A prefab carrying the component typeName, its unset references filled with placeholders.</summary>
        static GameObject FilledPrefab(string name, string typeName)
        {
            // Placeholders are filled once the component is on the prefab and the caller adds
            // nothing afterwards, which suits prefabs such as HubCardDot and the leaderboard rows
            // that need no real children.
            GameObject prefab = Prefab(name, typeName);
            EngineHost.FillPlaceholders(prefab);
            return prefab;
        }

        /// <summary>
        /// A hub card of a weekly event or the daily challenge: its controller, the start page (OpenEventButton opens the event's
        /// screen; three reward tiers: rank, soft and hard amounts and icons) and the claim page (its ClaimButton holding the
        /// button text), the rest placeholders.
        /// </summary>
        static GameObject HubEventCardPrefab(string name, string controllerType, string startType, string claimType)
        {
            // The card is a fresh prefab, not a scene object; the claim page is created inactive
            // (false) while the start page stays active.
            GameObject prefab = EngineHost.CreatePrefab(name);
            Component controller = Add(prefab, controllerType);
            Component start = AddChild(prefab, "StartScreen_LVL1", startType);
            Component claim = AddChild(prefab, "ClaimRewards_LVL1", claimType, false);
            Set(controller, "StartScreen_LVL1", start);
            Set(controller, "ClaimRewards_LVL1", claim);
            // PrefabOnClick is used because the listener is stored on a prefab; both
            // OpenEventButton here and the entry buttons WireEvents adds later call the
            // controller's GoToLVL2.
            PrefabOnClick(Child(start.gameObject, "OpenEventButton"), controller, "GoToLVL2");
            GameObject tiers = Child(start.gameObject, "RewardTiers");
            // Three labels per list, under RewardTiers, named list plus 1..3: for "rewardsRanks"
            // the children rewardsRanks1, rewardsRanks2 and rewardsRanks3, one per reward tier, in
            // that order.
            foreach (string list in new[] { "rewardsRanks", "rewardsQuantitySoft", "rewardsQuantityHard" })
            {
                SetList(start, list, Enumerable.Range(1, 3).Select(i => Label(tiers, list + i)).ToList());
            }
            // Icon lists are added only when the start screen's own type declares a non-public
            // instance field named rewardsSoftIcon; GetField with these flags does not see private
            // fields of base classes, so a start type without that field gets the labels only.
            if (start.GetType().GetField("rewardsSoftIcon", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
            {
                SetList(start, "rewardsSoftIcon", Enumerable.Range(1, 3).Select(i => AddChild<Image>(tiers, "rewardsSoftIcon" + i)).ToList());
                SetList(start, "rewardsHardIcon", Enumerable.Range(1, 3).Select(i => AddChild<Image>(tiers, "rewardsHardIcon" + i)).ToList());
            }
            // The claim label is created inside the claim button's own object, and the button's
            // listener goes to the card controller's ClaimEventReward.
            Button button = PrefabOnClick(Child(claim.gameObject, "ClaimButton"), controller, "ClaimEventReward");
            Set(claim, "ClaimButtonText", Label(button.gameObject, "ClaimButtonText"));
            // Placeholders are filled last, after every real reference above is set, so only the
            // fields still empty receive them.
            EngineHost.FillPlaceholders(prefab);
            return prefab;
        }

        /// <summary>
        /// The hub as the scene holds it: MainScreen is the screen set first (FENVALINScreenManager.Awake may change it); its
        /// DraggedPanel pages (the hub card, then the career card with the CareersCardsList, weekly and daily cards made in
        /// front of them from their prefabs) with one dot each; the hub's daily and multiplayer buttons, arrows and career label.
        /// MainHUD: a top bar on every screen (currencies in a CurrencyController, level, Home button; the device's back key is
        /// read by FENVALINScreenManager.Update itself) and the hub's bottom bar (Team, Bike and Shop buttons, the bike "!";
        /// Options sits on the HUD itself). QuitModal: its confirm button quits the game.
        /// </summary>
        static void WireHub(GameObject canvas)
        {
            // Everything here hangs off MainScreen: without it the method returns before touching
            // the HUD or the quit modal as well.
            Component manager = ComponentOf(canvas, "FENVALINScreenManager");
            Component main = Get(manager, "MainScreen") as Component;
            if (main == null) return;
            Set(manager, "currentScreen", main);
            GameObject hub = main.gameObject;

            GameObject pages;
            // The hub's pages live in HubPagesContainer under the HubPages DraggedPanel;
            // starterContents lists them in page order, so the hub page is index 0 and the career
            // page index 1.
            Component panel = Dragged(hub, "HubPages", out pages, "HubPagesContainer");
            GameObject hubPage = Child(pages, "HubPage");
            GameObject careerPage = Child(pages, "CareerPage");
            SetList(panel, "starterContents", new[] { hubPage.transform, careerPage.transform });
            GameObject dots = Child(hub, "HubDots");
            GameObject edge = Child(dots, "HubDotsEdge");
            Component hubDot = AddChild(dots, "HubDot", "SliderButton");
            Component careerDot = AddChild(dots, "CareerDot", "SliderButton");
            // The dots call the panel's GoTo with the page index, 0 for the hub and 1 for the
            // career page, followed by the same two fixed arguments.
            OnClick(hubDot.gameObject, panel, "GoTo", 0, 0f, false);
            OnClick(careerDot.gameObject, panel, "GoTo", 1, 0f, false);
            // placedControllers lists the dots' edge first, then the two dots in page order.
            SetList(panel, "placedControllers", new[] { edge.transform, hubDot.transform, careerDot.transform });
            Set(main, "DraggedPanel", panel);
            Set(main, "panelMiddle", pages);
            Set(main, "panelBottomButtons", dots);
            // sliderButtonPrefab is a separate placeholder-filled dot prefab, distinct from the
            // two dots placed in the scene above.
            Set(main, "sliderButtonPrefab", FilledPrefab("HubCardDot", "SliderButton"));
            // The two hub card prefabs share HubEventCardPrefab and differ only in component
            // types; WireEvents later reads them back from these two fields to add their entry
            // buttons.
            Set(main, "multiEventPrefab", HubEventCardPrefab("MultiEventCard", "WeeklyEventController", "WeeklyEventStartScreen", "WeeklyEventClaimRewardScreen"));
            Set(main, "dailyChallengePrefab", HubEventCardPrefab("DailyChallengeCard", "DailyChallengeController", "DailyChallengeStartScreen", "DailyChallengeClaimRewardScreen"));
            Set(main, "CareerLabel", Label(hubPage, "CareerLabel"));
            // Both arrows call the same ArrowTapped and are told apart by the bool: true for the
            // left arrow, false for the right one.
            Set(main, "LeftArrow", OnClick(Child(hub, "LeftArrow"), main, "ArrowTapped", true).gameObject);
            Set(main, "RightArrow", OnClick(Child(hub, "RightArrow"), main, "ArrowTapped", false).gameObject);
            // The daily and multiplayer buttons get a plain Button before their hub component is
            // added; only the multiplayer one also gets an Animator.
            GameObject daily = Child(hubPage, "DailyChallengeButton");
            daily.AddComponent<Button>();
            Set(main, "dailyChallengeButton", Add(daily, "MainHubDailyChallengeButton"));
            GameObject multi = Child(hubPage, "MultiplayerButton");
            multi.AddComponent<Button>();
            multi.AddComponent<Animator>();
            Set(main, "multiplayerButton", Add(multi, "MainHubMultiplayerButton"));

            Component cards = AddChild(careerPage, "CareerCards", "CareersCardsList");
            GameObject cardPrefab = EngineHost.CreatePrefab("CareerStepCard");
            Component card = Add(cardPrefab, "CompetitionStepCardView");
            // The career step card's LayoutElement fixes its preferred width at 1007 units; the
            // card's single real reference is its CareerStepButton, the rest are placeholders.
            cardPrefab.AddComponent<LayoutElement>().preferredWidth = 1007f;
            Set(card, "mainButton", AddChild<Button>(cardPrefab, "CareerStepButton"));
            EngineHost.FillPlaceholders(cardPrefab);
            Set(cards, "cardPrefab", cardPrefab);
            // The list's own transform serves both as content panel and as the parent of the cards
            // it makes.
            Set(cards, "contentPanel", cards.transform);
            Set(cards, "parentTransform", cards.transform);
            // targetScreen is found by type name in screenList because EventsScreen has no named
            // manager field (see the i < 18 test in BuildMainMenu); if screenList is not an Array
            // or holds no EventsScreen, null is set.
            Set(cards, "targetScreen", Get(manager, "screenList") is Array all ? all.Cast<Component>().FirstOrDefault(c => c != null && c.GetType().Name == "EventsScreen") : null);
            // The career list shares the hub's DraggedPanel with MainScreen, so both act on the
            // same pages.
            Set(cards, "draggedPanel", panel);
            Set(main, "CareerCardList", cards);

            Component hud = Get(manager, "topUI") as Component;
            if (hud != null)
            {
                // LinkedHUD is a nested type of the HUD component; two instances are made with
                // Activator, one for the top bar and one for the hub's bottom bar.
                Type linkedType = hud.GetType().GetNestedType("LinkedHUD");
                GameObject topBar = Child(hud.gameObject, "TopBar");
                // The soft and hard currency labels sit inside the CurrencyController's own
                // object, while the level label and the ring image sit on the top bar itself.
                Component currency = AddChild(topBar, "Currencies", "CurrencyController");
                Set(currency, "LabelSoftCurrency", Label(currency.gameObject, "SoftCurrency"));
                Set(currency, "LabelHardCurrency", Label(currency.gameObject, "HardCurrency"));
                Set(hud, "LabelLevel", Label(topBar, "Level"));
                Set(hud, "profileIcon", AddChild<Image>(topBar, "LevelRing"));
                OnClick(Child(topBar, "HomeButton"), manager, "ToMainHub");
                object top = Activator.CreateInstance(linkedType);
                Set(top, "topPanelContainer", topBar.transform);
                Set(top, "CurrencyController", currency);
                // The top link gets every screen from screenList, which is what puts the top bar
                // on all screens; the cast assumes the field holds an Array, as WireHub's earlier
                // check also reads it.
                SetList(top, "screens", (Array)Get(manager, "screenList"));

                GameObject hubBar = Child(hud.gameObject, "HubBar");
                // TeamButton passes 1 to the manager's ToTeam; ShopButton passes the ShopScreen
                // component read from the manager's named field to Change.
                OnClick(Child(hubBar, "TeamButton"), manager, "ToTeam", 1);
                GameObject bike = OnClick(Child(hubBar, "BikeButton"), manager, "ToBike").gameObject;
                OnClick(Child(hubBar, "ShopButton"), manager, "Change", Get(manager, "ShopScreen"));
                // The bike "!" is an inactive child of the bike button object, referenced from the
                // HUD rather than from the button.
                Set(hud, "BikeUpgradePossibleRedExclamation", Child(bike, "BikeUpgradeMark", false));
                object bottom = Activator.CreateInstance(linkedType);
                Set(bottom, "topPanelContainer", hubBar.transform);
                // The bottom link holds MainScreen only, so the Team, Bike and Shop bar belongs to
                // the hub.
                SetList(bottom, "screens", new[] { main });
                SetList(hud, "linkedHUDTop", new[] { top });
                SetList(hud, "linkedHUDBottom", new[] { bottom });
            }

            // FindModal rather than ActiveModal; only the confirm button is wired here, and it
            // calls the manager's QuitGame.
            Component quit = FindModal("QuitModal", "QuitModalController");
            if (quit != null) Set(quit, "confirmButton", OnClick(Child(quit.gameObject, "QuitYesButton"), manager, "QuitGame"));
        }

        // ---- The bike screen, the training and morale pages of TeamManagment, the morale shop page of ShopScreen and
        // their modals (BikePartUpgradeModal, ChoiceTrainingModal, BenefitsTrainingModal, MoraleItemsReceivedModal,
        // MoraleItemBuyConfirmationPopup) ----

        /// <summary>
        /// A card prefab carrying viewType: cardRect, canvasGroup and its action button (a prefab listener to the card's
        /// clickMethod when given).
        /// </summary>
        static GameObject CardPrefab(string name, string viewType, string buttonName = "CardActionButton", string clickMethod = null)
        {
            // Every card gets its own transform as cardRect and a new CanvasGroup; a null
            // clickMethod gives a plain Button named buttonName with no listener, otherwise a
            // prefab listener to that method on the card component.
            GameObject prefab = EngineHost.CreatePrefab(name);
            Component card = Add(prefab, viewType);
            Set(card, "cardRect", prefab.transform);
            Set(card, "canvasGroup", prefab.AddComponent<CanvasGroup>());
            Set(card, "actionButton", clickMethod == null ? AddChild<Button>(prefab, buttonName) : PrefabOnClick(Child(prefab, buttonName), card, clickMethod));
            return prefab;
        }

        /// <summary>
        /// A rider card prefab (CyclistCardView): its action button, and the nine card backgrounds and text colours (bronze,
        /// silver, gold at three levels each) and the two morale gauge emitters that buildCard indexes.
        /// </summary>
        static GameObject CyclistCardPrefab()
        {
            // Default button name and no click method, so the rider card's action button is a
            // plain Button without a listener.
            GameObject prefab = CardPrefab("CyclistCard", "CyclistCardView");
            Component card = ComponentOf(prefab, "CyclistCardView");
            Type background = card.GetType().GetNestedType("BackgroundData");
            List<object> backgrounds = new List<object>();
            List<object> colours = new List<object>();
            // Nine entries in each list, as the summary counts them; the BackgroundData instances
            // are default-constructed and every colour is white, so each index 0..8 holds a value.
            for (int i = 0; i < 9; i++)
            {
                backgrounds.Add(Activator.CreateInstance(background));
                colours.Add(Color.white);
            }
            SetList(card, "ListBackgroundData", backgrounds);
            SetList(card, "colorList", colours);
            GameObject emitters = Child(prefab, "MoraleEmitters");
            // Exactly two emitters, Emitter1 and Emitter2, both under the MoraleEmitters child.
            SetList(card, "mentalIncreasingAnimationParticleEmitters", new[] { AddChild(emitters, "Emitter1", "CanvasParticleEmitter"), AddChild(emitters, "Emitter2", "CanvasParticleEmitter") });
            return prefab;
        }

        /// <summary>
        /// A morale item card prefab (MoraleItemCardView): its button runs Clicked; the assign and cost labels sit in their own
        /// rows, which the card hides.
        /// </summary>
        static GameObject MoraleCardPrefab(string buttonName)
        {
            // The button's name depends on where the card is shown (MoraleItemButton,
            // MoraleOfferButton, MoraleCardButton) but it runs the card's Clicked in each case.
            GameObject prefab = CardPrefab("MoraleItemCard", "MoraleItemCardView", buttonName, "Clicked");
            Component card = ComponentOf(prefab, "MoraleItemCardView");
            Set(card, "textLabel", Label(prefab, "ItemName"));
            Set(card, "valueLabel", Label(prefab, "MoraleBonus"));
            Set(card, "quantityLabel", Label(prefab, "Quantity"));
            // assignLabel and costLabel are created under AssignRow and CostRow, so hiding a row
            // hides its label with it.
            Set(card, "assignLabel", Label(Child(prefab, "AssignRow"), "AssignTo"));
            Set(card, "costLabel", Label(Child(prefab, "CostRow"), "Cost"));
            return prefab;
        }

        /// <summary>
        /// A CardsScroller on the child name laying out rows x cols copies of cardPrefab in its child "Cards" (snap on); with
        /// pageButtons, paged by the buttons name+"Next"/name+"Prev".
        /// </summary>
        static Component CardsScroller(GameObject parent, string name, GameObject cardPrefab, int rows, int cols, bool pageButtons)
        {
            // The cards-on-screen counts mirror the grid: a 2×4 scroller lays out two rows of
            // four, eight cards per screen; a 2×3 one six.
            Component scroller = AddChild(parent, name, "CardsScroller");
            GameObject go = scroller.gameObject;
            Set(scroller, "cardPrefab", cardPrefab);
            Set(scroller, "rows", rows);
            Set(scroller, "cols", cols);
            Set(scroller, "cardsOnScreenHorizontal", cols);
            Set(scroller, "cardsOnScreenVertical", rows);
            Set(scroller, "snap", true);
            Set(scroller, "parentPanel", Child(go, "Cards").transform);
            // Without page buttons, as for the 2×2 morale scrollers, neither parentRectTransform
            // nor the next and previous buttons are set.
            if (pageButtons)
            {
                Set(scroller, "parentRectTransform", go.transform);
                // The buttons are named after the scroller: for "MarketCards" they are
                // MarketCardsNext and MarketCardsPrev.
                Set(scroller, "nextButton", AddChild<Button>(go, name + "Next"));
                Set(scroller, "prevButton", AddChild<Button>(go, name + "Prev"));
            }
            return scroller;
        }

        /// <summary>
        /// A screen's tutorial (inactive: tutorials are off) with one step of one animator, so that the Next() calls the screen's
        /// code makes run through it and finish it, as with the real tutorial objects when tutorials are off.
        /// </summary>
        static Component OneStepTutorial(GameObject parent, string name, string typeName, string label, Component screen)
        {
            // A single step holding one Animator child named Step1, stored as the tutorial's only
            // entry in ListTutorialSteps.
            Component tutorial = TutorialPanel(parent, name, typeName, label, screen);
            SetList(tutorial, "ListTutorialSteps", new[] { TutorialStep(new[] { AddChild<Animator>(tutorial.gameObject, "Step1") }) });
            return tutorial;
        }

        /// <summary>
        /// BikeScreen: its BikeManagementController with the four stat bars, the five part panels (tap FramePanel ... WheelPanel),
        /// the five parts on the bike drawing, the buy panel (part title, next level, price, UpgradeButton, ClosePurchaseButton),
        /// the bike level; the screen's tutorial (one step, so the calls the controller makes run through it); the upgrade
        /// modal's buttons (confirm buys the part, close).
        /// </summary>
        static void WireBikeScreen(GameObject canvas)
        {
            Component screen = ScreenOn(canvas, "BikeScreen", "BikeScreen");
            if (screen == null) return;
            GameObject go = screen.gameObject;
            // The controller sits on its own child, BikeManagement, and is linked both to its
            // screen and to the canvas's FENVALINScreenManager.
            Component bike = AddChild(go, "BikeManagement", "BikeManagementController");
            GameObject b = bike.gameObject;
            Set(screen, "bikeManagementController", bike);
            // Reuses the screen object's CanvasGroup when it has one, otherwise adds one.
            Set(screen, "parentCanvasGroup", go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>());
            Set(bike, "screenManager", ComponentOf(canvas, "FENVALINScreenManager"));
            Set(bike, "BikeScreen", screen);

            // Four StatsPanelView children in this order, stored as statsPanelList.
            string[] stats = { "FlatStat", "MountainStat", "FinishingStat", "AerodynamicsStat" };
            List<Component> statViews = new List<Component>();
            GameObject statsPanel = Child(b, "Stats");
            foreach (string s in stats) statViews.Add(AddChild(statsPanel, s, "StatsPanelView"));
            SetList(bike, "statsPanelList", statViews);

            string[] parts = { "Frame", "Handlebar", "Pedal", "Shifter", "Wheel" };
            List<Component> panels = new List<Component>();
            List<Component> onBike = new List<Component>();
            GameObject panelList = Child(b, "Parts");
            GameObject drawing = Child(b, "BikeDrawing");
            // One array drives both lists so index i names the same part in each: i = 0 gives
            // FramePanel and FrameOnBike, i = 4 WheelPanel and WheelOnBike, and the on-bike view's
            // id is that index.
            for (int i = 0; i < parts.Length; i++)
            {
                Component panel = AddChild(panelList, parts[i] + "Panel", "BikePartPanelView");
                Set(panel, "canvasGroup", panel.gameObject.AddComponent<CanvasGroup>());
                Set(panel, "rectTransform", panel.transform);
                Set(panel, "button", panel.gameObject.AddComponent<Button>());
                Set(panel, "title", Label(panel.gameObject, "PartName"));
                Set(panel, "level", Label(panel.gameObject, "PartLevel"));
                // Each part panel carries its name and level labels and an UpgradeAvailable child
                // as its warning content.
                Set(panel, "warningContent", Child(panel.gameObject, "UpgradeAvailable"));
                panels.Add(panel);
                Component part = AddChild(drawing, parts[i] + "OnBike", "InBikePartView");
                Set(part, "id", i);
                Set(part, "button", part.gameObject.AddComponent<Button>());
                // Selected and NotSelected are the two children the on-bike part shows or hides.
                Set(part, "activeObject", Child(part.gameObject, "Selected"));
                Set(part, "deactiveObject", Child(part.gameObject, "NotSelected"));
                onBike.Add(part);
            }
            SetList(bike, "partsPanelList", panels);
            SetList(bike, "inBikePartList", onBike);
            Set(bike, "bikeLevelLabel", Label(b, "BikeLevel"));

            GameObject buyPanel = Child(b, "BuyPanel");
            // The buy panel gets an AspectRatioFitter and a CanvasGroup; its content, purchase
            // container, labels and image are all its children.
            buyPanel.AddComponent<AspectRatioFitter>();
            Set(bike, "buyPanel", buyPanel.transform);
            Set(bike, "buyPanelCanvasGroup", buyPanel.AddComponent<CanvasGroup>());
            Set(bike, "buyPanelContent", Child(buyPanel, "Content").transform);
            Set(bike, "purchaseContainer", Child(buyPanel, "PurchaseContainer").transform);
            Set(bike, "titleLabel", Label(buyPanel, "PartTitle"));
            Set(bike, "partLevelLabel", Label(buyPanel, "NextLevel"));
            Set(bike, "descriptionLabel", Label(buyPanel, "NextPartName"));
            Set(bike, "purchaseImage", AddChild<Image>(buyPanel, "NextPartImage"));
            GameObject possible = Child(buyPanel, "PossibleBuy");
            Set(bike, "possibleBuy", possible);
            // The upgrade button and its price label sit under PossibleBuy, while MaxLevelReached
            // is a sibling child of the buy panel.
            Button upgrade = AddChild<Button>(possible, "UpgradeButton");
            Set(bike, "purchaseUpgradeButton", upgrade);
            Set(bike, "purchaseButtonLabel", Label(upgrade.gameObject, "UpgradePrice"));
            Set(bike, "notPossibleBuy", Child(buyPanel, "MaxLevelReached"));
            GameObject closer = Child(b, "ClosePurchase");
            // The closer object carries its own CanvasGroup, separate from the buy panel's, and
            // holds the ClosePurchaseButton.
            Set(bike, "closeModalCanvasGroup", closer.AddComponent<CanvasGroup>());
            Set(bike, "closePurchaseButton", AddChild<Button>(closer, "ClosePurchaseButton"));

            // The BIKE tutorial is made on the screen object itself and stored in the screen's
            // Tutorial field.
            Set(screen, "Tutorial", OneStepTutorial(go, "BikeTutorial", "TutorialBikeScreenController", "BIKE", screen));

            Component modal = ActiveModal("BikePartUpgradeModal", "BikePartUpgradeModalController");
            // ModalButtons is called even when the modal is absent; the fields below are set only
            // when it exists.
            ModalButtons(modal, "onConfirm", "Close");
            if (modal != null)
            {
                // The price label goes inside the button that ModalButtons has just stored in
                // confirmButton, so this read must follow that call.
                Component confirm = (Component)Get(modal, "confirmButton");
                Set(modal, "buttonLabel", Label(confirm.gameObject, "UpgradePrice"));
                Set(modal, "titleLabel", Label(modal.gameObject, "NextPartName"));
                Set(modal, "CurrentLevel", Label(modal.gameObject, "CurrentLevel"));
                Set(modal, "NextLevel", Label(modal.gameObject, "NextLevel"));
                // The loader starts inactive.
                Set(modal, "loader", Child(modal.gameObject, "Loader", false));
            }
        }

        /// <summary>
        /// The training page of TeamManagment ("TrainingPage"): the TrainingController laying out five TrainingSlot copies (add
        /// a rider: AddButton; speed up: SpeedUpButton; see the benefits: BenefitsButton; unlock the next slot: UnlockSlotButton),
        /// and the two training modals (ChoiceTrainingModal: confirm starts the training; BenefitsTrainingModal: confirm
        /// finishes it).
        /// </summary>
        static void WireTraining(GameObject canvas, GameObject cardPrefab)
        {
            Component team = ScreenOn(canvas, "TeamManagment", "TeamManagmentScreen");
            // Without the team screen the method returns early, so neither training modal is wired
            // either.
            if (team == null) return;
            GameObject page = ChildAt(team.gameObject, "TrainingPage");
            Component training = Add(page, "TrainingController");
            Set(team, "trainingController", training);
            Set(training, "teamManagmentScreen", team);
            Set(training, "slotsPanel", Child(page, "Slots"));

            // The TrainingSlot prefab has three panels: PanelCard for a rider in training,
            // PanelAdd for an empty slot and PanelReach for a locked one.
            GameObject prefab = EngineHost.CreatePrefab("TrainingSlot");
            Component slot = Add(prefab, "TrainingSlot");
            GameObject panelCard = Child(prefab, "PanelCard");
            GameObject panelAdd = Child(prefab, "PanelAdd");
            GameObject panelReach = Child(prefab, "PanelReach");
            Set(slot, "panelCard", panelCard.transform);
            Set(slot, "panelAdd", panelAdd.transform);
            Set(slot, "panelReach", panelReach.transform);
            Set(slot, "cardContainer", Child(panelCard, "CardContainer").transform);
            // The slot's card is cleared (stopThinking -> updateState) before any rider is built into it: shown as part of a
            // set (inTemSet) it needs no rider, where the default buy state reads the rider's cost.
            GameObject slotCard = CyclistCardPrefab();
            Set(slotCard.GetComponent(FindType("CyclistCardView")), "inTemSet", true);
            Set(slot, "cardPrefab", slotCard);
            GameObject buttons = Child(panelCard, "SlotButtons");
            Set(slot, "buttonsContainer", buttons);
            // The speed-up price label lives inside the SpeedUpButton; SpeedUp and SeeBenefits are
            // prefab listeners on the slot component.
            Button speedUp = PrefabOnClick(Child(buttons, "SpeedUpButton"), slot, "SpeedUp");
            Set(slot, "speedUpButton", speedUp);
            Set(slot, "hardCurrency", Label(speedUp.gameObject, "SpeedUpPrice"));
            Set(slot, "benefitsButton", PrefabOnClick(Child(buttons, "BenefitsButton"), slot, "SeeBenefits"));
            // trainingButton and addButton are plain Buttons with no listener set here.
            Set(slot, "trainingButton", AddChild<Button>(buttons, "TrainingButton"));
            GameObject addView = Child(panelAdd, "AddButtonView");
            Set(slot, "addButtonView", addView);
            Set(slot, "addButton", AddChild<Button>(addView, "AddButton"));
            Set(slot, "reachButton", AddChild<Button>(panelReach, "ReachButton"));
            Set(slot, "reachLabel", Label(panelReach, "ReachLabel"));
            // The unlock button calls UnlockWithHardCurrencyClick and holds its own UnlockPrice
            // label.
            Button unlock = PrefabOnClick(Child(panelReach, "UnlockSlotButton"), slot, "UnlockWithHardCurrencyClick");
            Set(slot, "unlockWithHardCurrencyButton", unlock);
            Set(slot, "unlockWithHardCurrencyLabel", Label(unlock.gameObject, "UnlockPrice"));
            Set(slot, "loader", Child(prefab, "Loader"));
            // The controller gets the slot prefab; the summary gives five slots.
            Set(training, "TrainingSlotPrefab", prefab);

            Component choice = ActiveModal("ChoiceTrainingModal", "ChoiceTrainingModalController");
            ModalButtons(choice, "onConfirm", "Close");
            if (choice != null)
            {
                GameObject m = choice.gameObject;
                Set(choice, "titleLabel", Label(m, "RiderName"));
                Set(choice, "levelLabel", Label(m, "TrainingLevel"));
                Set(choice, "topLabel", Label(m, "ToLevel"));
                Set(choice, "timerLabel", Label(m, "Duration"));
                // The training price label is placed inside the confirm button ModalButtons stored
                // just above.
                Set(choice, "softLabel", Label(((Component)Get(choice, "confirmButton")).gameObject, "TrainingPrice"));
                Set(choice, "loader", Child(m, "Loader", false));
                List<Component> views = new List<Component>();
                // Five StatsTrainingView rows named after the stat plus Gain, e.g. FlatGain, each
                // with a Value label; statsTrainingList keeps this order.
                foreach (string s in new[] { "Flat", "Mountain", "Determination", "Cooperation", "Finishing" })
                {
                    Component view = AddChild(m, s + "Gain", "StatsTrainingView");
                    Set(view, "valueLabel", Label(view.gameObject, "Value"));
                    views.Add(view);
                }
                SetList(choice, "statsTrainingList", views);
            }

            Component benefits = ActiveModal("BenefitsTrainingModal", "BenefitsTrainingModalController");
            ModalButtons(benefits, "onConfirm", "Close");
            if (benefits != null)
            {
                GameObject m = benefits.gameObject;
                // The benefits modal shows the rider card prefab passed in by
                // WireBikeTrainingMorale.
                Set(benefits, "PrefabCard", cardPrefab);
                Set(benefits, "RectCardContainer", Child(m, "CardContainer").transform);
                Set(benefits, "titleLabel", Label(m, "RiderAndLevel"));
                Set(benefits, "loader", Child(m, "Loader", false));
                // Field names are built from the stat: for Cooperation the row CooperationBenefit
                // fills plusCooperationEffectContainer with a CanvasGroup on the row and
                // plusCooperationEffect with its Gain label.
                foreach (string s in new[] { "Flat", "Mountain", "Cooperation", "Determination", "Finishing" })
                {
                    GameObject row = Child(m, s + "Benefit");
                    Set(benefits, "plus" + s + "EffectContainer", row.AddComponent<CanvasGroup>());
                    Set(benefits, "plus" + s + "Effect", Label(row, "Gain"));
                }
            }
        }

        /// <summary>
        /// The morale page of TeamManagment ("MoralePage"): the MoraleController (the chosen rider's card, ChooseRiderButton /
        /// ChangeRiderButton to pick one from the rider list, GoToShopButton when no items are left) and its list of owned
        /// morale items (tap MoraleItemButton to give one); the morale shop page of ShopScreen ("MoraleShopPage", tap
        /// MoraleOfferButton); the modals for buying (confirm, close) and for the items received (confirm takes them).
        /// </summary>
        static void WireMorale(GameObject canvas, GameObject cardPrefab)
        {
            Component team = ScreenOn(canvas, "TeamManagment", "TeamManagmentScreen");
            if (team != null)
            {
                // The morale page is reached on the team screen through ChildAt, the same way
                // WireTeamScreens later reaches it.
                GameObject page = ChildAt(team.gameObject, "MoralePage");
                Component morale = Add(page, "MoraleController");
                Set(team, "moraleController", morale);
                Set(morale, "cyclistCardPrefab", cardPrefab);
                GameObject cardPanel = Child(page, "RiderPanel");
                Set(morale, "cyclistCardPanel", cardPanel);
                Set(morale, "cyclistCardContainer", Child(cardPanel, "RiderCard"));
                // Both ChangeRiderButton (shown with a rider) and ChooseRiderButton (on the empty
                // panel) call ReplaceCardThatIsBeingBoosted; only the former is kept in a field.
                Set(morale, "cyclistCardReplaceButton", OnClick(Child(cardPanel, "ChangeRiderButton"), morale, "ReplaceCardThatIsBeingBoosted").gameObject);
                GameObject empty = Child(page, "NoRiderPanel");
                Set(morale, "emptyCardPanel", empty);
                OnClick(Child(empty, "ChooseRiderButton"), morale, "ReplaceCardThatIsBeingBoosted");
                GameObject toShop = Child(page, "NoMoraleItems");
                Set(morale, "noMoraleCardsGoToShopParent", toShop);
                OnClick(Child(toShop, "GoToShopButton"), morale, "GoToMoraleShopButtonClicked");
                // The items list is linked to both the morale controller and the team screen;
                // WireTeamScreens adds its teamController later.
                Component list = AddChild(page, "MoraleItems", "MoraleItemsListController");
                Set(morale, "moraleItemsList", list);
                Set(list, "moraleController", morale);
                Set(list, "teamManagementScreen", team);
                // The owned items use a 2×2 scroller without page buttons.
                Set(list, "scroller", CardsScroller(list.gameObject, "Scroller", MoraleCardPrefab("MoraleItemButton"), 2, 2, false));
            }

            // The shop page is found by direct child name on the canvas; the team screen found
            // above is passed as the shop's teamManagementScreen.
            Transform shopObject = canvas.transform.Find("ShopScreen");
            if (shopObject != null)
            {
                GameObject page = ChildAt(shopObject.gameObject, "MoraleShopPage");
                Component shop = Add(page, "MoraleItemsShop");
                Set(shop, "teamManagementScreen", team);
                Set(shop, "scroller", CardsScroller(page, "Scroller", MoraleCardPrefab("MoraleOfferButton"), 2, 2, false));
            }

            // The purchase popup uses its own CustomConfirm and CustomClose instead of onConfirm
            // and Close.
            Component buy = ActiveModal("MoraleItemBuyConfirmationPopup", "MoraleItemBuyConfirmationPopup");
            ModalButtons(buy, "CustomConfirm", "CustomClose");
            if (buy != null)
            {
                Set(buy, "moraleItemsCardPrefab", MoraleCardPrefab("MoraleCardButton"));
                Set(buy, "cardsParent", Child(buy.gameObject, "Offer").transform);
                // The price label sits inside the confirm button that ModalButtons just set.
                Set(buy, "costLabel", Label(((Component)Get(buy, "confirmButton")).gameObject, "Price"));
            }

            Component received = ActiveModal("MoraleItemsReceivedModal", "MoraleItemsReceivedModal");
            // The received-items modal passes null as the close method; only its confirm is wired.
            ModalButtons(received, "CustomConfirm", null);
            if (received != null)
            {
                // Each of the two morale modals gets its own morale card prefab with a
                // MoraleCardButton.
                Set(received, "moraleItemsCardPrefab", MoraleCardPrefab("MoraleCardButton"));
                Set(received, "cardsParent", Child(received.gameObject, "ItemsReceived").transform);
            }
        }

        /// <summary>The bike screen, training and morale (one rider card prefab for the benefits modal and the morale page).</summary>
        static void WireBikeTrainingMorale(GameObject canvas)
        {
            // WireTraining and WireMorale each look up TeamManagment again through ScreenOn, so
            // each one returns early on its own when that screen is absent.
            GameObject cardPrefab = CyclistCardPrefab();
            WireBikeScreen(canvas);
            WireTraining(canvas, cardPrefab);
            WireMorale(canvas, cardPrefab);
        }

        // ---- Leagues, options, survey and their modals ----

        /// <summary>
        /// The leagues screen (group ranking, leagues info and global ranking pages in its dragged panel, ranking and league
        /// rows from prefabs, tabs and back), the hub's leagues button, the options screen (sound, music and notification
        /// switches, Facebook connect/log out, profile id, back) opened from the HUD's OptionsButton, the survey handler's web view,
        /// and the buttons of the league rewards, survey question, survey reward and merge modals, and the session-expired
        /// modal's confirm button (the options screen's ReloadGame).
        /// </summary>
        static void WireLeaguesOptionsSurvey(GameObject canvas)
        {
            Component manager = ComponentOf(canvas, "FENVALINScreenManager");

            // The leagues screen comes from the manager's named field (i < 18 in BuildMainMenu),
            // not from ScreenOn.
            Component leagues = Get(manager, "LeaguesScreen") as Component;
            if (leagues != null)
            {
                GameObject screen = leagues.gameObject;
                GameObject pages;
                Component panel = Dragged(screen, "LeaguesPages", out pages, "LeaguesPagesContainer");
                Component group = AddChild(pages, "GroupRankingPage", "LeaguesScreenGroupRanking");
                // The group and global ranking pages both use RankingDetailContainer rows, each
                // from its own prefab.
                Set(group, "rankingRowPrefab", Prefab("GroupRankingRow", "RankingDetailContainer"));
                Set(group, "rankingRowsParent", Child(group.gameObject, "GroupRankingRows"));
                Component info = AddChild(pages, "LeaguesInfoPage", "LeaguesScreenLeaguesInfo");
                Set(info, "leagueInfoPrefab", Prefab("LeagueInfoRow", "LeagueInfoUI"));
                Set(info, "leagueInfoParent", Child(info.gameObject, "LeagueInfoRows"));
                Component global = AddChild(pages, "GlobalRankingPage", "LeaguesScreenGlobalsRanking");
                Set(global, "rankingRowPrefab", Prefab("GlobalRankingRow", "RankingDetailContainer"));
                Set(global, "rankingRowsParent", Child(global.gameObject, "GlobalRankingRows"));
                GameObject empty = Child(global.gameObject, "NoBestPlayersYet");
                Set(global, "emptyRankingInfoParent", empty);
                // The empty-ranking notice gets a LocalizedText with key
                // ID_LEAGUE_GLOBAL_RANKING_EMPTY whose label is a Text on the same object.
                Component emptyText = Add(empty, "FenvaLin.Localization.LocalizedText");
                Set(emptyText, "stringKey", "ID_LEAGUE_GLOBAL_RANKING_EMPTY");
                Set(emptyText, "label", empty.AddComponent<Text>());
                SetList(panel, "starterContents", new[] { group.transform, info.transform, global.transform });
                Set(leagues, "draggedPanel", panel);
                Set(leagues, "leaguesScreenGroupRanking", group);
                Set(leagues, "leaguesScreenLeaguesInfo", info);
                Set(leagues, "leaguesScreenGlobalsRanking", global);
                // Tab indices follow starterContents: 0 group ranking, 1 leagues info, 2 global
                // ranking.
                OnClick(Child(screen, "GroupRankingTab"), leagues, "FocusOnScreen", 0);
                OnClick(Child(screen, "LeaguesInfoTab"), leagues, "FocusOnScreen", 1);
                OnClick(Child(screen, "GlobalRankingTab"), leagues, "FocusOnScreen", 2);
                OnClick(Child(screen, "LeaguesBackButton"), manager, "PrevScreen");
            }

            Component main = Get(manager, "MainScreen") as Component;
            if (main != null)
            {
                // The leagues button is added on MainScreen and its click goes to its own Clicked.
                Component button = AddChild(main.gameObject, "LeaguesButton", "MainHubLeaguesButton");
                OnClick(button.gameObject, button, "Clicked");
                GameObject state = Child(button.gameObject, "LeagueAndRank");
                Set(button, "defaultStateParent", state);
                Set(button, "leagueLabel", Label(state, "leagueLabel"));
                Set(button, "rankLabel", Label(state, "rankLabel"));
                Set(main, "leaguesButton", button);
            }

            Component options = ScreenOn(canvas, "OptionsScreen", "OptionsScreen");
            if (options != null)
            {
                GameObject screen = options.gameObject;
                // Each pair is a screen field and the switch child's name: ButtonSFX gets the
                // SoundSwitch tab, ButtonMusic MusicSwitch, ButtonNotifications
                // NotificationsSwitch.
                foreach (string[] s in new[] { new[] { "ButtonSFX", "SoundSwitch" }, new[] { "ButtonMusic", "MusicSwitch" }, new[] { "ButtonNotifications", "NotificationsSwitch" } })
                {
                    Set(options, s[0], Tab(screen, s[1], "SliderButton"));
                }
                GameObject logIn = Child(screen, "FacebookLogInPanel");
                Set(options, "FBLogInContainer", logIn);
                Set(options, "ButtonLogin", AddChild<Button>(logIn, "OptionsFacebookButton"));
                // The logged-in Facebook panel starts inactive while the log-in panel stays
                // active.
                GameObject logged = Child(screen, "FacebookLoggedPanel", false);
                Set(options, "FBLoggedContainer", logged);
                Set(options, "AvatarImage", AddChild<Image>(logged, "FacebookAvatar"));
                Set(options, "LabelName", Label(logged, "FacebookName"));
                Set(options, "ButtonLogOut", AddChild<Button>(logged, "OptionsLogoutButton"));
                Set(options, "LabelProfileId", Label(screen, "ProfileIdLabel"));
                OnClick(Child(screen, "OptionsBackButton"), manager, "PrevScreen");

                Component hud = Get(manager, "topUI") as Component;
                // The HUD's OptionsButton calls the manager's Change with the options screen;
                // OptionsScreen has no named manager field, so the component itself is passed.
                if (hud != null) OnClick(Child(hud.gameObject, "OptionsButton"), manager, "Change", options);

                Component merge = FindModal("MergeModal", "AbstractModalController");
                if (merge != null)
                {
                    // The same OnMergeAccounts takes true for yes and false for no; only the yes
                    // button is stored as confirmButton.
                    Set(merge, "confirmButton", OnClick(Child(merge.gameObject, "MergeAccountsYesButton"), options, "OnMergeAccounts", true));
                    OnClick(Child(merge.gameObject, "MergeAccountsNoButton"), options, "OnMergeAccounts", false);
                }

                // A refused session: the modal's button closes it and starts the game again from StartScene (a new sign-in).
                Component expired = FindModal("SessionExpiredModal", "AbstractModalController");
                if (expired != null)
                {
                    // The same button gets two listeners, the modal's onConfirm and then the
                    // options screen's ReloadGame; the field holds what the second OnClick returns
                    // for that object.
                    Button restart = OnClick(Child(expired.gameObject, "confirmButton"), expired, "onConfirm");
                    Set(expired, "confirmButton", OnClick(restart.gameObject, options, "ReloadGame"));
                }
            }

            Component survey = Get(manager, "PlayerSurveyHandler") as Component;
            if (survey != null)
            {
                // The web view is a UniWebView child; its background panel starts inactive and
                // holds the close button to CancelSurvey.
                Set(survey, "webView", AddChild(survey.gameObject, "SurveyWebView", "UniWebView"));
                GameObject under = Child(survey.gameObject, "SurveyPageBackground", false);
                Set(survey, "underWebViewParent", under);
                OnClick(Child(under, "SurveyCloseButton"), survey, "CancelSurvey");
                // The survey view is sized at 90 percent in both directions.
                Set(survey, "percentWidth", 90);
                Set(survey, "percentHeight", 90);
            }

            Component rewards = FindModal("LeagueRewardsModal", "LeagueRewardsModal");
            if (rewards != null)
            {
                // Each currency label is created inside its own reward box object.
                Set(rewards, "softCurrencyLabel", Label(Child(rewards.gameObject, "LeagueSoftReward"), "LeagueSoftRewardBox"));
                Set(rewards, "hardCurrencyLabel", Label(Child(rewards.gameObject, "LeagueHardReward"), "LeagueHardRewardBox"));
                Set(rewards, "confirmButton", OnClick(Child(rewards.gameObject, "ClaimLeagueRewardButton"), rewards, "CustomConfirm"));
            }

            Component question = FindModal("SurveyQuestionModal", "SurveyQuestionModal");
            if (question != null)
            {
                // Yes calls CustomConfirm and is confirmButton; Later calls CustomIgnore with no
                // field; No calls CustomCancel and is buttonClose.
                Set(question, "confirmButton", OnClick(Child(question.gameObject, "SurveyYesButton"), question, "CustomConfirm"));
                OnClick(Child(question.gameObject, "SurveyLaterButton"), question, "CustomIgnore");
                Set(question, "buttonClose", OnClick(Child(question.gameObject, "SurveyNoButton"), question, "CustomCancel"));
            }

            Component reward = FindModal("SurveyRewardModal", "SurveyRewardModal");
            if (reward != null)
            {
                // The survey reward labels sit directly on the modal; its claim button calls
                // CustomConfirm.
                Set(reward, "softCurrencyLabel", Label(reward.gameObject, "SurveySoftReward"));
                Set(reward, "hardCurrencyLabel", Label(reward.gameObject, "SurveyHardReward"));
                Set(reward, "confirmButton", OnClick(Child(reward.gameObject, "SurveyRewardClaimButton"), reward, "CustomConfirm"));
            }
        }

        // ---- Career (events, stages, objectives, rest days), energy points, stamina, shop and level-up ----

        /// <summary>
        /// The career screens (EventsScreen's competition and group cards, StagesScreen's pages: objectives, bike, team with
        /// its energy page, one page per stage and rest day, the bottom stage buttons, next/previous and leave), the shop's
        /// pages (featured offers, soft and hard currency packs, packs, restore) and the labels of the energy-alert,
        /// not-enough-stamina and level-up modals, as the MainMenu scene and its prefabs hold them.
        /// </summary>
        static void WireCareerShopAndLevelUp(GameObject canvas)
        {
            // Both screens are looked up before either is wired so EventsScreen's stagesScreen can
            // be set; that field gets null when StageScreen is missing.
            Component stages = ScreenOn(canvas, "StageScreen", "StagesScreen");
            Component events = ScreenOn(canvas, "EventsScreen", "EventsScreen");
            if (stages != null) WireStagesScreen(stages);
            if (events != null)
            {
                Set(events, "stagesScreen", stages);
                WireEventsScreen(events);
            }
            Component shop = ScreenOn(canvas, "ShopScreen", "ShopScreen");
            if (shop != null) WireShopScreen(shop);
            // Stamina and the career modals are wired whether or not the screens above were found.
            WireStamina(canvas);
            WireCareerModals();
        }

        /// <summary>The screen component typeName on the canvas child name, or null.</summary>
        static Component ScreenOn(GameObject canvas, string name, string typeName)
        {
            Transform t = canvas.transform.Find(name);
            // Transform.Find with a plain name checks only the canvas's direct children; a missing
            // child yields null, which each caller's null check relies on.
            return t == null ? null : ComponentOf(t.gameObject, typeName);
        }

        /// <summary>Plain children name0..name(count-1) of parent.</summary>
        static List<GameObject> Plain(GameObject parent, string name, int count)
        {
            List<GameObject> list = new List<GameObject>();
            // Names are 0-based: Plain(states, "State", 5) makes State0 through State4.
            for (int i = 0; i < count; i++) list.Add(Child(parent, name + i));
            return list;
        }

        /// <summary>A new instance of a [Serializable] class field of target, set on it and returned.</summary>
        static object Nested(Component target, string field)
        {
            // GetField without binding flags sees only public members, so field must be a public
            // field whose type has a parameterless constructor; the new instance replaces the
            // field's value and is returned for the caller to fill.
            System.Reflection.FieldInfo f = target.GetType().GetField(field);
            object value = Activator.CreateInstance(f.FieldType);
            f.SetValue(target, value);
            return value;
        }

        /// <summary>Five stars whose filled part shows "*".</summary>
        static List<Component> Stars(GameObject parent, string name)
        {
            GameObject row = Child(parent, name);
            // Five StarView children named from Star; each gets an inactive Filled child whose
            // Text is "*" and which becomes its filledStar.
            List<Component> stars = Several(row, "Star", "StarView", 5);
            foreach (Component star in stars)
            {
                GameObject filled = Child(star.gameObject, "Filled", false);
                filled.AddComponent<Text>().text = "*";
                Set(star, "filledStar", filled);
            }
            return stars;
        }

        /// <summary>A PageView whose pages are the given containers (shown one at a time).</summary>
        static Component Pages(GameObject go, params GameObject[] containers)
        {
            Component view = Add(go, "PageView");
            // "PageView+Content" is the reflection name of PageView's nested Content type; each
            // Content gets the container's transform and its name as label, in argument order.
            Type contentType = FindType("PageView+Content");
            List<object> list = new List<object>();
            foreach (GameObject container in containers)
            {
                object content = Activator.CreateInstance(contentType);
                contentType.GetField("container").SetValue(content, container.transform);
                contentType.GetField("label").SetValue(content, container.name);
                list.Add(content);
            }
            SetList(view, "contentList", list);
            return view;
        }

        /// <summary>A DraggedPanel on the child name, its pages laid out in its child pagesName.</summary>
        static Component Dragged(GameObject parent, string name, out GameObject pages, string pagesName = "Pages")
        {
            Component panel = AddChild(parent, name, "DraggedPanel");
            // The pages container defaults to a child named Pages and becomes the panel's
            // RectDraggedContainer.
            pages = Child(panel.gameObject, pagesName);
            Set(panel, "RectDraggedContainer", pages.transform);
            return panel;
        }

        /// <summary>
        /// A TeamController on a child: the team list (five CyclistCardView cards made from PrefabCard at Build), the team-set
        /// buttons (three levels under the panel that ShowTeamSets toggles) and the slot unlock button.
        /// </summary>
        static Component CareerTeamController(GameObject parent, string name)
        {
            Component team = AddChild(parent, name, "TeamController");
            GameObject go = team.gameObject;
            Set(team, "teamListPanel", Child(go, "TeamList"));
            // The team set buttons sit three levels down, TeamSets/Frame/Buttons; three
            // TeamsetButton children are made there.
            GameObject sets = Child(Child(Child(go, "TeamSets"), "Frame"), "Buttons");
            Several(sets, "TeamSetButton", "TeamsetButton", 3);
            Set(team, "buttonListPanel", sets);
            // Each call makes its own rider card prefab, so the stages, rest-day, weekly and daily
            // team controllers never share one.
            Set(team, "PrefabCard", CyclistCardPrefab());
            Set(team, "purchaseUnlockButton", AddChild<Button>(go, "UnlockTeamSlotButton"));
            Set(team, "middlePanel", go.transform);
            Set(team, "parentCanvasGroup", go.AddComponent<CanvasGroup>());
            // The career team controllers have no tutorial; LeaveNull marks the field as meant to
            // stay empty.
            EngineHost.LeaveNull(team, "Tutorial");
            return team;
        }

        /// <summary>
        /// Wires StagesScreen: a DraggedPanel whose starter pages are objectives (0), bike (1) and
        /// team (2), a standings page instantiated into the same container, the breadcrumb tabs,
        /// next/previous and bottom stage buttons, and the prefabs it builds stage pages, stage
        /// buttons and rest days from.
        /// </summary>
        static void WireStagesScreen(Component stages)
        {
            GameObject screen = stages.gameObject;
            GameObject pages;
            Component panel = Dragged(screen, "StagePages", out pages);
            Set(stages, "draggedPanel", panel);

            // page 0: the competition's objectives and rewards
            GameObject objectivesPage = Child(pages, "ObjectivesPage");
            Component objectives = Add(objectivesPage, "ObjectivesController");
            Set(stages, "objectivesController", objectives);
            Set(objectives, "stagesScreen", stages);
            Set(objectives, "title", Label(objectivesPage, "CompetitionName"));
            GameObject standard = Child(objectivesPage, "Objectives");
            Set(objectives, "standardContainer", standard);
            // Three SingleObjectiveController rows under Objectives; the stars to achieve sit
            // there too, while the performance stars are on the page itself.
            SetList(objectives, "singleObjectiveList", Several(standard, "Objective", "SingleObjectiveController", 3));
            SetList(objectives, "starsToAchieve", Stars(standard, "StarsToAchieve"));
            SetList(objectives, "starsPerformance", Stars(objectivesPage, "StarsPerformance"));
            Set(objectives, "allDoneContainer", Child(objectivesPage, "AllDone"));
            GameObject rewards = Child(objectivesPage, "NextRewards");
            // Each reward fills two fields: for softCurrency the row softCurrencyReward becomes
            // softCurrencyContainer and its child label Soft becomes softCurrency; hardCurrency
            // uses Hard and xp uses XP.
            foreach (string reward in new[] { "softCurrency", "hardCurrency", "xp" })
            {
                GameObject row = Child(rewards, reward + "Reward");
                Set(objectives, reward + "Container", row);
                Set(objectives, reward, Label(row, reward == "xp" ? "XP" : reward == "softCurrency" ? "Soft" : "Hard"));
            }
            // The claim button is a plain Button stored under the field name clainButton as it
            // stands.
            Set(objectives, "clainButton", AddChild<Button>(objectivesPage, "ClaimButton"));
            Set(objectives, "ContinueToNextCompetitionButton", OnClick(Child(objectivesPage, "ContinueToNextCompetitionButton"), objectives, "ContinueToNextCompetitionClicked").gameObject);
            // the first-run tutorials of this screen: STAGE (objectives, team, first stage) and OBJECTIVE (claim after the race)
            Component stageTutorial = CareerTutorial(screen, "StageTutorial", "STAGE", stages, new[] { false, true, true, false, false }, new[] { 1, 2, 1, 1, 1 });
            Set(stages, "Tutorial", stageTutorial);
            // The objective tutorial has two steps of one hint each, neither with a trigger.
            Set(objectives, "ClaimTutorial", CareerTutorial(screen, "ObjectiveTutorial", "OBJECTIVE", stages, new[] { false, false }, new[] { 1, 1 }));
            GameObject leave = Child(objectivesPage, "LeaveCompetition");
            OnClick(Child(leave, "LeaveCompetitionButton"), objectives, "LeaveCompetition");
            Set(stages, "LeaveCompetitionContainer", leave);

            // page 1: the bike; page 2: the team (before the start) and the energy points (once it runs)
            GameObject bike = Child(pages, "BikePage");
            Set(stages, "BikeContainer", bike.transform);
            GameObject teamPage = Child(pages, "TeamPage");
            GameObject teamSelection = Child(teamPage, "TeamSelection");
            GameObject energyPage = Child(teamPage, "EnergyPoints");
            // The team page is a two-page PageView: TeamSelection first, EnergyPoints second.
            Set(stages, "TeamPageController", Pages(teamPage, teamSelection, energyPage));
            Component team = CareerTeamController(teamSelection, "TeamController");
            Set(stages, "teamController", team);
            // the rider list the team and the rest days replace riders from (slides in over the team page)
            GameObject replacePanel = Child(screen, "ReplacePanel");
            // The stage market sits under the screen's ReplacePanel and is linked both ways with
            // the team controller; its back button calls the team's ToTeamManagment with false.
            Component market = AddChild(replacePanel, "StageMarket", "ReplacementController");
            Set(stages, "replacementController", market);
            Set(team, "replacmentController", market);
            Set(team, "replacePanel", replacePanel.transform);
            Set(market, "teamController", team);
            Set(market, "initialFilter", "ALL");
            // This market has neither a tutorial nor a team management screen; both fields are
            // left empty on purpose.
            EngineHost.LeaveNull(market, "Tutorial");
            EngineHost.LeaveNull(market, "teamManagementScreen");
            GameObject m = market.gameObject;
            MarketFilters(market);
            Set(market, "trainingTitleContainer", Child(m, "TrainingTitle", false));
            // A 2×4 paged scroller with its own rider card prefab.
            Set(market, "scroller", CardsScroller(m, "StageMarketCards", CyclistCardPrefab(), 2, 4, true));
            OnClick(Child(m, "StageMarketBack"), team, "ToTeamManagment", false);
            Component energy = Add(energyPage, "EnergyFillController");
            Set(stages, "EnergyFillController", energy);
            Set(energy, "teamListPanel", Child(energyPage, "EnergyCards"));
            Set(energy, "PrefabCard", CyclistCardPrefab());
            GameObject fill = Child(energyPage, "FillButtons");
            // Five TwoStatesButton fill buttons, and five plain Buttons on MoraleButton0 to
            // MoraleButton4.
            SetList(energy, "Buttons", Several(fill, "FillButton", "TwoStatesButton", 5));
            List<Button> morale = new List<Button>();
            foreach (GameObject o in Plain(Child(energyPage, "MoraleButtons"), "MoraleButton", 5)) morale.Add(o.AddComponent<Button>());
            SetList(energy, "MoraleButtons", morale);
            Set(energy, "LabelAmountEnergy", Label(energyPage, "EnergyPointsLeft"));
            Set(energy, "AssingAll", AddChild<Button>(energyPage, "AssignAllButton"));
            // Only the three fixed pages are starter contents; the standings page made below is
            // not among them.
            SetList(panel, "starterContents", new[] { objectivesPage.transform, bike.transform, teamPage.transform });
            // the standings page, put in once the race has begun (the race scene's standings prefab)
            GameObject standingsPrefab = RankingPrefab("StageStandings");
            // The standings prefab is instantiated under the pages container with its local
            // transform kept (false) and renamed StandingsPage; its RankingController is found
            // with FindType.
            GameObject standings = (GameObject)UnityEngine.Object.Instantiate(standingsPrefab, pages.transform, false);
            standings.name = "StandingsPage";
            Set(stages, "rankingContainer", standings.transform);
            Set(stages, "rankingController", standings.GetComponent(FindType("RankingController")));

            // the breadcrumb tabs, next/previous and the bottom stage buttons
            GameObject tabs = Child(screen, "Tabs");
            Set(stages, "tabsContainer", tabs);
            // Three TwoStatesButton tabs; NextPrevButtons adds the screen's next and previous
            // buttons without listeners.
            SetList(stages, "tabsList", Several(tabs, "Tab", "TwoStatesButton", 3));
            NextPrevButtons(stages);
            GameObject bottom = Child(screen, "StageButtons");
            Set(stages, "controllersContainer", bottom.transform);
            Set(stages, "BottomButtonsContainer", bottom);

            // prefabs: a stage page, a bottom button, a rest-day page
            Component stage = PrefabWith("StagePrefab", "StageContainerController");
            GameObject s = stage.gameObject;
            Set(stage, "labelTitle", Label(s, "StageTitle"));
            Set(stage, "startCity", Label(s, "StartCity"));
            Set(stage, "endCity", Label(s, "EndCity"));
            Set(stage, "startButton", AddChild<Button>(s, "PlayStageButton"));
            Set(stage, "lockButton", Child(s, "Locked"));
            GameObject done = Child(s, "Completed");
            done.AddComponent<Text>().text = "completed";
            Set(stage, "completeState", done);
            Component detail = PrefabWith("StageDetailPrefab", "StageDetailController");
            // The gate detail prefab carries its own pin whose Colors list holds nine white
            // entries.
            Component pin = AddChild(detail.gameObject, "GatePin", "TopologyPinController");
            SetList(pin, "Colors", Enumerable.Repeat(Color.white, 9));
            Set(detail, "topologyPin", pin);
            Set(detail, "gate", Label(detail.gameObject, "Gate"));
            Set(detail, "distance", Label(detail.gameObject, "At"));
            Set(stage, "detailPrefab", detail.gameObject);
            Set(stage, "detailList", Child(s, "Gates").transform);
            // The stage's pin is a separate prefab with the same nine white colours.
            Component stagePin = PrefabWith("StagePinPrefab", "TopologyPinController");
            SetList(stagePin, "Colors", Enumerable.Repeat(Color.white, 9));
            Set(stage, "topologyPin", stagePin.gameObject);
            Set(stage, "pinsContainer", Child(s, "Pins").transform);
            Set(stages, "stageContentPrefab", s);
            Component button = PrefabWith("StageButtonPrefab", "StageButtonController");
            GameObject b = button.gameObject;
            Set(button, "button", b.AddComponent<Button>());
            // Plain children counted 4, 6 and 5: Standard0..3, Icon0..5 and State0..4.
            SetList(button, "standardList", Plain(Child(b, "Standards"), "Standard", 4));
            SetList(button, "iconList", Plain(Child(b, "Icons"), "Icon", 6));
            SetList(button, "statesList", Plain(Child(b, "States"), "State", 5));
            Set(stages, "stageButtonsPrefab", b);
            // The rest day prefab holds a RestDaysController on a child, with its own career
            // TeamController beneath it.
            GameObject restPrefab = EngineHost.CreatePrefab("RestDayPrefab");
            Component rest = AddChild(restPrefab, "RestDay", "RestDaysController");
            Set(rest, "TeamController", CareerTeamController(rest.gameObject, "RestDayTeam"));
            Set(rest, "PointsAvaliable1", Label(rest.gameObject, "ReplacementsLeft"));
            Set(rest, "ConfirmButton", AddChild<Button>(rest.gameObject, "RestDayConfirmButton"));
            Set(rest, "ConfirmLabel", Label(rest.gameObject, "RestDayConfirmLabel"));
            Set(rest, "ToAvaliableDescription", Label(rest.gameObject, "RestDayInfo"));
            Set(stages, "PrefabRestDays", restPrefab);
        }

        /// <summary>
        /// EventsScreen: the pages of the selected career step: a CompetitionCardView card for an agenda competition, a group
        /// of EventCardView cards per page for the others.
        /// </summary>
        static void WireEventsScreen(Component events)
        {
            // The pages container from Dragged is not needed here, hence the discard.
            Set(events, "draggedPanel", Dragged(events.gameObject, "EventPages", out _));

            // The competition card is a child of the CompetitionPrefab root rather than on the
            // root itself.
            Component card = AddChild(EngineHost.CreatePrefab("CompetitionPrefab"), "CompetitionCard", "CompetitionCardView");
            GameObject c = card.gameObject;
            SetList(card, "ColorList", new[] { Color.green, Color.yellow, Color.red });
            Set(card, "labelCompetitionName", Label(c, "CompetitionName"));
            Set(card, "SeasonLabel", Label(c, "Season"));
            PrefabOnClick(Child(c, "SkipCompetitionButton"), card, "SkipClicked");
            // Pairs of nested view field and container child, e.g. lockedCompetitionView gets a
            // fresh instance from Nested and the container Locked.
            string[] views = { "lockedCompetitionView", "Locked", "newCompetitionView", "New", "inProgressCompetitionView", "InProgress", "completeCompetitionView", "Completed" };
            for (int i = 0; i < views.Length; i += 2)
            {
                object view = Nested(card, views[i]);
                GameObject container = Child(c, views[i + 1]);
                Set(view, "container", container.transform);
                // The Locked container's button is LockedButton; the other three are LetsGoButton.
                Set(view, "confirmButton", AddChild<Button>(container, views[i + 1] == "Locked" ? "LockedButton" : "LetsGoButton"));
                // Each optional member is set only when the view's type declares that public
                // field, so the four views can differ in their labels, thumbs and stars.
                if (view.GetType().GetField("BuyToUnlockPanel") != null) Set(view, "BuyToUnlockPanel", Child(container, "BuyToUnlock", false));
                foreach (string label in new[] { "description", "descriptionLabel", "numberOfEtapes", "bikeLevelRecomended", "cyclistLevelRecomended", "buttonLabel" })
                {
                    // Each label child is named after its field, e.g. numberOfEtapes.
                    if (view.GetType().GetField(label) != null) Set(view, label, Label(container, label));
                }
                if (view.GetType().GetField("competitionThumbPrefab") != null)
                {
                    Set(view, "competitionThumbPrefab", ThumbPrefab());
                    Set(view, "stagesContainer", Child(container, "Stages").transform);
                }
                if (view.GetType().GetField("performanceStarsList") != null) SetList(view, "performanceStarsList", Stars(container, "Stars"));
            }
            // The card was added as a child of the prefab root, so its parent is the
            // CompetitionPrefab object, and that root is what gets stored.
            Set(events, "eventCompetitionPrefab", card.transform.parent.gameObject);

            Component group = PrefabWith("EventGroupPrefab", "EventGroupView");
            GameObject g = group.gameObject;
            Set(group, "labelTitle", Label(g, "PageName"));
            Set(group, "cardContainer", Child(g, "Cards").transform);
            Component eventCard = PrefabWith("EventCardPrefab", "EventCardView");
            GameObject e = eventCard.gameObject;
            // The same green, yellow, red colour list as the competition card.
            Set(eventCard, "ColorList", new[] { Color.green, Color.yellow, Color.red });
            Set(eventCard, "labelTitle", Label(e, "CompetitionName"));
            Set(eventCard, "entryButton", AddChild<Button>(e, "EntryButton"));
            PrefabOnClick(Child(e, "SkipCompetitionButton"), eventCard, "SkipClicked");
            GameObject locked = Child(e, "Locked");
            Set(eventCard, "lockPanel", locked);
            Set(eventCard, "unlockText", Label(locked, "UnlockText"));
            Set(eventCard, "bikeLevelRecomended", Label(e, "BikeLevel"));
            Set(eventCard, "cyclistLevelRecomended", Label(e, "TeamRating"));
            SetList(eventCard, "performanceStarsList", Stars(e, "Stars"));
            Set(group, "eventCardPrefab", e);
            Set(events, "eventGroupContentPrefab", g);
        }


        /// <summary>
        /// A screen's tutorial panel (inactive until the TutorialController turns it on for its screen): one step per entry of
        /// triggers (whether the step's start calls the screen back) with animators[i] animated hints each, and a
        /// TutorialNextButton (the panel's "tap to go on"); listed in the scene's TutorialController.
        /// </summary>
        static Component CareerTutorial(GameObject parent, string name, string label, Component screen, bool[] triggers, int[] animators)
        {
            // Every panel made here is a TutorialMainScreenController; only the label, screen and
            // steps differ.
            Component tutorial = TutorialPanel(parent, name, "TutorialMainScreenController", label, screen);
            GameObject go = tutorial.gameObject;
            List<object> steps = new List<object>();
            for (int i = 0; i < triggers.Length; i++)
            {
                List<Animator> hints = new List<Animator>();
                // Hints are named from 1-based indices: step i = 1 with two animators gives
                // Hint2_1 and Hint2_2; each hint object starts inactive.
                for (int j = 0; j < animators[i]; j++) hints.Add(Child(go, "Hint" + (i + 1) + "_" + (j + 1), false).AddComponent<Animator>());
                object step = TutorialStep(hints);
                // Each step's trigger comes from triggers[i]; the two arrays must be the same
                // length, since animators is indexed by the same i.
                Set(step, "trigger", triggers[i]);
                steps.Add(step);
            }
            SetList(tutorial, "ListTutorialSteps", steps);
            // The next button calls the tutorial's own Next.
            OnClick(Child(go, "TutorialNextButton"), tutorial, "Next");
            // The controller is the root object named TutorialController that BuildMainMenu
            // creates before any wiring; if none is found the tutorial is just not registered.
            GameObject controllerObject = EngineHost.AllGameObjects().Find(g => g.name == "TutorialController" && g.transform.parent == null);
            Component controller = controllerObject == null ? null : controllerObject.GetComponent(FindType("TutorialController"));
            if (controller != null)
            {
                System.Collections.IList list = Get(controller, "ListTutorial") as System.Collections.IList;
                // An empty field gets a one-element list; an existing list is added to in place.
                if (list == null) SetList(controller, "ListTutorial", new[] { tutorial });
                else list.Add(tutorial);
            }
            return tutorial;
        }

        /// <summary>A stage-type thumb of a competition card: one icon per stage type, the count, the with/without marks.</summary>
        static GameObject ThumbPrefab()
        {
            Component thumb = PrefabWith("CompetitionThumbPrefab", "CompetitionThumbView");
            GameObject t = thumb.gameObject;
            // type starts as NORMAL_FLAT; the six icons are inactive children, each with a Text of
            // its type name, listed Flat, Hilly, Mountain, Cobbles, TimeTrial, TeamTimeTrial.
            Set(thumb, "type", "NORMAL_FLAT");
            List<GameObject> icons = new List<GameObject>();
            foreach (string type in new[] { "Flat", "Hilly", "Mountain", "Cobbles", "TimeTrial", "TeamTimeTrial" })
            {
                GameObject icon = Child(t, type, false);
                icon.AddComponent<Text>().text = type;
                icons.Add(icon);
            }
            SetList(thumb, "iconList", icons);
            Set(thumb, "totalLabel", Label(t, "Count"));
            // Some and None are the inactive active and inactive warning marks.
            Set(thumb, "activeWarning", Child(t, "Some", false));
            Set(thumb, "unactiveWarning", Child(t, "None", false));
            return t;
        }

        /// <summary>
        /// The tour-ticket counter of the stages screen (count/max, the refill timer while below the maximum) and the
        /// playpass slots of the weekly-event screen.
        /// </summary>
        static void WireStamina(GameObject canvas)
        {
            // Each part is wired only when its screen object exists, independently of the other.
            Transform stageScreen = canvas.transform.Find("StageScreen");
            if (stageScreen != null)
            {
                Component stamina = AddChild(stageScreen.gameObject, "Stamina", "StaminaController");
                Set(stamina, "LabelCounter", Label(stamina.gameObject, "TourTickets"));
                // The refill timer object is both the label container and the parent of its timer
                // label.
                GameObject timer = Child(stamina.gameObject, "RefillTimer");
                Set(stamina, "LabelContainer", timer);
                Set(stamina, "LabelTimer", Label(timer, "NextTicketIn"));
            }
            Transform weekly = canvas.transform.Find("WeeklyEventScreen");
            if (weekly != null)
            {
                Component playpass = AddChild(weekly.gameObject, "Playpasses", "PlaypassController");
                // Each playpass slot shows an Active child with the text "pass"; the controller
                // makes slots from this prefab into Passes.
                Component slot = PrefabWith("PlaypassPrefab", "PlaypassView");
                GameObject lit = Child(slot.gameObject, "Active");
                lit.AddComponent<Text>().text = "pass";
                Set(slot, "Active", lit);
                Set(playpass, "PrefabPlaypass", slot.gameObject);
                Set(playpass, "PassContainer", Child(playpass.gameObject, "Passes").transform);
                GameObject timer = Child(playpass.gameObject, "RefillTimer");
                Set(playpass, "LabelContainer", timer);
                Set(playpass, "LabelTimer", Label(timer, "NextPassIn"));
            }
        }

        /// <summary>
        /// ShopScreen: a PageView of four pages with their tabs (featured offers, soft currency, hard currency, packs), a
        /// PurchasePageController per pack page (cards made from a PurchaseCardView prefab) and the FeaturedController with its
        /// snapping scroller; the restore button.
        /// </summary>
        static void WireShopScreen(Component shop)
        {
            GameObject s = shop.gameObject;
            GameObject pages = Child(s, "ShopPages");
            // Four named pages, the first featured offers and the next three pack pages.
            string[] names = { "Featured", "SoftCurrency", "HardCurrency", "Packs" };
            List<GameObject> containers = new List<GameObject>();
            foreach (string name in names) containers.Add(Child(pages, name));
            // pages 4 and 5 are plain; page 6 is the morale items shop (MoraleController opens the shop on it; WireMorale fills it)
            List<GameObject> all = new List<GameObject>(containers) { Child(pages, "ShopPage4", false), Child(pages, "ShopPage5", false), ChildAt(s, "MoraleShopPage") };
            Component view = Pages(pages, all.ToArray());
            GameObject tabs = Child(s, "ShopTabs");
            System.Collections.IList contents = Get(view, "contentList") as System.Collections.IList;
            // Only the first four contents get tabs (i < names.Length); the two plain pages and
            // the morale page get none, and a contentList that is not an IList leaves every tab
            // unset.
            for (int i = 0; contents != null && i < names.Length; i++)
            {
                // Tabs are named from the page: "Featured" gets FeaturedTab.
                Set(contents[i], "twoStatesButton", Tab(tabs, names[i] + "Tab", "TwoStatesButton"));
            }
            Set(shop, "pageView", view);
            OnClick(Child(s, "RestoreButton"), shop, "Restore");

            // The featured controller goes on containers[0] with its not-initialized notice.
            Component featured = Add(containers[0], "FeaturedController");
            Set(featured, "shopScreen", shop);
            NotInitializedInfo(featured);
            // An InfinityScroller of one row, one card per screen, snapping, with the Offers strip
            // as parent panel.
            Component scroller = AddChild(containers[0], "FeaturedScroller", "InfinityScroller");
            Set(scroller, "snap", true);
            Set(scroller, "rows", 1);
            Set(scroller, "cardsOnScreenHorizontal", 1);
            Set(scroller, "cardsOnScreenVertical", 1);
            GameObject strip = Child(scroller.gameObject, "Offers");
            Set(scroller, "parentPanel", strip.transform);
            Set(scroller, "parentRectTransform", scroller.transform);
            Component offer = PrefabWith("FeaturedOfferPrefab", "FeaturedContentView");
            GameObject o = offer.gameObject;
            Set(offer, "labelDescription", Label(o, "OfferTitle"));
            // The offer price is a plain Text child rather than a Label; the other offer texts use
            // Label.
            Set(offer, "labelPrice", AddChild<Text>(o, "OfferPrice"));
            Set(offer, "labelPriceReduction", Label(o, "OfferReduction"));
            Set(offer, "labelGold", Label(Child(o, "SoftRow"), "Soft"));
            Set(offer, "labelCash", Label(Child(o, "HardRow"), "Hard"));
            Set(offer, "confirmButton", AddChild<Button>(o, "BuyOfferButton"));
            // Acquired is inactive and shows "acquired"; it is stored under AquiredButton.
            GameObject owned = Child(o, "Acquired", false);
            owned.AddComponent<Text>().text = "acquired";
            Set(offer, "AquiredButton", owned);
            Set(scroller, "cardPrefab", o);
            Set(featured, "featuredScroller", scroller);
            // Three FeaturedCardView tabs under OfferTabs, each with its own Button, price Text
            // and title label.
            List<Component> cards = Several(Child(containers[0], "OfferTabs"), "OfferTab", "FeaturedCardView", 3);
            foreach (Component card in cards)
            {
                Set(card, "contentButton", card.gameObject.AddComponent<Button>());
                Set(card, "labelPrice", AddChild<Text>(card.gameObject, "Price"));
                Set(card, "labelDescription", Label(card.gameObject, "Title"));
            }
            SetList(featured, "featuredCards", cards);

            string[] states = { "GOLD", "MONEY", "PACK" };
            // Page i+1 gets states[i]: SoftCurrency GOLD, HardCurrency MONEY, Packs PACK, with a
            // card prefab named e.g. SoftCurrencyCardPrefab.
            for (int i = 0; i < states.Length; i++)
            {
                Component page = Add(containers[i + 1], "PurchasePageController");
                Set(page, "shopScreen", shop);
                NotInitializedInfo(page);
                Set(page, "pageStateCards", states[i]);
                Set(page, "cardsContainer", Child(containers[i + 1], "Cards").transform);
                Set(page, "cardPrefab", PurchaseCardPrefab(names[i + 1] + "CardPrefab"));
            }
        }

        /// <summary>The "shop not initialized" notice of a shop page, its label inside it.</summary>
        static void NotInitializedInfo(Component page)
        {
            // The notice starts inactive and its label is a child of it.
            GameObject info = Child(page.gameObject, "ShopNotInitialized", false);
            Set(page, "ShopNotInitializedCorrectlyInfoParent", info);
            Set(page, "ShopNotInitializedLabel", Label(info, "Notice"));
        }

        /// <summary>A shop card: the gold, money and pack panels, each with its labels, buy button and owned blocker.</summary>
        static GameObject PurchaseCardPrefab(string name)
        {
            Component card = PrefabWith(name, "PurchaseCardView");
            // currentContent stays empty on the prefab.
            EngineHost.LeaveNull(card, "currentContent");
            string[] panels = { "panelGold", "goldContent", "panelMoney", "moneyContent", "panelPack", "packContent" };
            // Pairs of panel field and content field: panelGold with goldContent, panelMoney with
            // moneyContent, panelPack with packContent.
            for (int i = 0; i < panels.Length; i += 2)
            {
                GameObject panel = Child(card.gameObject, panels[i]);
                Set(card, panels[i], panel.transform);
                // Nested requires these content fields to be public; every content gets the same
                // five labels and buy button.
                object content = Nested(card, panels[i + 1]);
                Set(content, "titleLabel", Label(panel, "Title"));
                Set(content, "descriptionLabel", Label(panel, "Description"));
                Set(content, "SoftCurrencyLabel", Label(panel, "Soft"));
                Set(content, "HardCurrencyLabel", Label(panel, "Hard"));
                Set(content, "ReductionLabel", Label(panel, "Reduction"));
                GameObject buy = Child(panel, "BuyButton");
                Set(content, "confirmButton", buy.AddComponent<Button>());
                Set(content, "buttonLabel", AddChild<Text>(buy, "Price"));
                // Owned is inactive, shows "owned" and is the content's blocker.
                GameObject owned = Child(panel, "Owned", false);
                owned.AddComponent<Text>().text = "owned";
                Set(content, "blocker", owned);
            }
            return card.gameObject;
        }

        /// <summary>The labels of the energy-alert, not-enough-stamina and level-up modals.</summary>
        static void WireCareerModals()
        {
            Component alert = ActiveModal("EnergyAlertModal", "EnergyAlertModalController");
            if (alert != null) Set(alert, "LabelAvaliablePoints", Label(alert.gameObject, "EnergyPointsLeft"));
            // ModalButtons runs whether or not the modal was found; labels are set only when it
            // exists.
            ModalButtons(alert, "onConfirm", "Close");
            Component stamina = ActiveModal("NotEnoughStaminaModal", "NotEnoughStaminaModalController");
            if (stamina != null)
            {
                // Each label child is named after its field, e.g. refilValue.
                foreach (string label in new[] { "titleLabel", "contentLabel", "buttonLabel", "refilValue" }) Set(stamina, label, Label(stamina.gameObject, label));
                // The tour ticket and playpass images are inactive children of the modal.
                Set(stamina, "StaminaImage", Child(stamina.gameObject, "TourTicketImage", false));
                Set(stamina, "PlaypassImage", Child(stamina.gameObject, "PlaypassImage", false));
            }
            ModalButtons(stamina, "onConfirm", "Close");
            Component levelUp = ActiveModal("LevelUpModal", "FenvaLin.UI.LevelUpModalController");
            if (levelUp != null) Set(levelUp, "LabelLevel", Label(levelUp.gameObject, "LevelReached"));
            ModalButtons(levelUp, "onConfirm", "Close");
            Component confirm = ActiveModal("ConfirmModal", "ConfirmModal");
            if (confirm != null)
            {
                foreach (string label in new[] { "titleLabel", "descriptionLabel", "confirmLabel", "cancelLabel" }) Set(confirm, label, Label(confirm.gameObject, label));
            }
            ModalButtons(confirm, "onConfirm", "Close");
            Component seasonOver = ActiveModal("SeasonOverModal", "SeasonOverModal");
            // The season-over modal gets only a Message text and its buttons.
            if (seasonOver != null) AddChild<Text>(seasonOver.gameObject, "Message").text = "The season is over";
            ModalButtons(seasonOver, "onConfirm", "Close");
            Component team = ActiveModal("ConfirmTeamModal", "ConfirmTeamModalController");
            if (team != null)
            {
                // Two panels: TeamAccepted with its question and TeamRefused with its reason,
                // stored as correct and wrong.
                GameObject correct = Child(team.gameObject, "TeamAccepted");
                Label(correct, "Question").text = "Race with this team?";
                Set(team, "correct", correct);
                GameObject wrong = Child(team.gameObject, "TeamRefused");
                Label(wrong, "Reason").text = "This team cannot race here";
                Set(team, "wrong", wrong);
                Set(team, "aceptableContainer", Child(team.gameObject, "AllowedLeagues"));
                // The confirm button sits in the accepted panel only; the close button is on the
                // modal root.
                Set(team, "confirmButton", OnClick(Child(correct, "ConfirmTeamButton"), team, "onConfirm"));
                Set(team, "buttonClose", OnClick(Child(team.gameObject, "CloseConfirmTeamButton"), team, "Close"));
            }
        }

        // ---- The starting team (ShowTeamScreen), the team and riders pages of TeamManagment with the rider market, the
        // flag and jersey choosers, and their modals (BuyCardModal, ChangeCardsModal, PurchaseTeamsetModal, BuyJerseyModal,
        // CyclistDetailModal, NotEnoughCashModal) ----

        /// <summary>The rider market's filter tabs (Owned, All, Gold, Silver, Bronze, Available) under its child "Filters".</summary>
        static void MarketFilters(Component market)
        {
            GameObject filters = Child(market.gameObject, "Filters");
            Set(market, "filtersContainer", filters);
            // Pairs of market field and filter child, e.g. aquireFilterButton gets the OwnedFilter
            // tab.
            foreach (string[] f in new[] { new[] { "aquireFilterButton", "OwnedFilter" }, new[] { "allFilterButton", "AllFilter" }, new[] { "goldFilterButton", "GoldFilter" }, new[] { "silverFilterButton", "SilverFilter" }, new[] { "bronzeFilterButton", "BronzeFilter" }, new[] { "avaliableFilterButton", "AvailableFilter" } })
            {
                Set(market, f[0], Tab(filters, f[1], "TwoStatesButton"));
            }
        }

        /// <summary>A state mark of a team set button: an image whose sprite names the state.</summary>
        static GameObject StateMark(GameObject parent, string name, string sprite, bool active)
        {
            GameObject go = Child(parent, name, active);
            // The sprite is a placeholder asset named by the sprite argument, e.g. "lock".
            go.AddComponent<Image>().sprite = (Sprite)EngineHost.CreatePlaceholderAsset(typeof(Sprite), sprite);
            return go;
        }

        /// <summary>
        /// ShowTeamScreen (the five starting riders, Average, StartButton); TeamManagment's team page (TeamName, FlagButton,
        /// JerseyButton, team set buttons TeamSet1..5, TeamRating/Average, TeamList of five rider cards, UnlockPanel with
        /// UnlockButton) and riders page (MyRiders: owned riders, a card opens the detail modal); the page tabs TrainingTab,
        /// TeamTab, MoraleTab, RidersTab; the rider market (ReplacePanel: filters Owned/All/Gold/Silver/Bronze/Available,
        /// MarketCards with MarketCardsNext/Prev, MarketBack); FlagSelection and JerseyShop (cards, FlagBack, JerseyBack); the
        /// modals of these jobs.
        /// </summary>
        static void WireTeamScreens(GameObject canvas)
        {
            // One rider card prefab serves the starting team, the team controller, the market, the
            // riders page and the buy and change card modals.
            GameObject cardPrefab = CyclistCardPrefab();

            Component show = ScreenOn(canvas, "ShowTeamScreen", "ShowTeamScreen");
            if (show != null)
            {
                GameObject go = show.gameObject;
                Set(show, "PrefabCard", cardPrefab);
                Set(show, "CardsParent", Child(go, "Cards").transform);
                Set(show, "averageLabel", Label(go, "Average"));
                // StartButton calls the screen's ButtonAction and is also stored on the screen.
                Set(show, "StartButton", OnClick(Child(go, "StartButton"), show, "ButtonAction"));
            }

            Component team = ScreenOn(canvas, "TeamManagment", "TeamManagmentScreen");
            if (team != null)
            {
                GameObject tm = team.gameObject;
                // The screen's current slot stays empty.
                EngineHost.LeaveNull(team, "currentSlot");

                // The screen's tutorial (label TEAM; one step, so the Next calls of the screen and controllers run through it),
                // shared with the training page, whichever wiring makes it first.
                Component tutorial = Get(team, "Tutorial") as Component ?? OneStepTutorial(tm, "TeamTutorial", "TutorialTeamScreenController", "TEAM", team);
                Set(team, "Tutorial", tutorial);

                // The pages (training and morale are filled by WireTraining and WireMorale) and their tabs.
                string[] pageNames = { "TrainingPage", "TeamPage", "MoralePage", "RidersPage" };
                string[] tabNames = { "TrainingTab", "TeamTab", "MoraleTab", "RidersTab" };
                GameObject tabs = Child(tm, "Tabs");
                // Page order is TrainingPage, TeamPage, MoralePage, RidersPage, matching tabNames
                // index by index.
                Component pageView = Pages(tm, pageNames.Select(name => ChildAt(tm, name)).ToArray());
                System.Collections.IList contents = (System.Collections.IList)Get(pageView, "contentList");
                for (int i = 0; i < pageNames.Length; i++) Set(contents[i], "twoStatesButton", Tab(tabs, tabNames[i], "TwoStatesButton"));
                // The page view starts on contents[0], the training page.
                Set(pageView, "currentContent", contents[0]);
                Set(team, "TeamPageView", pageView);

                GameObject teamPage = ChildAt(tm, "TeamPage");
                GameObject replacePanel = Child(tm, "ReplacePanel");
                // One CanvasGroup on the team page is shared by the screen and its team
                // controller.
                CanvasGroup teamGroup = teamPage.AddComponent<CanvasGroup>();
                Set(team, "middlePanel", teamPage.transform);
                Set(team, "replacePanel", replacePanel.transform);
                Set(team, "parentCanvasGroup", teamGroup);

                // The team page: its TeamController.
                GameObject panel = Child(teamPage, "TeamPanel");
                Component controller = Add(panel, "TeamController");
                Set(team, "teamController", controller);
                Set(controller, "Tutorial", tutorial);
                Set(controller, "PrefabCard", cardPrefab);
                Set(controller, "middlePanel", teamPage.transform);
                Set(controller, "replacePanel", replacePanel.transform);
                Set(controller, "parentCanvasGroup", teamGroup);
                Set(controller, "LabelTeamName", Label(panel, "TeamName"));
                // The flag and jersey buttons open their choosers and carry the current flag and
                // jersey images inside them.
                Button flagButton = OnClick(Child(panel, "FlagButton"), controller, "ToFlagSelection");
                Set(controller, "currentNationalityFlag", AddChild<Image>(flagButton.gameObject, "Flag"));
                Button jerseyButton = OnClick(Child(panel, "JerseyButton"), controller, "ToJerseyShop");
                Set(controller, "currentJersey", AddChild<Image>(jerseyButton.gameObject, "Jersey"));
                GameObject setButtons = Child(Child(Child(panel, "TeamSets"), "TeamSetsScroll"), "TeamSetButtons");
                Set(controller, "buttonListPanel", setButtons);
                // Five team set buttons TeamSet1 to TeamSet5 under
                // TeamSets/TeamSetsScroll/TeamSetButtons, each with three inactive state marks.
                for (int i = 1; i <= 5; i++)
                {
                    GameObject b = Child(setButtons, "TeamSet" + i);
                    Component setButton = Add(b, "TeamsetButton");
                    Set(setButton, "button", b.AddComponent<Button>());
                    Set(setButton, "label", Label(b, "Number"));
                    Set(setButton, "lockedState", StateMark(b, "Locked", "lock", false));
                    Set(setButton, "possibleUnlockState", StateMark(b, "Unlockable", "unlock", false));
                    Set(setButton, "highlightState", StateMark(b, "Selected", "selected", false));
                }
                GameObject rating = Child(panel, "TeamRating");
                Set(controller, "teamRatingPanel", rating);
                Set(controller, "averageLabel", Label(rating, "Average"));
                // The average bar's Fill child and the bar's CanvasGroup are stored with it.
                GameObject bar = Child(rating, "AverageBar");
                Set(controller, "averageBackground", bar.transform);
                Set(controller, "averageFill", Child(bar, "Fill").transform);
                Set(controller, "averageCanvasGroup", bar.AddComponent<CanvasGroup>());
                Set(controller, "teamListPanel", Child(panel, "TeamList"));
                // The unlock panel starts inactive; its button has SoftPrice and HardPrice
                // children with their own labels.
                GameObject unlock = Child(panel, "UnlockPanel", false);
                Set(controller, "unlockPanel", unlock);
                Set(controller, "reachLevelLabel", Label(unlock, "ReachLevel"));
                Button unlockButton = AddChild<Button>(unlock, "UnlockButton");
                Set(controller, "purchaseUnlockButton", unlockButton);
                GameObject soft = Child(unlockButton.gameObject, "SoftPrice");
                GameObject hard = Child(unlockButton.gameObject, "HardPrice");
                Set(controller, "buttonSoft", soft);
                Set(controller, "buttonHard", hard);
                Set(controller, "unlockSoftPriceLabel", Label(soft, "Coins"));
                Set(controller, "unlockPriceLabel", Label(hard, "Cash"));

                // The morale page's item list picks its rider through this screen's team controller (WireMorale's MoraleItems).
                Transform moraleItems = ChildAt(tm, "MoralePage").transform.Find("MoraleItems");
                // Runs only when WireMorale made MoraleItems; otherwise the list gets no team
                // controller.
                if (moraleItems != null) Set(moraleItems.GetComponent(FindType("MoraleItemsListController")), "teamController", controller);

                // The rider market (also the training page's rider list).
                Component market = AddChild(replacePanel, "Market", "ReplacementController");
                Set(team, "replacmentController", market);
                Set(controller, "replacmentController", market);
                Set(market, "Tutorial", tutorial);
                Set(market, "teamManagementScreen", team);
                Set(market, "teamController", controller);
                Set(market, "initialFilter", "ALL");
                GameObject m = market.gameObject;
                MarketFilters(market);
                GameObject title = Child(m, "TrainingTitle", false);
                // The training title starts inactive with its fixed text.
                Label(title, "Title").text = "Choose a rider to train";
                Set(market, "trainingTitleContainer", title);
                Set(market, "scroller", CardsScroller(m, "MarketCards", cardPrefab, 2, 4, true));
                OnClick(Child(m, "MarketBack"), controller, "ToTeamManagment", false);

                // The riders page: the owned riders, each card opening the detail modal.
                Component riders = AddChild(ChildAt(tm, "RidersPage"), "MyRiders", "ReplacementController");
                Set(team, "myRidersController", riders);
                Set(riders, "Tutorial", tutorial);
                // The riders page has no filters or training title; these fields stay empty on
                // purpose.
                foreach (string f in new[] { "filtersContainer", "trainingTitleContainer", "aquireFilterButton", "allFilterButton", "goldFilterButton", "silverFilterButton", "bronzeFilterButton", "avaliableFilterButton" })
                {
                    EngineHost.LeaveNull(riders, f);
                }
                // Selling is on, and the list opens on OWNED where the market opens on ALL.
                Set(riders, "SellingCyclistsEnabled", true);
                Set(riders, "initialFilter", "OWNED");
                Set(riders, "teamManagementScreen", team);
                Set(riders, "teamController", controller);
                Set(riders, "scroller", CardsScroller(riders.gameObject, "RiderCards", cardPrefab, 2, 4, true));

                // The flag and jersey choosers.
                Component flags = AddChild(tm, "FlagSelection", "FlagSelectionScreen");
                Set(controller, "flagSelectionScreen", flags);
                Set(flags, "teamController", controller);
                Set(flags, "teamManagementScreen", team);
                Set(controller, "flagSelectionScreenRectTransform", flags.transform);
                // Three flags a row, two rows: one page holds the (six-flag) sheet.
                Set(flags, "scroller", CardsScroller(flags.gameObject, "FlagCards", CardPrefab("FlagCard", "FlagCardView"), 2, 3, true));
                OnClick(Child(flags.gameObject, "FlagBack"), controller, "ToTeamManagment", false);
                Component jerseys = AddChild(tm, "JerseyShop", "JerseyShop");
                Set(controller, "jerseyShop", jerseys);
                Set(jerseys, "teamController", controller);
                Set(jerseys, "teamManagementScreen", team);
                Set(controller, "jerseyShopRectTransform", jerseys.transform);
                // The jersey scroller is 2×4 with its own JerseyCard prefab.
                Set(jerseys, "scroller", CardsScroller(jerseys.gameObject, "JerseyCards", CardPrefab("JerseyCard", "JerseyCardView"), 2, 4, true));
                OnClick(Child(jerseys.gameObject, "JerseyBack"), controller, "ToTeamManagment", false);
            }

            // The modals.
            // Confirm buttons carry the price; the close buttons are the generic ones (WireModalButtons).
            Component buyCard = ActiveModal("BuyCardModal", "BuyCardModalController");
            if (buyCard != null)
            {
                GameObject m = buyCard.gameObject;
                // Only the confirm is wired here; the price label is read back from confirmButton
                // right after.
                ModalButtons(buyCard, "onConfirm", null);
                Set(buyCard, "PrefabCard", cardPrefab);
                Set(buyCard, "RectCardContainer", Child(m, "CardContainer").transform);
                Set(buyCard, "coinsLabel", Label(((Component)Get(buyCard, "confirmButton")).gameObject, "Price"));
                Set(buyCard, "loader", Child(m, "Loader", false));
            }

            Component change = ActiveModal("ChangeCardsModal", "ChangeCardsModalController");
            if (change != null)
            {
                // Its Start adds onConfirm to the confirm button itself.
                GameObject m = change.gameObject;
                // A plain Button is stored with no listener here.
                Set(change, "confirmButton", AddChild<Button>(m, "confirmButton"));
                Set(change, "PrefabCard", cardPrefab);
                Set(change, "RectCardContainer", Child(m, "CurrentRider").transform);
                Set(change, "RectCurrentCardContainer", Child(m, "NewRider").transform);
                Set(change, "averageLabel", Label(m, "NewAverage"));
                Set(change, "averageLabelDiff", Label(m, "AverageChange"));
            }

            // Only ActiveModal is called for this modal; no fields or buttons are set on it here.
            ActiveModal("PurchaseTeamsetModal", "PurchaseTeamsetModalController");

            Component buyJersey = ActiveModal("BuyJerseyModal", "BuyJerseyModal");
            if (buyJersey != null)
            {
                GameObject m = buyJersey.gameObject;
                ModalButtons(buyJersey, "onConfirm", null);
                // The jersey modal makes its own JerseyCard prefab, separate from the shop's.
                Set(buyJersey, "PrefabCard", CardPrefab("JerseyCard", "JerseyCardView"));
                Set(buyJersey, "RectCardContainer", Child(m, "CardContainer").transform);
                Set(buyJersey, "costLabel", Label(((Component)Get(buyJersey, "confirmButton")).gameObject, "Price"));
                Set(buyJersey, "loader", Child(m, "Loader", false));
            }

            Component cash = ActiveModal("NotEnoughCashModal", "NotEnoughCashModalController");
            // Skips the wiring when titleLabel is already set, so the labels and buttons are not
            // made a second time.
            if (cash != null && Get(cash, "titleLabel") == null)
            {
                GameObject m = cash.gameObject;
                ModalButtons(cash, "onConfirm", null);
                Set(cash, "titleLabel", Label(m, "Title"));
                Set(cash, "contentLabel", Label(m, "Content"));
                Set(cash, "buttonLabel", Label(((Component)Get(cash, "confirmButton")).gameObject, "Label"));
            }

            Component detail = ActiveModal("CyclistDetailModal", "CyclistDetailModal");
            if (detail != null)
            {
                GameObject m = detail.gameObject;
                // The detail modal's close button calls CustomClose.
                Set(detail, "buttonClose", OnClick(Child(m, "buttonClose"), detail, "CustomClose"));
                Set(detail, "cyclistNameTitleLabel", Label(m, "RiderName"));
                // Each triple is page name, click method and field prefix: Info gives
                // InfoPageButton to InfoClicked, infoButtonActive, infoButtonUnactive and
                // infoParent.
                foreach (string[] tab in new[] { new[] { "Info", "InfoClicked", "info" }, new[] { "Morale", "MoraleClicked", "morale" }, new[] { "Statistics", "StatisticsClicked", "statistics" } })
                {
                    Button b = OnClick(Child(m, tab[0] + "PageButton"), detail, tab[1]);
                    Set(detail, tab[2] + "ButtonActive", StateMark(b.gameObject, "Active", "tab-active", false));
                    Set(detail, tab[2] + "ButtonUnactive", StateMark(b.gameObject, "Inactive", "tab-inactive", true));
                    Set(detail, tab[2] + "Parent", Child(m, tab[0] + "Page", false));
                }
                // infoParent was just set in the loop above, so these reads back must follow it.
                GameObject info = ((GameObject)Get(detail, "infoParent"));
                foreach (string f in new[] { "specialityLabel", "rarityLabel", "ageLabel", "weightLabel", "heightLabel", "teamLabel", "nationalityLabel", "skillNameLabel", "skillTrainingLabel", "moraleLabel" })
                {
                    Set(detail, f, Label(info, f));
                }
                List<Component> gauges = new List<Component>();
                // Seven skill gauges, Skill1 to Skill7, each with Name and Value labels.
                for (int i = 1; i <= 7; i++)
                {
                    Component gauge = AddChild(info, "Skill" + i, "CyclistDetailsPopupSkillGauge");
                    Set(gauge, "skillLabel", Label(gauge.gameObject, "Name"));
                    Set(gauge, "skillValueLabel", Label(gauge.gameObject, "Value"));
                    gauges.Add(gauge);
                }
                SetList(detail, "skillGauges", gauges);
                GameObject morale = ((GameObject)Get(detail, "moraleParent"));
                Set(detail, "moraleValueLabel", Label(morale, "MoraleValue"));
                Set(detail, "moraleValueLabelShadow", Label(morale, "MoraleValueShadow"));
                Set(detail, "moraleZeroLabel", Label(morale, "NoMoraleInfluences"));
                GameObject moraleTable = Child(morale, "MoraleTable");
                moraleTable.AddComponent<GridLayoutGroup>();
                Set(detail, "moraleTable", moraleTable.transform);
                // The morale and competition table cells are prefabs holding only their cell
                // component.
                GameObject moraleCell = EngineHost.CreatePrefab("MoraleCell");
                Add(moraleCell, "CyclistDetailsMoraleTableCell");
                Set(detail, "moraleTextPrefab", moraleCell);
                GameObject statistics = ((GameObject)Get(detail, "statisticsParent"));
                Set(detail, "victoriesLabel", Label(statistics, "Victories"));
                Set(detail, "podiumsLabel", Label(statistics, "Podiums"));
                Set(detail, "statisticsNoDataLabel", Label(statistics, "NoData"));
                GameObject table = Child(statistics, "CompetitionsTable");
                table.AddComponent<GridLayoutGroup>();
                Set(detail, "table", table.transform);
                GameObject statCell = EngineHost.CreatePrefab("CompetitionCell");
                Add(statCell, "CyclistDetailsStatistisTableCell");
                Set(detail, "competitionsStatsPrefab", statCell);
            }
        }
    

        // ---- The multiplayer event and daily challenge screens (WeeklyScreen, DailyChallengeScreen) and the hub cards' entry buttons ----

        /// <summary>A child object named after each field of target whose type is a TMP text or an Image, carrying that widget.</summary>
        static void FieldWidgets(object target, GameObject parent)
        {
            // Only public instance fields whose type is exactly TextMeshProUGUI or Image get a
            // child named after the field; other fields are left as they are.
            foreach (System.Reflection.FieldInfo f in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                if (f.FieldType == typeof(TMPro.TextMeshProUGUI)) f.SetValue(target, Label(parent, f.Name));
                else if (f.FieldType == typeof(Image)) f.SetValue(target, AddChild<Image>(parent, f.Name));
            }
        }

        /// <summary>A leaderboard: an InfiniteVerticalScroll under page's "RowsView" making RankingDetailContainer rows from rowPrefab.</summary>
        static Component LeaderboardRows(GameObject page, string rowPrefab)
        {
            Component rows = AddChild(Child(page, "RowsView"), "Rows", "InfiniteVerticalScroll");
            // The row prefab is placeholder-filled and carries a RankingDetailContainer.
            Set(rows, "prefab", FilledPrefab(rowPrefab, "RankingDetailContainer"));
            return rows;
        }

        /// <summary>The participation bar of an event page (an Image and its ParticipationBarManager).</summary>
        static Component ParticipationBar(GameObject page)
        {
            GameObject bar = Child(page, "ParticipationBar");
            bar.AddComponent<Image>();
            // The bar object gets an Image and the returned manager.
            return Add(bar, "ParticipationBarManager");
        }

        /// <summary>The three participation-reward claim buttons (ClaimTier1..3, inactive) to target's OnRewardClaim.</summary>
        static List<GameObject> ClaimButtons(GameObject page, Component target)
        {
            List<GameObject> claims = new List<GameObject>();
            // ClaimTier1 to ClaimTier3 start inactive and all call the same OnRewardClaim with no
            // argument.
            for (int i = 1; i <= 3; i++) claims.Add(OnClick(Child(page, "ClaimTier" + i, false), target, "OnRewardClaim").gameObject);
            return claims;
        }

        /// <summary>The accepted-league marks (Bronze, Silver, Gold) under a child "AcceptedLeagues".</summary>
        static GameObject[] LeagueMarks(GameObject parent)
        {
            GameObject leagues = Child(parent, "AcceptedLeagues");
            // Returned in the order Bronze, Silver, Gold.
            return new[] { Child(leagues, "Bronze"), Child(leagues, "Silver"), Child(leagues, "Gold") };
        }

        /// <summary>A paged screen's NextButton and PrevButton (their listeners come from the screen's code).</summary>
        static void NextPrevButtons(Component screen)
        {
            // The buttons are plain children of the screen object.
            Set(screen, "nextButton", AddChild<Button>(screen.gameObject, "NextButton"));
            Set(screen, "prevButton", AddChild<Button>(screen.gameObject, "PrevButton"));
        }

        /// <summary>
        /// WeeklyScreen: its DraggedPanel pages in EWeeklyScreen order (my ranks: three jersey reward tables, each with a
        /// rider-card slot per tier and the CardRewardButton that opens CyclistCardRewardInfoModal, shown when a tier gives a
        /// rider card; leaderboards: jersey tabs and an InfiniteVerticalScroll of RankingDetailContainer rows; team selection:
        /// a TeamController; stage selection: WeeklyEventLaunchStage with the two stage buttons to OnLaunchStage(left), the
        /// participation bar and the three
        /// participation-reward claim buttons to OnRewardClaim), Next/Prev buttons (their listeners come from TransitionIn) and
        /// the three accepted-league marks. DailyChallengeScreen: its two pages (rank and leaderboard; team selection with the
        /// start button to StartGame, the participation bar and claim buttons to OnRewardClaim) and Next/Prev. The hub's event
        /// and challenge cards get their entry buttons (GoToLVL2 of their controller).
        /// </summary>
        static void WireEvents(GameObject canvas)
        {
            Component weekly = ScreenOn(canvas, "WeeklyEventScreen", "WeeklyScreen");
            if (weekly != null)
            {
                GameObject w = weekly.gameObject;
                GameObject pages;
                // Four pages in starterContents order: my ranks, leaderboards, team selection,
                // stage selection.
                Component panel = Dragged(w, "WeeklyPages", out pages);
                GameObject ranksPage = Child(pages, "MyRanksPage");
                GameObject boardPage = Child(pages, "LeaderboardsPage");
                GameObject teamPage = Child(pages, "TeamSelectionPage");
                GameObject stagePage = Child(pages, "StageSelectionPage");
                SetList(panel, "starterContents", new[] { ranksPage.transform, boardPage.transform, teamPage.transform, stagePage.transform });
                Set(weekly, "draggedPanel", panel);

                Component ranks = Add(ranksPage, "WeeklyEventMyRanksScreen");
                // JerseyRankLabels is a nested type of WeeklyEventMyRanksScreen, one instance per
                // jersey table.
                Type labelsType = FindType("WeeklyEventMyRanksScreen").GetNestedType("JerseyRankLabels");
                List<object> tables = new List<object>();
                // Pairs of table child and ranking name: GreenJersey with Sprint, YellowJersey
                // with Time, PolkaJersey with Mountain.
                foreach (string[] jersey in new[] { new[] { "GreenJersey", "Sprint" }, new[] { "YellowJersey", "Time" }, new[] { "PolkaJersey", "Mountain" } })
                {
                    object labels = Activator.CreateInstance(labelsType);
                    GameObject table = Child(ranksPage, jersey[0]);
                    // FieldWidgets creates the labels and icons on the table first; the loop below
                    // then moves the tier rider-card ones into their slots.
                    FieldWidgets(labels, table);
                    // Each tier's rider-card reward (count and icon) sits in its own slot, which the screen hides or shows.
                    foreach (string tier in new[] { "First", "Second", "Third" })
                    {
                        // SetParent with false keeps the moved widget's local transform; the cast
                        // assumes FieldWidgets filled the Label and Icon fields.
                        GameObject slot = Child(table, tier + "TierRiderCard");
                        ((Component)Get(labels, tier + "TierRewardCyclistLabel")).transform.SetParent(slot.transform, false);
                        ((Component)Get(labels, tier + "TierRewardCyclistIcon")).transform.SetParent(slot.transform, false);
                    }
                    // Field and method names come from the ranking: Sprint gives
                    // TextAboutGoldCardSprint, ButtonAboutGoldCardSprint and
                    // OnSprintRankingCardRewardClick; both objects start inactive.
                    Set(ranks, "TextAboutGoldCard" + jersey[1], Child(table, "TextAboutGoldCard", false));
                    Set(ranks, "ButtonAboutGoldCard" + jersey[1], OnClick(Child(table, "CardRewardButton", false), ranks, "On" + jersey[1] + "RankingCardRewardClick"));
                    tables.Add(labels);
                }
                SetList(ranks, "JerseyRankLabelsList", tables);
                Set(weekly, "WeeklyEventMyRanksScreen", ranks);

                Component cardInfo = ActiveModal("CyclistCardRewardInfoModal", "CyclistCardRewardInfoModal");
                if (cardInfo != null)
                {
                    // The card info modal makes its own rider card prefab.
                    Set(cardInfo, "PrefabCard", CyclistCardPrefab());
                    Set(cardInfo, "RectCardContainer", Child(cardInfo.gameObject, "CardContainer").transform);
                    Set(cardInfo, "AquiredChancesLabel", Label(cardInfo.gameObject, "ChancesLabel"));
                }

                Component board = Add(boardPage, "WeeklyEventMultiplayerRanking");
                Set(board, "rowContainer", LeaderboardRows(boardPage, "LeaderboardRow"));
                Set(board, "PlayerRank", AddChild(boardPage, "PlayerRank", "RankingDetailContainer"));
                GameObject jerseyTabs = Child(boardPage, "JerseyTabs");
                // The jersey tabs are listed Yellow, Green, Polka.
                SetList(board, "teamButtonList", new[] { "YellowTab", "GreenTab", "PolkaTab" }.Select(tab => Tab(jerseyTabs, tab, "TeamButtonsTabs")).ToList());
                Set(weekly, "WeeklyEventMultiplayerRanking", board);

                // The team selection page gets a career TeamController of its own.
                Set(weekly, "teamController", CareerTeamController(teamPage, "TeamController"));

                Component launch = Add(stagePage, "WeeklyEventLaunchStage");
                Set(launch, "weeklyScreen", weekly);
                Set(launch, "participationBar", ParticipationBar(stagePage));
                GameObject left = Child(stagePage, "LeftStage");
                GameObject right = Child(stagePage, "RightStage");
                // OnLaunchStage takes true for the left stage and false for the right one; each
                // side's lock starts inactive.
                OnClick(Child(left, "LeftStageButton"), launch, "OnLaunchStage", true);
                OnClick(Child(right, "RightStageButton"), launch, "OnLaunchStage", false);
                Set(launch, "LeftStageParent", left);
                Set(launch, "RightStageParent", right);
                Set(launch, "LeftStageLock", Child(left, "LeftStageLock", false));
                Set(launch, "RightStageLock", Child(right, "RightStageLock", false));
                SetList(launch, "ClaimButtons", ClaimButtons(stagePage, launch));
                Set(weekly, "WeeklyEventLaunchStage", launch);

                NextPrevButtons(weekly);
                // The weekly league marks sit on the screen root; the daily ones are on its team
                // page.
                SetList(weekly, "AcceptedLeaguesNotifications", LeagueMarks(w));
            }

            Component daily = ScreenOn(canvas, "DailyChallengeScreen", "DailyChallengeScreen");
            if (daily != null)
            {
                GameObject d = daily.gameObject;
                GameObject pages;
                Component panel = Dragged(d, "DailyPages", out pages);
                GameObject rankPage = Child(pages, "RankPage");
                GameObject teamPage = Child(pages, "TeamPage");
                SetList(panel, "starterContents", new[] { rankPage.transform, teamPage.transform });
                Set(daily, "draggedPanel", panel);

                Component rank = Add(rankPage, "DailyChallengeMyRankScreen");
                // The daily leaderboard uses its own DailyLeaderboardRow prefab.
                Set(rank, "rowContainer", LeaderboardRows(rankPage, "DailyLeaderboardRow"));
                Set(rank, "playerRank", AddChild(rankPage, "PlayerRank", "RankingDetailContainer"));
                Set(daily, "myRanksAndLeaderboards", rank);

                Component team = Add(teamPage, "DailyChallengeTeamSelectionScreen");
                Set(team, "dailyChallengeScreenReference", daily);
                Set(team, "teamController", CareerTeamController(teamPage, "TeamController"));
                Set(team, "participationBar", ParticipationBar(teamPage));
                // The start button calls the team selection screen's StartGame; its lock starts
                // inactive.
                OnClick(Child(teamPage, "StartChallengeButton"), team, "StartGame");
                Set(team, "startStageLock", Child(teamPage, "StartStageLock", false));
                SetList(team, "claimButtons", ClaimButtons(teamPage, team));
                SetList(team, "acceptedLeaguesNotifications", LeagueMarks(teamPage));
                Set(daily, "teamSelectionWithParticipationRewards", team);

                NextPrevButtons(daily);
            }

            // Each hub card is reached through MainScreen's prefab field and its controller; any
            // missing link skips that card, and a found one gets an entry button to GoToLVL2 on
            // its start page.
            Component main = Get(ComponentOf(canvas, "FENVALINScreenManager"), "MainScreen") as Component;
            foreach (string[] hubCard in new[] { new[] { "multiEventPrefab", "WeeklyEventController", "EnterEventButton" }, new[] { "dailyChallengePrefab", "DailyChallengeController", "EnterChallengeButton" } })
            {
                GameObject card = main == null ? null : Get(main, hubCard[0]) as GameObject;
                Component controller = card == null ? null : card.GetComponent(FindType(hubCard[1]));
                Component start = controller == null ? null : Get(controller, "StartScreen_LVL1") as Component;
                if (start != null) PrefabOnClick(Child(start.gameObject, hubCard[2]), controller, "GoToLVL2");
            }
        }

        /// <summary>
        /// A step-by-step menu tutorial (one of the Tutorial*ScreenController classes with its own list of step panels):
        /// inactive under parent, label and screen set, `steps` panels each a button to the class's Tapped.
        /// </summary>
        static Component TappedStepsTutorial(GameObject parent, string name, string typeName, string label, Component screen, string stepsField, int steps)
        {
            Component tutorial = TutorialPanel(parent, name, typeName, label, screen);
            List<GameObject> panels = new List<GameObject>();
            // Step panels are named from the tutorial: "SeasonsTutorial" gives
            // SeasonsTutorialStep1 to SeasonsTutorialStep5, each inactive and calling Tapped.
            for (int i = 1; i <= steps; i++) panels.Add(OnClick(Child(tutorial.gameObject, name + "Step" + i, false), tutorial, "Tapped").gameObject);
            SetList(tutorial, stepsField, panels);
            return tutorial;
        }

        /// <summary>
        /// The menu tutorials that follow the tutorial race, started on the hub (their Screen; each one's taps lead to the
        /// screen it explains) and held by the TutorialController's overlay object: the main tutorial (one step of two
        /// panels), then seasons (5 steps), leagues (5), jersey and flag (5) and morale (10, with its two blocker buttons); the
        /// TutorialController's list then holds every tutorial the scene has (the stage, objective, team and bike ones are
        /// placed by their screens' wiring). Runs after the other Wire methods.
        /// </summary>
        static void WireTutorials(GameObject canvas)
        {
            Component manager = ComponentOf(canvas, "FENVALINScreenManager");
            Component main = Get(manager, "MainScreen") as Component;
            Component controller = Get(manager, "TutorialController") as Component;
            // Without MainScreen or the tutorial controller no menu tutorial is made and
            // ListTutorial is not rebuilt.
            if (main == null || controller == null) return;
            // The panels sit on the TutorialController's object (the overlay it switches on), not on a screen: their taps
            // change screens.
            GameObject hub = controller.gameObject;

            // The main tutorial is made with "Step" as its steps field and 2 panels.
            NextStepTutorial(hub, "MainTutorial", "TutorialMainScreenController", "MAIN", main, "Step", 2);
            Component seasons = TappedStepsTutorial(hub, "SeasonsTutorial", "TutorialSeasonsScreenController", "SEASONS", main, "TutorialSteps", 5);
            Set(seasons, "SeasonsCustomTextLabel", Label(seasons.gameObject, "SeasonsText"));
            // CareerCardList was stored on MainScreen by WireHub, which runs before this method.
            Set(seasons, "CareersCardsListReference", Get(main, "CareerCardList"));
            TappedStepsTutorial(hub, "LeaguesTutorial", "TutorialLeaguesScreenController", "LEAGUES", main, "tutorialSteps", 5);
            TappedStepsTutorial(hub, "JerseyAndFlagTutorial", "TutorialTeamJerseyAndFlagScreenController", "JERSEY_AND_FLAG", main, "tutorialSteps", 5);
            Component morale = TappedStepsTutorial(hub, "MoraleTutorial", "TutorialMoraleScreenController", "MORALE", main, "tutorialSteps", 10);
            // The first blocker calls Tapped; the select-cyclist blocker is a plain Button.
            Set(morale, "blockerButton", OnClick(Child(morale.gameObject, "MoraleTutorialBlocker"), morale, "Tapped"));
            Set(morale, "blockerButtonSelectCyclistVersion", AddChild<Button>(morale.gameObject, "MoraleTutorialSelectCyclist"));

            // The rebuilt list keeps the existing entries first, then adds scanned ones.
            Type tutorialType = FindType("TutorialMainScreenController");
            System.Collections.IList list = Get(controller, "ListTutorial") as System.Collections.IList;
            List<Component> all = new List<Component>();
            if (list != null) foreach (object o in list) if (o != null) all.Add((Component)o);
            // Scans inactive objects too, under both the canvas and the TutorialController object.
            foreach (Component t in canvas.GetComponentsInChildren(typeof(Transform), true).Concat(hub.GetComponentsInChildren(typeof(Transform), true)))
            {
                Component c = t.GetComponent(tutorialType);
                // GetComponent with this type also matches subclasses; a component is added only
                // once and only when its Screen is set.
                if (c != null && !all.Contains(c) && Get(c, "Screen") != null) all.Add(c);
            }
            // The rebuilt list replaces the controller's ListTutorial.
            SetList(controller, "ListTutorial", all);
        }
}
}
