using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>Upgrading a bike part, training a rider, morale items (buy, give).</summary>
    [Collection("engine")]
    public class BikeTrainingMoraleTests
    {
        /// <summary>The first rider card of the rider list that the team screen slides in (its ReplacementController).</summary>
        const string RiderCard = "MarketCards/Cards/CyclistCard(Clone)/CardActionButton";

        /// <summary>The rider's stored morale for one influence (the CyclistsMorale relation the game keeps on the server).</summary>
        static int Morale(Play p, int cyclistId, MoraleInfluenceType influence)
        {
            JObject element = p.Server.Store.All("relation_elements").SingleOrDefault(e => (string)e["relation_type"] == "CyclistsMorale");
            JToken value = element == null ? null : element["properties"]["CyclistMorale_" + cyclistId]?["morale_" + (int)influence];
            return value == null ? 0 : int.Parse((string)value);
        }

        [Fact]
        public void MoraleItemsAreBoughtAndGivenToARiderUntilHisMoraleIsFull()
        {
            using (Play p = Play.NewGame("MORALE BOOSTERS"))
            {
                // No items yet: the morale page sends to the shop's morale page; buying there takes soft currency.
                Assert.StartsWith("called", p.Do("call FENVALINScreenManager.ToTeam 2"));
                Assert.True(p.UntilActive("GoToShopButton"), p.Trouble());
                p.Wait(1f);
                p.Do("tap GoToShopButton");
                Assert.True(p.Until(() => Text("MoraleShopPage/Scroller/Cards/MoraleItemCard(Clone)/ItemName") == "Spa"), p.Trouble());
                p.Do("tap MoraleOfferButton");
                Assert.True(p.UntilActive("MoraleItemBuyConfirmationPopup"), p.Trouble());
                Assert.Equal("10", Text("MoraleItemBuyConfirmationPopup/confirmButton/Price"));
                p.Do("tap MoraleItemBuyConfirmationPopup/confirmButton");
                Assert.True(p.Until(() => p.Count("Morale_Spa") == 5 && !Play.IsActive("MoraleItemBuyConfirmationPopup")), p.Trouble());
                Assert.Equal(990, p.Count("C_SOFT"));

                // Back on the morale page: choose a rider from the rider list, then give him a spa.
                p.Do("call FENVALINScreenManager.ToTeam 2");
                Assert.True(p.UntilActive("ChooseRiderButton"), p.Trouble());
                p.Wait(1f);
                p.Do("tap ChooseRiderButton");
                Assert.True(p.UntilActive(RiderCard), p.Trouble());
                p.Do("tap " + RiderCard);
                Assert.True(p.Until(() => (Text("AssignTo") ?? "").StartsWith("Give to ")), p.Trouble());
                int rider = ((CyclistCardView)Play.Component("MoraleController").GetComponentInChildren(typeof(CyclistCardView))).cyclistModel.StaticData.CyclistId;
                Assert.Equal("x5", Text("MoraleItems/Scroller/Cards/MoraleItemCard(Clone)/Quantity"));
                p.Do("tap MoraleItemButton");
                Assert.True(p.Until(() => p.Count("Morale_Spa") == 4 && Morale(p, rider, MoraleInfluenceType.SPA) == 10), p.Trouble());
                Assert.True(p.Until(() => Text("MoraleItems/Scroller/Cards/MoraleItemCard(Clone)/Quantity") == "x4"), p.Trouble());
                // (the first save creates the rider's morale record, which the game keeps for the next one)
                p.Wait(2f);

                // Two more reach the bronze league's maximum (30); a fourth is refused and nothing is spent.
                p.Do("tap MoraleItemButton");
                Assert.True(p.Until(() => p.Count("Morale_Spa") == 3), p.Trouble());
                p.Wait(1f);
                p.Do("tap MoraleItemButton");
                Assert.True(p.Until(() => p.Count("Morale_Spa") == 2 && Morale(p, rider, MoraleInfluenceType.SPA) == 30), p.Trouble());
                p.Wait(1f);
                p.Do("tap MoraleItemButton");
                Assert.True(p.UntilActive("InfoModal"), p.Trouble());
                Assert.Equal("Morale is full", Text("InfoModal/titleLabel"));
                p.Wait(1f);
                Assert.Equal(2, p.Count("Morale_Spa"));
                Assert.Equal(30, Morale(p, rider, MoraleInfluenceType.SPA));

                // A morale load that finds no server leaves no second record behind at the next save.
                p.StopServer();
                BelviniaCyclistMoraleManager offline = new BelviniaCyclistMoraleManager();
                offline.LoadData();
                Assert.True(p.UntilActive("NoInternetModal", 30f), p.Trouble());
                p.StartServer();
                offline.UpdateCyclistMoraleData(offline.GetCyclistMoraleData(rider));
                p.Wait(3f);
                Assert.Single(p.Server.Store.All("relation_elements"), e => (string)e["relation_type"] == "CyclistsMorale");
            }
        }

        [Fact]
        public void TrainingStartsSpeedsUpFinishesWithBenefitsAndASlotIsUnlocked()
        {
            using (Play p = Play.NewGame("TRAINERS"))
            {
                Assert.StartsWith("called", p.Do("call FENVALINScreenManager.ToTeam 0"));
                Assert.True(p.UntilActive("AddButton"), p.Trouble());
                p.Wait(1f);

                // A free slot: the owned riders to choose from, then the training offer for the first one.
                Assert.Equal("tapped AddButton", p.Do("tap AddButton"));
                Assert.True(p.UntilActive(RiderCard), p.Trouble());
                Assert.Equal("tapped " + RiderCard, p.Do("tap " + RiderCard));
                Assert.True(p.UntilActive("ChoiceTrainingModal"), p.Trouble());
                Assert.Equal("To level 1", Text("ChoiceTrainingModal/ToLevel"));
                Assert.Equal("100", Text("ChoiceTrainingModal/confirmButton/TrainingPrice"));
                Assert.Equal("00:01:00", Text("ChoiceTrainingModal/Duration"));

                // Starting it: the server holds the running training, the price is paid, the slot counts down.
                p.Do("tap ChoiceTrainingModal/confirmButton");
                Assert.True(p.UntilActive("SpeedUpButton"), p.Trouble());
                JObject training = p.Server.Store.All("states").Single();
                Assert.False((bool)training["reward_received"]);
                Assert.Equal(900, p.Count("C_SOFT"));

                // Speeding it up costs hard currency and ends the countdown; the benefits are then offered.
                p.Do("tap SpeedUpButton");
                Assert.True(p.UntilActive("BenefitsButton"), p.Trouble());
                Assert.True(p.Count("C_HARD") < 50);
                int hard = p.Count("C_HARD");
                p.Do("tap BenefitsButton");
                Assert.True(p.UntilActive("BenefitsTrainingModal"), p.Trouble());
                Assert.Equal("+1.00", Text("BenefitsTrainingModal/FlatBenefit/Gain"));

                // Taking them finishes the training: the rider's benefits are stored and the slot is free again.
                p.Do("tap BenefitsTrainingModal/confirmButton");
                Assert.True(p.Until(() => !Play.IsActive("BenefitsTrainingModal") && Play.IsActive("AddButton")), p.Trouble());
                Assert.True((bool)p.Server.Store.All("states").Single()["reward_received"]);
                JObject benefits = p.Server.Store.All("relation_elements").Single(e => (string)e["relation_type"] == "TrainingBenefitsRelation");
                Assert.Equal(1, (int)((JObject)benefits["properties"]).Properties().Single().Value["trainings"]);

                // The next slot is unlocked for hard currency (30); the one after it (60) is more than is left.
                Assert.Equal("30", Text("UnlockSlotButton/UnlockPrice"));
                p.Do("tap UnlockSlotButton");
                Assert.True(p.Until(() => Host.GameHost.Active("AddButton").Count == 2), p.Trouble());
                Assert.Equal(hard - 30, p.Count("C_HARD"));
                Assert.Equal(1, p.Count("TrainingSlots_2"));
                p.Wait(1f);
                Assert.Equal("60", Text("UnlockSlotButton/UnlockPrice"));
                p.Do("tap UnlockSlotButton");
                Assert.True(p.UntilActive("NotEnoughCashModal"), p.Trouble());
                Assert.Equal(hard - 30, p.Count("C_HARD"));
                Assert.Equal(0, p.Count("TrainingSlots_3"));
            }
        }

        [Fact]
        public void BikePartUpgradeRaisesTheLevelTakesHardCurrencyAndIsRefusedWhenShort()
        {
            using (Play p = Play.NewGame("BIKE MAKERS"))
            {
                Assert.StartsWith("called", p.Do("call FENVALINScreenManager.ToBike"));
                Assert.True(p.Until(() => Text("FramePanel/PartLevel") == "1/3"), p.Trouble());
                Assert.Equal(50, p.Count("C_HARD"));

                // The buy panel and the upgrade modal show the next level and its price.
                p.Wait(1f);
                Assert.Equal("tapped FramePanel", p.Do("tap FramePanel"));
                Assert.True(p.UntilActive("UpgradeButton"), p.Trouble());
                Assert.Equal("Level 2/3", Text("BuyPanel/NextLevel"));
                Assert.Equal("15", Text("UpgradeButton/UpgradePrice"));
                Assert.Equal("tapped UpgradeButton", p.Do("tap UpgradeButton"));
                Assert.True(p.UntilActive("BikePartUpgradeModal"), p.Trouble());
                Assert.Equal("Level2", Text("BikePartUpgradeModal/NextLevel"));
                // A stat the frame does not raise shows its current value in the upgraded column too.
                Assert.Equal(Text("BikePartUpgradeModal/cardio/value"), Text("BikePartUpgradeModal/cardio/value#2"));

                // Buying takes the hard currency on the server and raises the part's level on screen.
                Assert.Equal("tapped BikePartUpgradeModal/confirmButton", p.Do("tap BikePartUpgradeModal/confirmButton"));
                Assert.True(p.Until(() => Text("FramePanel/PartLevel") == "2/3"), p.Trouble());
                Assert.Equal(35, p.Count("C_HARD"));
                Assert.Equal(1, p.Count("Frame_2"));

                p.Wait(1f);
                p.Do("tap FramePanel");
                Assert.True(p.UntilActive("UpgradeButton"), p.Trouble());
                p.Do("tap UpgradeButton");
                Assert.True(p.UntilActive("BikePartUpgradeModal"), p.Trouble());
                p.Do("tap BikePartUpgradeModal/confirmButton");
                Assert.True(p.Until(() => Text("FramePanel/PartLevel") == "3/3"), p.Trouble());
                Assert.Equal(5, p.Count("C_HARD"));

                // 5 hard currency left, the handlebar costs 15: the not-enough-cash modal instead, nothing taken.
                p.Wait(1f);
                p.Do("tap HandlebarPanel");
                Assert.True(p.UntilActive("UpgradeButton"), p.Trouble());
                p.Do("tap UpgradeButton");
                Assert.True(p.UntilActive("BikePartUpgradeModal"), p.Trouble());
                p.Do("tap BikePartUpgradeModal/confirmButton");
                Assert.True(p.UntilActive("NotEnoughCashModal"), p.Trouble());
                p.Wait(1f);
                Assert.Equal("1/3", Text("HandlebarPanel/PartLevel"));
                Assert.Equal(5, p.Count("C_HARD"));
                Assert.Equal(0, p.Count("Handlebar_2"));
            }
        }
    }
}
