using System;
using System.Linq;
using FenvaLin.Player;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Career, energy and rest days, stamina, shop (store purchases), level-up.</summary>
    [Collection("engine")]
    public class CareerShopJobsTests
    {
        /// <summary>From a new team's first screen: the first stage of the first race through the stages screen's tutorial.</summary>
        static void StartFirstRace(Play p)
        {
            p.Tap("StartButton");
            p.Tap("TutorialNextButton");
            p.Tap("NextButton");
            p.Wait(1f);
            p.Tap("NextButton");
            p.Tap("ConfirmTeamButton");
            p.Tap("PlayStageButton");
            Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
        }

        static int Tickets { get { return GameDataManager.Instance.PlayerStateData.TourTickets; } }

        /// <summary>From the hub: the first career step, its race, the stages screen (objectives, bike, team confirmed), the stage's start.</summary>
        static void StartRaceFromHub(Play p)
        {
            p.Tap("HomeButton");
            p.Tap("CareerStepButton");
            p.Tap("EntryButton");
            p.PlayStage();
        }

        [Fact]
        public void CareerStepCompetitionAndStageShowTheObjectivesAndSkippingTheLastRaceEndsTheSeason()
        {
            using (Play p = Play.NewGame("CAREER CATS"))
            {
                p.Tap("HomeButton");
                p.Tap("CareerStepButton");
                p.Tap("EntryButton");
                Assert.True(p.Until(() => Text("ObjectivesPage/CompetitionName") == "Varnholm Criterium", 30f), p.Trouble());
                Assert.False(string.IsNullOrEmpty(Text("Objective1/description")));
                Assert.Equal("100", Text("softCurrencyReward/Soft"));

                // Leaving asks first; closing the question keeps the race.
                p.Tap("LeaveCompetitionButton");
                Assert.True(p.UntilActive("ConfirmModal", 5f), p.Trouble());
                Assert.Equal("Skip to Tour of Castrane?", Text("ConfirmModal/descriptionLabel"));
                p.Tap("ConfirmModal/buttonClose");
                p.Wait(1f);
                Assert.Equal(708, PlayerProfile.Instance.GetSeasonCurrentCompetitionId());

                p.Tap("LeaveCompetitionButton");
                p.Tap("ConfirmModal/confirmButton");
                Assert.True(p.Until(() => PlayerProfile.Instance.GetSeasonCurrentCompetitionId() == 102, 10f), p.Trouble());

                // The next career step's races: skip both; the last one ends the season.
                p.Wait(1.5f);
                Assert.StartsWith("called", p.Do("call CareersCardsList.Redirect 1"));
                Assert.True(p.Until(() => Text("CompetitionCard/CompetitionName") == "Tour of Castrane", 30f), p.Trouble());
                p.Tap("SkipCompetitionButton");
                p.Tap("ConfirmModal/confirmButton");
                Assert.True(p.Until(() => PlayerProfile.Instance.GetSeasonCurrentCompetitionId() == 103, 10f), p.Trouble());
                p.Wait(1f);
                p.Tap("SkipCompetitionButton");
                p.Tap("ConfirmModal/confirmButton");
                Assert.True(p.UntilActive("SeasonOverModal", 10f), p.Trouble());
                Assert.Equal(2, PlayerProfile.Instance.GetSeasonNumber());
                Assert.Equal(708, PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
            }
        }

        [Fact]
        public void ShopShowsTheCataloguePacksAndAnUnpaidPurchaseCreditsNothing()
        {
            using (Play p = Play.NewGame("SHOP SHREWS"))
            {
                p.Tap("HomeButton");
                p.Tap("ShopButton");
                Assert.True(p.Until(() => Host.GameHost.Active("FeaturedOfferPrefab(Clone)").Count == 3, 30f), p.Trouble());
                p.Wait(1f); // the screen's transition (it shows its first page again) ends before a tab is chosen

                p.Tap("SoftCurrencyTab");
                Assert.True(p.Until(() => Host.GameHost.Active("SoftCurrencyCardPrefab(Clone)").Count == 2, 10f), p.Trouble());
                Assert.Equal(new[] { "30000", "5000" }, Host.GameHost.Active("SoftCurrencyCardPrefab(Clone)/panelGold/Soft").Select(g => g.GetComponent<TMPro.TextMeshProUGUI>().text).OrderBy(t => t).ToArray());
                p.Tap("PacksTab");
                Assert.True(p.UntilActive("PacksCardPrefab(Clone)", 10f), p.Trouble());
                Assert.Equal("com.example.belvinia.starter1", Text("PacksCardPrefab(Clone)/panelPack/Title"));

                // The store stand-in answers unpaid: the purchase goes through the game's flow and nothing is credited.
                int soft = PlayerInventory.Instance.SoftCurrencyAmount;
                int hard = PlayerInventory.Instance.HardCurrencyAmount;
                p.Tap("HardCurrencyTab");
                p.Tap("BuyButton");
                Assert.True(p.Until(() => p.Server.Store.All("iap_transactions").Any(), 10f), p.Trouble());
                p.Wait(2f);
                Assert.Equal(soft, PlayerInventory.Instance.SoftCurrencyAmount);
                Assert.Equal(hard, PlayerInventory.Instance.HardCurrencyAmount);
                Assert.False(Play.IsActive("LoadingScreen"));

                // Restore shows the waiting overlay, runs (nothing bought to restore) and clears it once the inventory is reloaded.
                p.Tap("RestoreButton");
                Assert.True(Play.IsActive("LoadingScreen"));
                Assert.True(p.Until(() => !Play.IsActive("LoadingScreen"), 10f), p.Trouble());
                Assert.Equal(hard, PlayerInventory.Instance.HardCurrencyAmount);
            }
        }

        [Fact]
        public void AStorePaidPurchaseIsCreditedOnceAfterTheReceiptCheckAndInNoOtherWay()
        {
            using (Play p = Play.NewGame("PAID PUMAS"))
            {
                p.Tap("HomeButton");
                p.Tap("ShopButton");
                Assert.True(p.Until(() => Host.GameHost.Active("FeaturedOfferPrefab(Clone)").Count == 3, 30f), p.Trouble());
                p.Wait(1f);
                p.Tap("HardCurrencyTab");
                Assert.True(p.UntilActive("HardCurrencyCardPrefab(Clone)", 10f), p.Trouble());
                string product = Text("HardCurrencyCardPrefab(Clone)/panelMoney/Title");
                Belvinia.Entities.IAPPackage package = FenvaLin.ResourcesManagement.ItemDatabase.Instance.GetIAPShopList(FenvaLin.ResourcesManagement.IAPShopViewEnum.HardCurrency).Single(x => x.StoreID == product);
                long quantity = (long)package.AddedValues.Single(v => v.item_label == "C_HARD").quantity;
                Newtonsoft.Json.Linq.JToken items = p.Server.Store.All("inventories").Single()["items"];
                long hard = (long)items["C_HARD"];

                // The store pays, but its receipt is not signed with the store key: the server refuses it.
                UnityEngine.Purchasing.StandInStore.TestPayNextPurchase(product, "another-key");
                p.Tap("BuyButton");
                Assert.True(p.Until(() => p.Server.Store.All("iap_transactions").Any(t => (string)t["status"] == "rejected"), 10f), p.Trouble());
                p.Wait(2f);
                Assert.Equal(hard, (long)items["C_HARD"]);

                // A receipt signed with the store key: the package is credited, once.
                UnityEngine.Purchasing.StandInStore.TestPayNextPurchase(product, (string)p.Server.Catalogue.Config["store_key"]);
                p.Tap("BuyButton");
                Assert.True(p.Until(() => PlayerInventory.Instance.HardCurrencyAmount == hard + quantity, 10f), p.Trouble());
                p.Wait(2f);
                Assert.Equal(hard + quantity, (long)items["C_HARD"]);

                // The same package as a plain transaction without a price (no receipt) is refused.
                Exception refused = null;
                bool answered = false;
                BelviniaManager.Instance.BuyItemPackage(new Belvinia.Entities.ItemPackage { id = package.id, label = package.label }, new Belvinia.Entities.Price(),
                    t => answered = true, ex => { refused = ex; answered = true; });
                Assert.True(p.Until(() => answered, 10f), p.Trouble());
                Assert.NotNull(refused);
                Assert.Equal(hard + quantity, (long)items["C_HARD"]);
            }
        }

        [Fact]
        public void ClaimingTheFirstRaceRewardRaisesTheLevelShowsItAndGrantsTheLevelReward()
        {
            using (Play p = Play.NewGame("LEVEL LYNXES"))
            {
                StartFirstRace(p);
                // Back in the menu (here: the game launched again) the stages screen offers the first race's reward.
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                int soft = PlayerInventory.Instance.SoftCurrencyAmount;
                Assert.Equal(1, GameDataManager.Instance.PlayerStateData.Level);
                p.Tap("ClaimButton");
                Assert.True(p.UntilActive("LevelUpModal", 10f), p.Trouble());
                Assert.Equal("2", Text("LevelUpModal/LevelReached"));
                Assert.Equal(2, GameDataManager.Instance.PlayerStateData.Level);
                Assert.True(p.Until(() => PlayerInventory.Instance.SoftCurrencyAmount == soft + 100, 10f), p.Trouble());
                Assert.Equal(soft + 100, p.Count("C_SOFT"));
            }
        }
        [Fact]
        public void RaceStartsSpendTourTicketsWhichRefillWithTimeAndCanBeBoughtWhenNoneAreLeft()
        {
            using (Play p = Play.NewGame("TICKET TOADS"))
            {
                Assert.Equal(3, Tickets);
                StartFirstRace(p);
                Assert.Equal(2, Tickets);

                // The stages screen shows the tickets and the time to the next one.
                p.Restart();
                Assert.True(p.Until(() => Text("Stamina/TourTickets") == "2/3", 60f), p.Trouble());
                Assert.StartsWith("01:5", Text("RefillTimer/NextTicketIn"));
                p.Tap("ClaimButton");
                p.Tap("LevelUpModal/confirmButton");
                p.Tap("TutorialNextButton");
                Assert.Equal("called FENVALINScreenManager.ToMainHub", p.Do("call FENVALINScreenManager.ToMainHub"));

                StartRaceFromHub(p);
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.Equal(1, Tickets);
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                StartRaceFromHub(p);
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.Equal(0, Tickets);

                // None left: the start opens the not-enough-stamina modal instead of the race; a refill costs 20 hard currency.
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                int hard = PlayerInventory.Instance.HardCurrencyAmount;
                StartRaceFromHub(p);
                Assert.True(p.UntilActive("NotEnoughStaminaModal", 10f), p.Trouble());
                Assert.Equal("MainMenu", EngineHost.ActiveScene);
                Assert.Equal("20", Text("NotEnoughStaminaModal/refilValue"));
                p.Tap("NotEnoughStaminaModal/confirmButton");
                Assert.True(p.Until(() => PlayerInventory.Instance.HardCurrencyAmount == hard - 20, 10f), p.Trouble());
                Assert.Equal(3, Tickets);
                Assert.Equal(hard - 20, p.Count("C_HARD"));

                // A spent ticket comes back once its refill time (120 minutes) has passed on the server's clock.
                p.Tap("PlayStageButton");
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.Equal(2, Tickets);
                p.Server.Clock = () => System.DateTime.UtcNow.AddMinutes(121);
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                Assert.True(p.Until(() => { GameDataManager.Instance.PlayerStateData.CheckTourTicketRefill(); return Tickets == 3; }, 30f), p.Trouble());
            }
        }
        /// <summary>
        /// A player past the tutorials (the last menu tutorial records step 7) leaves the season's first race and starts the
        /// next one, Tour of Castrane, whose opening time trial the menu simulates; back on its stages screen.
        /// </summary>
        static void ToTourAfterItsTimeTrial(Play p)
        {
            // The season's first race is left; the next one opens with a time trial, simulated in the menu.
            p.Tap("CareerStepButton");
            p.Tap("EntryButton");
            p.Tap("LeaveCompetitionButton");
            p.Tap("ConfirmModal/confirmButton");
            Assert.True(p.Until(() => PlayerProfile.Instance.GetSeasonCurrentCompetitionId() == 102, 10f), p.Trouble());
            p.Wait(1.5f);
            p.Do("call CareersCardsList.Redirect 1");
            p.Tap("LetsGoButton");
            Assert.True(p.Until(() => Text("ObjectivesPage/CompetitionName") == "Tour of Castrane", 30f), p.Trouble());
            p.PlayStage();
        }

        [Fact]
        public void AfterTheOpeningTimeTrialTheRestDayLetsRidersBeReplaced()
        {
            using (Play p = Play.Veteran("REST RAVENS"))
            {
                ToTourAfterItsTimeTrial(p);
                Assert.True(p.Until(() => Text("RestDay/ReplacementsLeft") == "2", 60f), p.Trouble());
                CompetitionStateData race = GameDataManager.Instance.CareerStateData.FindCompetition(102);
                Assert.Equal(2, race.CurrentEtapeNumber);
                Assert.True(race.CanReplaceCyclists());
                Assert.Equal("Keep your team", Text("RestDay/RestDayConfirmLabel"));

                // A rider of the race team is replaced by a new one bought from the rider list (one replacement used).
                const string restCards = "RestDayTeam/TeamList/CyclistCard(Clone)";
                const string marketCards = "StageMarketCards/Cards/CyclistCard(Clone)";
                Assert.True(p.Until(() => Host.GameHost.Pick(restCards + "/CardActionButton#1").Count > 0, 10f), p.Trouble());
                Assert.StartsWith("tapped", p.Do("tap " + restCards + "/CardActionButton#1"));
                Assert.True(p.Until(() => Names(marketCards).Contains("Fabio Rennet"), 10f), p.Trouble());
                Assert.StartsWith("tapped", p.Do("tap " + marketCards + "/CardActionButton#" + (Names(marketCards).IndexOf("Fabio Rennet") + 1)));
                p.Tap("BuyCardModal/confirmButton");
                p.Tap("ChangeCardsModal/confirmButton");
                Assert.True(p.Until(() => race.ReplacementsLeft == 1, 10f), p.Trouble());
                Assert.Contains(race.PlayerTeam.Cyclists, c => c.StaticData.Name == "Fabio Rennet");
                Assert.True(p.Until(() => Text("RestDay/ReplacementsLeft") == "1", 10f), p.Trouble());

                // Keeping the team ends the rest day: no more replacements until the next one.
                p.Tap("RestDayConfirmButton");
                Assert.True(p.Until(() => !race.CanReplaceCyclists(), 5f), p.Trouble());
                Assert.True(Play.IsActive("RestDay/Blocker"));
            }
        }
        [Fact]
        public void AfterARaceStageTheEnergyPointsAreOfferedBeforeTheNextStageAndSpentOnARider()
        {
            using (Play p = Play.Veteran("ENERGY EELS"))
            {
                ToTourAfterItsTimeTrial(p);
                p.Tap("RestDayConfirmButton");
                CompetitionStateData race = GameDataManager.Instance.CareerStateData.FindCompetition(102);
                Assert.Equal(0, race.EnergyPointsAvailable);

                // Stage 2 is raced (no energy points yet: no alert); its end gives the team 12 energy points.
                p.Wait(1f);
                p.Tap("PlayStageButton");
                Assert.True(p.UntilScene("Gameplay", 60f), p.Trouble());
                Assert.True(p.Until(() => Text("GameLoaderScreen/LabelLoader") == "Start", 60f), p.Trouble());
                p.Do("tap StartButton");
                Assert.True(p.UntilActive("FastForwardButton", 30f), p.Trouble());
                p.Do("tap FastForwardButton");
                Assert.True(p.UntilActive("ContinueButton", 600f), p.Trouble());
                p.Do("tap ContinueButton");
                Assert.True(p.UntilScene("MainMenu", 60f), p.Trouble());
                race = GameDataManager.Instance.CareerStateData.FindCompetition(102);
                Assert.Equal(12, race.EnergyPointsAvailable);
                Assert.True(race.IsAnyCyclistNotFullEnergy());

                // Starting stage 3 with points left: the alert instead of the race; its confirm leads to the energy page.
                Assert.True(p.UntilActive("PlayStageButton", 30f), p.Trouble());
                p.Wait(1f);
                p.Tap("PlayStageButton");
                Assert.True(p.UntilActive("EnergyAlertModal", 10f), p.Trouble());
                Assert.Equal("12", Text("EnergyAlertModal/EnergyPointsLeft"));
                Assert.Equal("MainMenu", EngineHost.ActiveScene);
                p.Tap("EnergyAlertModal/confirmButton");
                float before = race.PlayerTeam.Cyclists[0].Energy;
                p.Tap("FillButton1/button");
                Assert.True(p.Until(() => race.EnergyPointsAvailable == 11, 10f), p.Trouble());
                Assert.True(race.PlayerTeam.Cyclists[0].Energy > before);
            }
        }
    }
}
