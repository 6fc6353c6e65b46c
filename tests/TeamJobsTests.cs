/*
 * Exercises the team screens: the starting team, team sets, rider details, the rider market, and
 * the flag and jersey pickers. Each test starts a new game under its own team name and drives the
 * UI by object paths. It then checks results in up to three places: the cards shown, the in-memory
 * GameDataManager state, and the server store's profile properties and item counts. The private
 * helpers share those paths; OpenTeamPage must run before ToMarket, whose slot numbers refer to
 * the team list it shows. Purchases are traced against what a new game holds (50 hard currency,
 * and soft currency that a 1000-coin buy spends to zero), so the buys within a test depend on
 * their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>
    /// The starting team, team sets (swap, unlock), rider details, the rider market (filters, buy, replace) and the team
    /// flag and jersey.
    /// </summary>
    [Collection("engine")]
    public class TeamJobsTests
    {
        /// <summary>
        /// Path to the cards in the team list; a #n suffix picks the n-th match, counted from 1.
        /// </summary>
        const string TeamCards = "TeamPanel/TeamList/CyclistCard(Clone)";
        /// <summary>
        /// Path to the cards in the rider list that opens from a team slot.
        /// </summary>
        const string MarketCards = "MarketCards/Cards/CyclistCard(Clone)";

        /// <summary>
        /// Name of the sprite on the Image of the first object matching objectName, or null when
        /// there is no object, no Image or no sprite; the flag and jersey checks compare it with a
        /// nation or a jersey id.
        /// </summary>
        static string Sprite(string objectName)
        {
            GameObject g = GameHost.Pick(objectName).FirstOrDefault();
            UnityEngine.UI.Image image = g == null ? null : g.GetComponent<UnityEngine.UI.Image>();
            return image == null || image.sprite == null ? null : image.sprite.name;
        }

        /// <summary>Taps the card under cards that shows name.</summary>
        static string TapCard(Play p, string cards, string name)
        {
            // The card's position in the displayed order selects its button, so index 0 becomes
            // #1; a missing name fails with the trouble text instead of tapping the wrong card.
            int i = Names(cards).IndexOf(name);
            Assert.True(i >= 0, name + " not shown; " + p.Trouble());
            string done = p.Do("tap " + cards + "/CardActionButton#" + (i + 1));
            Assert.StartsWith("tapped", done);
            return done;
        }

        static string ProfileProperty(Play p, string name)
        {
            // Single throws unless the store holds exactly one profile; a missing property gives
            // null.
            return (string)p.Server.Store.All("profiles").Single()["properties"][name];
        }

        /// <summary>The ids of the jerseys the profile owns (the default club jersey included).</summary>
        static string[] Bought(Play p)
        {
            // A missing property becomes an empty string, so the split gives one empty id and
            // Contains checks fail instead of throwing; for example "1,8" gives ["1", "8"].
            return (ProfileProperty(p, "BoughtJerseysIds") ?? "").Split(',');
        }

        /// <summary>The rider id in a slot of a team set as saved on the server (profile property PlayerStateData, nested JSON).</summary>
        static int SavedRiderId(Play p, int team, int slot)
        {
            string state = ProfileProperty(p, "PlayerStateData");
            // With no saved state yet, -1 lets a polling check keep waiting.
            if (state == null) return -1;
            // PlayerStateData is JSON whose PlayerTeamData_<team> value is itself a JSON string;
            // inside it, each C_<slot> is another JSON string whose D field holds the rider id, so
            // each level is parsed in turn.
            JObject teamData = JObject.Parse((string)JObject.Parse(state)["PlayerTeamData_" + team]);
            return (int)JObject.Parse((string)teamData["C_" + slot])["D"];
        }

        static List<string> TeamNames(int team)
        {
            // Team order as held in memory, for comparing with the cards on screen.
            return GameDataManager.Instance.PlayerStateData.TeamDataList[team].Cyclists.Select(c => c.StaticData.Name).ToList();
        }

        static void OpenTeamPage(Play p)
        {
            // Opens the team screen through the screen manager's ToTeam call instead of a tap; Do
            // answers with text starting "called" when the call succeeds.
            Assert.StartsWith("called", p.Do("call FENVALINScreenManager.ToTeam 1"));
            Assert.True(p.UntilActive(TeamCards + "/CardActionButton"), p.Trouble());
            // A settling pause after the cards appear.
            p.Wait(1f);
        }

        /// <summary>Taps the team card at index slot and waits for the rider list (the market).</summary>
        static void ToMarket(Play p, int slot)
        {
            // slot counts from 0 and the #n suffix from 1.
            Assert.StartsWith("tapped", p.Do("tap " + TeamCards + "/CardActionButton#" + (slot + 1)));
            // The market counts as ready once any card name is shown.
            Assert.True(p.Until(() => Names(MarketCards).Count > 0), p.Trouble());
            p.Wait(1f);
        }

        [Fact]
        public void StartingTeamShowsFiveRidersAndTheirAverageAndStartGoesToTheStages()
        {
            using (Play p = Play.NewGame("STARTERS"))
            {
                Assert.True(p.UntilActive("ShowTeamScreen/StartButton"), p.Trouble());
                List<CyclistData> team = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists;
                Assert.Equal(team.Take(5).Select(c => c.StaticData.Name), Names("ShowTeamScreen/Cards/CyclistCard(Clone)"));
                // The shown average is the floor of the mean overall value of the first five
                // riders; for example overalls summing to 352 give 70.4, shown as 70.
                Assert.Equal(Math.Floor(team.Take(5).Sum(c => c.GetOverallValue()) / 5).ToString(), Text("ShowTeamScreen/Average"));

                Assert.Equal("tapped StartButton", p.Do("tap StartButton"));
                // Start leads to the stages: StagesScreen exists and the team screen is no longer
                // active.
                Assert.True(p.Until(() => Play.Component("StagesScreen") != null && !Play.IsActive("ShowTeamScreen")), p.Trouble());

                // Back on the team screen: the same five cards, not five more.
                Assert.StartsWith("called", p.Do("call FENVALINScreenManager.PrevScreen"));
                Assert.True(p.UntilActive("ShowTeamScreen/StartButton"), p.Trouble());
                // The cards are counted after a pause, so any cards created late are included in
                // the count.
                p.Wait(1f);
                Assert.Equal(5, Names("ShowTeamScreen/Cards/CyclistCard(Clone)").Count);
            }
        }

        [Fact]
        public void TeamSetsSwapRidersAndUnlockTheNextSetUntilTheCurrencyRunsOut()
        {
            using (Play p = Play.NewGame("SWAPPERS"))
            {
                OpenTeamPage(p);
                List<string> before = Names(TeamCards);
                // Before any change, the screen's order matches team set 0 in memory.
                Assert.Equal(TeamNames(0), before);

                // The first card, then a rider of the same team in the list: the two change places.
                ToMarket(p, 0);
                // Tapping the third team rider in the list, after picking the first card, makes
                // the two trade places.
                Assert.StartsWith("tapped", TapCard(p, MarketCards, before[2]));
                // Expected order: slots 0 and 2 exchanged, the rest unchanged.
                List<string> swapped = new List<string>(before);
                swapped[0] = before[2];
                swapped[2] = before[0];
                Assert.True(p.Until(() => Names(TeamCards).SequenceEqual(swapped)), p.Trouble());
                Assert.Equal(swapped, TeamNames(0));
                // Static-data id of the rider now in slot 0, used to check the saved state.
                int firstId = GameDataManager.Instance.CyclistsStaticDataList.Single(c => c.Name == before[2]).CyclistId;
                // The server save can lag behind the screen, so the saved slot is polled for up to
                // 30 seconds.
                Assert.True(p.Until(() => SavedRiderId(p, 0, 0) == firstId, 30f), p.Trouble());

                // Set 2 is offered for 50 hard currency (all the player has): bought, it shows its riders.
                p.Wait(1f);
                Assert.Equal("tapped TeamSet2", p.Do("tap TeamSet2"));
                Assert.True(p.UntilActive("UnlockButton"), p.Trouble());
                Assert.Equal("50", Text("UnlockButton/HardPrice/Cash"));
                Assert.Equal("tapped UnlockButton", p.Do("tap UnlockButton"));
                // Bought means a TeamSlot_2 count of one, set 2 marked as selected and the unlock
                // panel closed.
                Assert.True(p.Until(() => p.Count("TeamSlot_2") == 1 && Play.IsActive("TeamSet2/Selected") && !Play.IsActive("UnlockPanel")), p.Trouble());
                // The 50 paid was the whole hard balance, which is now zero.
                Assert.Equal(0, p.Count("C_HARD"));
                Assert.True(p.Until(() => Names(TeamCards).Count == 5), p.Trouble());

                // Set 3 costs 100: refused with the not-enough-cash modal, nothing bought.
                p.Wait(1f);
                p.Do("tap TeamSet3");
                Assert.True(p.UntilActive("UnlockButton"), p.Trouble());
                Assert.Equal("100", Text("UnlockButton/HardPrice/Cash"));
                p.Do("tap UnlockButton");
                Assert.True(p.UntilActive("NotEnoughCashModal"), p.Trouble());
                Assert.Equal("Not enough coins", Text("NotEnoughCashModal/Title"));
                // A refused purchase adds no TeamSlot_3.
                Assert.Equal(0, p.Count("TeamSlot_3"));
            }
        }

        [Fact]
        public void RiderDetailsShowInfoMoraleAndStatisticsPages()
        {
            using (Play p = Play.NewGame("DETAILS"))
            {
                // The statistics relation as the game writes it after races: two victories, two competitions ridden.
                CyclistStaticData data = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Cyclists[0].StaticData;
                // Values are strings; participations and bestRanks are comma-ended lists of
                // competition id and number, so 708:4 means four races in competition 708 and
                // 708:1 a best rank of first.
                JObject stats = new JObject
                {
                    ["cyclistId"] = data.CyclistId.ToString(), ["victories"] = "2", ["podiums"] = "3",
                    ["participations"] = "708:4,102:1,", ["bestRanks"] = "708:1,102:5,",
                };
                // Stored as a CyclistsStatistics relation on the single profile under the key
                // CyclistStats_<id>, before the restart, so the game reads it while loading.
                p.Server.Store.Add("relation_elements", new JObject
                {
                    ["relation_id"] = BelviniaServer.Store.NewId(), ["relation_type"] = "CyclistsStatistics", ["ord"] = 0,
                    ["element_id"] = (string)p.Server.Store.All("profiles").Single()["id"],
                    ["properties"] = new JObject { ["CyclistStats_" + data.CyclistId] = stats },
                });
                p.Restart();
                Assert.True(p.UntilScene("MainMenu"), p.Trouble());
                p.Wait(1f);

                Assert.StartsWith("called", p.Do("call FENVALINScreenManager.ToTeam 1"));
                p.Wait(1f);
                Assert.Equal("tapped RidersTab", p.Do("tap RidersTab"));
                string cards = "RiderCards/Cards/CyclistCard(Clone)";
                // The riders tab lists the team's five riders.
                Assert.True(p.Until(() => Names(cards).Count == 5), p.Trouble());
                TapCard(p, cards, data.Name);
                Assert.True(p.UntilActive("CyclistDetailModal/InfoPage"), p.Trouble());
                Assert.Equal(data.Name, Text("CyclistDetailModal/RiderName"));
                // Age is shown with no decimals.
                Assert.Equal(data.Age.ToString("0"), Text("InfoPage/ageLabel"));
                Assert.Equal("Escaping", Text("InfoPage/Skill1/Name"));

                p.Do("tap MoralePageButton");
                Assert.True(Play.IsActive("CyclistDetailModal/MoralePage") && !Play.IsActive("CyclistDetailModal/InfoPage"), p.Trouble());
                // Morale starts at zero, and its maximum comes from MoraleMaxValue at the rider's
                // league level.
                Assert.Equal("0/" + GameDataManager.Instance.MoraleMaxValue[data.LeagueLevel], Text("MoralePage/MoraleValue"));

                p.Do("tap StatisticsPageButton");
                Assert.True(Play.IsActive("CyclistDetailModal/StatisticsPage") && !Play.IsActive("CyclistDetailModal/MoralePage"), p.Trouble());
                Assert.Equal("Victories: 2", Text("StatisticsPage/Victories"));
                Assert.Equal("Podiums: 3", Text("StatisticsPage/Podiums"));
                Assert.False(Play.IsActive("StatisticsPage/NoData"));
                string cell = "CompetitionsTable/CompetitionCell(Clone)/";
                // The first row is competition 708, showing its name, a line break and then the
                // race count; the second row is competition 102, with a best rank of 5th.
                Assert.StartsWith(GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(708).Name + "\n", Text(cell + "competitionNameLabel#1"));
                Assert.Contains("Races: 4", Text(cell + "competitionNameLabel#1"));
                Assert.Contains("1st", Text(cell + "bestRankLabel#1"));
                Assert.Equal("5th", Text(cell + "bestRankLabel#2"));

                p.Do("tap CyclistDetailModal/buttonClose");
                Assert.True(p.Until(() => !Play.IsActive("CyclistDetailModal")), p.Trouble());
            }
        }

        [Fact]
        public void MarketFiltersBuysARiderWhoReplacesOneAndRefusesWhenShort()
        {
            using (Play p = Play.NewGame("BUYERS"))
            {
                OpenTeamPage(p);
                // Team names before buying, to check that the market offers none of them.
                List<string> team = Names(TeamCards);
                // The market for the second slot, which the bought rider will replace.
                ToMarket(p, 1);

                // Filters: gold riders switched off; then only the riders still to buy (gold still off); gold back on.
                p.Do("tap GoldFilter");
                // With gold switched off, eight riders remain and Ivo Palenk is gone, so he is a
                // gold rider.
                Assert.True(p.Until(() => Names(MarketCards).Count == 8 && !Names(MarketCards).Contains("Ivo Palenk")), p.Trouble());
                p.Do("tap AvailableFilter");
                Assert.True(p.Until(() => Names(MarketCards).Count == 3), p.Trouble());
                // Sorted, since only the set of available riders is asserted.
                Assert.Equal(new[] { "Fabio Rennet", "Gus Marlow", "Hugo Tesser" }, Names(MarketCards).OrderBy(n => n));
                p.Do("tap GoldFilter");
                // With the available filter still on, switching gold back on adds Ivo Palenk,
                // making five.
                Assert.True(p.Until(() => Names(MarketCards).Count == 5 && Names(MarketCards).Contains("Ivo Palenk")), p.Trouble());
                Assert.Empty(Names(MarketCards).Intersect(team));

                // Fabio Rennet for 1000 coins: bought on the server, then he replaces the selected second rider.
                TapCard(p, MarketCards, "Fabio Rennet");
                Assert.True(p.UntilActive("BuyCardModal"), p.Trouble());
                // Fabio Rennet's price in coins.
                Assert.Equal("1000", Text("BuyCardModal/confirmButton/Price"));
                p.Do("tap BuyCardModal/confirmButton");
                Assert.True(p.UntilActive("ChangeCardsModal"), p.Trouble());
                // The buy shows on the server as one I_Cyclist_6 and zero soft currency, so 1000
                // was the whole soft balance.
                Assert.Equal(1, p.Count("I_Cyclist_6"));
                Assert.Equal(0, p.Count("C_SOFT"));
                // Confirming the change puts him in slot 1, both on screen and in memory.
                p.Do("tap ChangeCardsModal/confirmButton");
                Assert.True(p.Until(() => Names(TeamCards).ElementAtOrDefault(1) == "Fabio Rennet"), p.Trouble());
                Assert.Equal("Fabio Rennet", TeamNames(0)[1]);

                // Ivo Palenk (1500 coins or 60 cash) is more than is left: the not-enough-cash modal, nothing bought.
                p.Wait(1f);
                // This time the market is opened for slot 0.
                ToMarket(p, 0);
                TapCard(p, MarketCards, "Ivo Palenk");
                Assert.True(p.UntilActive("BuyCardModal"), p.Trouble());
                p.Do("tap BuyCardModal/confirmButton");
                Assert.True(p.UntilActive("NotEnoughCashModal"), p.Trouble());
                Assert.Equal(0, p.Count("I_Cyclist_9"));
                // Nothing is bought and the 50 hard currency is untouched, so neither price could
                // be paid.
                Assert.Equal(50, p.Count("C_HARD"));
            }
        }

        [Fact]
        public void FlagIsChosenAndAJerseyBoughtWithHardCurrencyThenWorn()
        {
            using (Play p = Play.NewGame("FLAGGERS"))
            {
                OpenTeamPage(p);
                string flags = "FlagCards/Cards/FlagCard(Clone)";
                p.Do("tap FlagButton");
                // One flag card for each flag in the game data.
                Assert.True(p.Until(() => Names(flags).Count == GameDataManager.Instance.FlagsStaticDataList.Count), p.Trouble());
                // The second card's shown name is mapped back to its flag through the localized
                // nationality; Single requires exactly one match.
                string nation = GameDataManager.Instance.FlagsStaticDataList.Single(f => Helpers.GetLocalizedNationality(f) == Names(flags)[1]);
                Assert.Equal("tapped " + flags + "/CardActionButton#2", p.Do("tap " + flags + "/CardActionButton#2"));
                // Choosing a flag saves it as the profile's Nationality, and the flag button's
                // sprite then takes the same name.
                Assert.True(p.Until(() => ProfileProperty(p, "Nationality") == nation), p.Trouble());
                Assert.True(p.Until(() => Sprite("FlagButton/Flag") == nation), p.Trouble());

                // A jersey not owned yet: bought for its price in hard currency (50 -> 30), then worn when chosen again.
                string jerseys = "JerseyCards/Cards/JerseyCard(Clone)";
                p.Do("tap JerseyButton");
                Assert.True(p.Until(() => Names(jerseys).Contains("Tricolour")), p.Trouble());
                TapCard(p, jerseys, "Tricolour");
                Assert.True(p.UntilActive("BuyJerseyModal"), p.Trouble());
                // A price of 20, out of the 50 hard currency held.
                Assert.Equal("20", Text("BuyJerseyModal/confirmButton/Price"));
                p.Do("tap BuyJerseyModal/confirmButton");
                // Bought once jersey id 8 appears in BoughtJerseysIds and the modal has closed.
                Assert.True(p.Until(() => Bought(p).Contains("8") && !Play.IsActive("BuyJerseyModal")), p.Trouble());
                Assert.Equal(30, p.Count("C_HARD"));
                // Tapping an owned jersey again wears it, and the jersey button's sprite becomes
                // its id.
                TapCard(p, jerseys, "Tricolour");
                Assert.True(p.Until(() => Sprite("JerseyButton/Jersey") == "8"), p.Trouble());

                // Night Gold (on the second page) costs 60 of the 30 left: refused with the not-enough-cash modal.
                p.Wait(1f);
                p.Do("tap JerseyButton");
                // Night Gold is on the next page of jerseys.
                Assert.Equal("tapped JerseyCardsNext", p.Do("tap JerseyCardsNext"));
                Assert.True(p.Until(() => Names(jerseys).Contains("Night Gold")), p.Trouble());
                TapCard(p, jerseys, "Night Gold");
                Assert.True(p.UntilActive("BuyJerseyModal"), p.Trouble());
                p.Do("tap BuyJerseyModal/confirmButton");
                Assert.True(p.UntilActive("NotEnoughCashModal"), p.Trouble());
                // A refused jersey titles the modal Not enough cash, while a refused team set
                // shows Not enough coins.
                Assert.Equal("Not enough cash", Text("NotEnoughCashModal/Title"));
                Assert.Equal(30, p.Count("C_HARD"));
                Assert.DoesNotContain("7", Bought(p));
            }
        }
    }
}
