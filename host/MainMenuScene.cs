// The MainMenu scene as the host builds it (its root components, screens, modals and the listeners the scene wires).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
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
            Modals(MainMenuModals);
            GameObject canvas = Root("MainMenuCanvas");
            Component manager = Add(canvas, "FENVALINScreenManager");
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
                Component screen = AddChild(canvas, screens[i], screens[i + 1], false);
                screenList.Add(screen);
                if (screen != null && i < 18) Set(manager, screens[i], screen);
            }
            if (manager != null) SetList(manager, "screenList", screenList);
            Set(manager, "topUI", Add(Root("MainHUD"), "MainHUD"));
            Set(manager, "PlayerSurveyHandler", Add(Root("PlayerSurveyHandler"), "PlayerSurveyHandler"));
            Set(manager, "TutorialController", Add(Root("TutorialController"), "TutorialController"));
        }
    }
}
