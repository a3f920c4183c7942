/*
 * Each test builds a fresh world, starts the module through Campaign.Start, then drives menus,
 * inquiries and hours and checks gold, rosters, menu state and the message log. The hero, main
 * party, campaign, message log and open inquiries are static, so tests run one at a time and each
 * begins with Start. Expected prices come from Cost, so they follow the wage model's formula.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DNDMB2.Tests
{
    // The module rolls unseeded, so each test asserts what holds for every roll.
    public class ModuleTests
    {
        /// <summary>
        /// World.Build empties the troop list and message log and makes a new Campaign, so the log
        /// is empty before the module starts. The load flag picks OnGameLoaded instead of
        /// OnCampaignStart.
        /// </summary>
        private static Campaign Start(int gold = 20000, int leadership = 130, int charm = 60, bool load = false)
        {
            World.Build(gold, leadership, charm);
            Campaign.Current.Start(new SubModule(), load);
            return Campaign.Current;
        }
        private static int Cost(CharacterObject troop)
        {
            // The wage model charges 50 times (tier + 1), with tier = (level - 1) / 5. So the
            // level-6 Sellsword costs 100 and the level-11 Vale Footman costs 150.
            return Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(troop, Hero.MainHero);
        }
        private static void Wait(Campaign campaign, int hours)
        {
            for (int hour = 0; hour < hours; hour++)
            {
                campaign.PassHour();
                // These checks run after every hour, whatever the rolls: the party holds from 1
                // (the hero alone) up to its limit, and gold never goes below zero.
                Assert.InRange(PartyBase.MainParty.NumberOfAllMembers, 1, PartyBase.MainParty.PartySizeLimit);
                Assert.True(Hero.MainHero.Gold >= 0);
            }
        }

        /// <summary>
        /// The rows change both the load flag and the gold. The shown option ids must match in
        /// order, and the second row expects only the wait option.
        /// </summary>
        [Theory]
        [InlineData(false, 5000, "town_backstreet_wait", "town_call", "town_call2")]
        [InlineData(true, 4999, "town_backstreet_wait")]
        public void EntryAddsTheOptionsAndNoticesNeedFiveThousandGold(bool load, int gold, params string[] options)
        {
            Campaign campaign = Start(gold, load: load);
            Assert.Equal(options, campaign.ShownOptions().Select(shown => shown.Option.StringId));
        }

        [Fact]
        public void WaitingShowsTheTownAndProgressAndStopGoesBack()
        {
            Campaign campaign = Start();
            Assert.True(campaign.Choose("town_backstreet_wait"));
            Assert.Equal("You are waiting in Greyford.", campaign.MenuText());
            Wait(campaign, 6);
            // Six hours give 0.25, that is 6 of 24. The later 1/24, after re-entering and waiting
            // one hour, requires the count to restart.
            Assert.Equal(0.25f, campaign.CurrentMenu.Progress);
            Assert.True(campaign.Choose("town_call_wait_leave"));
            Assert.Same(campaign.Starter.Menus["town_backstreet"], campaign.CurrentMenu);
            int messages = InformationManager.Messages.Count;
            campaign.PassHour();
            Assert.Equal(messages, InformationManager.Messages.Count);
            campaign.Choose("town_backstreet_wait");
            campaign.PassHour();
            Assert.Equal(1f / 24, campaign.CurrentMenu.Progress);
        }

        /// <summary>
        /// discount is the percent off that the test expects for that charm: 12 at charm 60, 50 at
        /// charm 400. The third row's 100 gold covers at most one Sellsword, at 100 - 100 * 12 /
        /// 100 = 88.
        /// </summary>
        [Theory]
        [InlineData(60, 12)]
        [InlineData(400, 50)]
        [InlineData(60, 12, 100)]
        public void HourlyHiringPaysTheCharmDiscountedCostAndReportsIt(int charm, int discount, int gold = 20000)
        {
            Campaign campaign = Start(gold, charm: charm);
            campaign.Choose("town_backstreet_wait");
            Wait(campaign, 12);
            CharacterObject mercenary = CharacterObject.Find("mercenary_1");
            int hired = PartyBase.MainParty.MemberRoster.TotalManCount;
            Assert.Equal(gold - hired * (Cost(mercenary) - Cost(mercenary) * discount / 100), Hero.MainHero.Gold);
            // Each hiring report must name 1 to 6 Sellswords. Together the reports must account
            // for every man hired and all gold spent.
            int[][] reports = InformationManager.Messages.Select(message => Regex.Match(message, @"^You recruited (\d+) Sellsword and spent (\d+) gold")).Where(match => match.Success).Select(match => new[] { int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value) }).ToArray();
            Assert.All(reports, report => Assert.InRange(report[0], 1, 6));
            Assert.Equal(hired, reports.Sum(report => report[0]));
            Assert.Equal(gold - Hero.MainHero.Gold, reports.Sum(report => report[1]));
        }

        [Fact]
        public void PickerListsTheTownSoldiersAndTheChoiceIsHiredHourly()
        {
            Campaign campaign = Start();
            Assert.True(campaign.Choose("town_call2"));
            MultiSelectionInquiryData inquiry = InformationManager.SelectionInquiry;
            // Only the six Vale soldiers may be offered, in tier order. The Coast troops, the
            // Sellsword with no culture and the Vale Smith, who is townsfolk, must not appear.
            Assert.Equal(Enumerable.Range(1, 6).Select(tier => "vale_" + tier), inquiry.InquiryElements.Select(element => element.Identifier));
            Assert.Equal("Vale Footman[费用:150]", inquiry.InquiryElements[1].Title);
            InformationManager.AnswerSelection(1);
            campaign.Choose("town_backstreet_wait");
            Wait(campaign, 12);
            Assert.Equal(new[] { "vale_2" }, PartyBase.MainParty.MemberRoster.Counts.Keys.Select(troop => troop.StringId));
        }

        [Fact]
        public void BudgetBuysSoldiersOfLevel26PaysAndOffersThemAsLoot()
        {
            Campaign campaign = Start();
            Assert.True(campaign.Choose("town_call"));
            Assert.True(InformationManager.AnswerText("6000"));
            TroopRoster bought = PartyScreenManager.Loot.MemberRoster;
            Assert.All(bought.Counts.Keys, troop => Assert.True(troop.Level >= 26));
            // Each head costs twice its recruitment cost less 20 percent, in integer steps. For
            // example, the level-26 Vale Guard is tier 5: 300 doubled is 600, and less 120 gives
            // 480.
            int paid = bought.Counts.Sum(pair => pair.Value * (2 * Cost(pair.Key) - 2 * Cost(pair.Key) * 20 / 100));
            Assert.True(paid >= 6000);
            Assert.Equal(20000 - paid, Hero.MainHero.Gold);
            Assert.StartsWith($"You recruited {bought.TotalManCount} Soldier and spent {paid} gold", InformationManager.Messages.Last());
        }

        [Fact]
        public void BudgetStopsBeforeTheGoldRunsOut()
        {
            Start(5000).Choose("town_call");
            InformationManager.AnswerText("5000");
            // With 5000 gold and a 5000 budget, gold must end between 0 and 4999, so something is
            // bought but never more than the gold held.
            Assert.InRange(Hero.MainHero.Gold, 0, 4999);
        }

        [Fact]
        public void BudgetStopsAtFiveHundredHeads()
        {
            Campaign campaign = Start(999999999);
            campaign.Choose("town_call");
            InformationManager.AnswerText("999999999");
            Assert.InRange(PartyScreenManager.Loot.MemberRoster.TotalManCount, 500, 504);
        }

        /// <summary>
        /// The rows are letters, an empty line, one under 5000, and one over the 20000 gold held.
        /// Each must be refused, with the inquiry left open and no gold spent.
        /// </summary>
        [Theory]
        [InlineData("5a00")]
        [InlineData("")]
        [InlineData("4999")]
        [InlineData("20001")]
        public void BudgetRefusesLettersEmptyUnderFiveThousandAndOverTheGold(string text)
        {
            Campaign campaign = Start();
            campaign.Choose("town_call");
            Assert.False(InformationManager.AnswerText(text));
            Assert.NotNull(InformationManager.TextInquiry);
            Assert.Equal(20000, Hero.MainHero.Gold);
        }

        [Fact]
        public void HiringStopsBeforeThePartyPassesItsLimit()
        {
            Campaign campaign = Start();
            // NumberOfAllMembers counts the hero, so a limit of 3 leaves room for two troops.
            PartyBase.MainParty.PartySizeLimit = 3;
            campaign.Choose("town_backstreet_wait");
            Wait(campaign, 24);
            int stop = InformationManager.Messages.FindIndex(message => message.StartsWith("已停止招募!当前人数"));
            Assert.Equal(InformationManager.Messages.Count - 2, stop);
        }

        [Fact]
        public void TierThreeTroopsStopHiringWithoutTwentyLeadershipPerTier()
        {
            Campaign campaign = Start(leadership: 59);
            campaign.Choose("town_call2");
            // Index 2 is the level-16, tier-3 Vale Spearman, and 59 leadership is one short of 20
            // * 3 = 60. So nobody may join, no gold may move, and the log must hold exactly three
            // messages.
            InformationManager.AnswerSelection(2);
            campaign.Choose("town_backstreet_wait");
            Wait(campaign, 3);
            Assert.Equal(1, PartyBase.MainParty.NumberOfAllMembers);
            Assert.Equal(20000, Hero.MainHero.Gold);
            Assert.Equal(3, InformationManager.Messages.Count);
            Assert.Equal("统御技能59不足以招募Vale Spearman,至少需要60", InformationManager.Messages[1]);
        }
    }
}
