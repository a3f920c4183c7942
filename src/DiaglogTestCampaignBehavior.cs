/*
 * Adds a backstreet option to wait in town. While the player waits, each campaign hour hires a
 * random number of one chosen troop type and charges gold for them. Two gold-gated recruitment
 * notices sit beside it: one picks the troop for hourly hiring from the town's culture, the other
 * spends a typed budget on random high-level soldiers shown on a loot screen. The wait option sets
 * _wait_call, HourlyTick reads it with _wait_call_char every hour, and the stop option or a failed
 * check in HourlyTick clears it. SyncData stores nothing, so neither field survives a save and
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace DNDMB2
{
    class DiaglogTestCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Default troop for hourly hiring until the player picks another; it is replaced only by
        /// C_town_call_pick.
        /// </summary>
        private CharacterObject _wait_call_char = CharacterObject.Find("mercenary_1");
        private bool _wait_call;
        /// <summary>
        /// Hours waited since the wait menu was entered; divided by the menu's 24-hour target to
        /// drive its progress bar.
        /// </summary>
        private float _townWaitProgressHours = 0f;

        public override void RegisterEvents()
        {
            // HourlyTick fires on every campaign hour, not only while the wait menu is open, which
            // is why it checks _wait_call before doing anything.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, this.OnSessionLaunched);
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, this.HourlyTick);
        }
        /// <summary>
        /// Nothing is saved or loaded, so after a load the flag is off and the hourly troop is back
        /// to the default.
        /// </summary>
        public override void SyncData(IDataStore dataStore) { }
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption(
            "town_backstreet",
            "town_backstreet_wait",
            "{=str_town_wait}Wait here for some time",
            this.game_menu_wait_here_on_condition,
            x =>
            {
                // Arms HourlyTick; it stays on until the player stops waiting or a party-size,
                // leadership or gold check turns it off.
                this._wait_call = true;
                this._townWaitProgressHours = 0f;
                GameMenu.SwitchToMenu("town_call_menu");
            },false,-1,false);
            // Wait menu with a 24-hour target; town_call_wait_tick only moves its bar, while the
            // hiring itself happens in HourlyTick.
            campaignGameStarter.AddWaitGameMenu("town_call_menu",
            "{=ydbVysqv}You are waiting in {CURRENT_SETTLEMENT}.",
            null,
            this.game_menu_town_wait_on_condition,
            null,
            this.town_call_wait_tick,
            GameMenu.MenuAndOptionType.WaitMenuShowProgressAndHoursOption
            ,GameOverlays.MenuOverlayType.SettlementWithBoth, 24f
            ,GameMenu.MenuFlags.None
            ,null);
            campaignGameStarter.AddGameMenuOption("town_call_menu",
            "town_call_wait_leave",
            "{=UqDNAZqM}Stop waiting",
            this.game_menu_stop_waiting_at_town_on_condition,
            args =>
            {
                this._wait_call = false;
                GameMenu.SwitchToMenu("town_backstreet");
            }, true);
            // Both notices share the 5000-gold gate but open different inquiries: the first asks
            // for a budget to spend at once, the second picks the troop for hourly hiring.
            campaignGameStarter.AddGameMenuOption("town_backstreet",
            "town_call",
            "{=str_town_call}Recruitment notice",
            this.C_town_call,
            this.C_town_call_info);
            campaignGameStarter.AddGameMenuOption("town_backstreet",
            "town_call2",
            "{=str_town_call2}Recruitment notice",
            this.C_town_call,
            this.C_town_call_info2);
        }
        private void town_call_wait_tick(MenuCallbackArgs args, CampaignTime campaignTime)
        {
            // Example: after 6 hours of ticks the counter is 6 and the bar shows 6 / 24 = 0.25.
            this._townWaitProgressHours += (float)campaignTime.ToHours;
            args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(this._townWaitProgressHours / 24f);
        }

        private bool game_menu_wait_here_on_condition(MenuCallbackArgs args)
        {
            TextObject disabledText;
            bool isDisabled;
            // Asks the game's settlement-access model whether the hero may wait here, and passes
            // its disabled flag and reason text on to MenuHelper.SetOptionProperties.
            bool canWait = Campaign.Current.Models.SettlementAccessModel.CanMainHeroDoSettlementAction(Settlement.CurrentSettlement, SettlementAccessModel.SettlementAction.WaitInSettlement, out isDisabled, out disabledText);
            args.optionLeaveType = GameMenuOption.LeaveType.Wait;
            return Helpers.MenuHelper.SetOptionProperties(args, canWait, isDisabled, disabledText);
        }
        private bool game_menu_town_wait_on_condition(MenuCallbackArgs args)
        {
            args.MenuContext.GameMenu.AllowWaitingAutomatically();
            args.optionLeaveType = GameMenuOption.LeaveType.Wait;
            // Fills the {CURRENT_SETTLEMENT} placeholder used by the wait menu's title.
            MBTextManager.SetTextVariable("CURRENT_SETTLEMENT", Settlement.CurrentSettlement.EncyclopediaLinkWithName, false);
            return true;
        }
        private void HourlyTick()
        {
            if (!this._wait_call) { return; }
            Random rand = new Random();

            int appendnum = 0;
            int leadership =Hero.MainHero.GetSkillValue(DefaultSkills.Leadership);
            // maxnum is leadership / 20 rounded down and capped at 10, reached at 200 leadership;
            // it sets both the roll's upper end and the highest tier the hero may hire.
            int maxnum = (int)Math.Floor((double)leadership / 20);
            int maxnum_cap = 10;
            if (maxnum > maxnum_cap)
            {
                maxnum = maxnum_cap;
            }
            int unit_tier = _wait_call_char.Tier;
            // The roll's lower bound falls with troop tier and rises with maxnum, but is clamped
            // to at most -1, so an empty hour stays possible. Example: leadership 60 and tier 3
            // give maxnum 3, min_num -5 and max_num 4; Random.Next excludes the top, so the roll
            // is -5..3 and only 3 of its 9 values hire anyone.
            int min_num = (-5- unit_tier+maxnum);
            if (min_num > -1)
            {
                min_num = -1;
            }
            int max_num = (1 + maxnum);
            int party_num = PartyBase.MainParty.NumberOfAllMembers;
            int max_party_num = PartyBase.MainParty.PartySizeLimit;
            appendnum = rand.Next(min_num, max_num);
            // A roll that would overflow the party size limit ends hiring entirely instead of
            // trimming the count to fit.
            if (party_num + appendnum > max_party_num)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("已停止招募!当前人数" + party_num.ToString() + ",队伍上限" + max_party_num.ToString()).ToString(), Colors.Red));
                this._wait_call = false;
                appendnum = 0;
            }
            // Troops of tier 3 and up need maxnum at least equal to their tier, that is leadership
            // of tier × 20; lower tiers have no leadership requirement.
            if (unit_tier >= 3 & maxnum < unit_tier)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("统御技能" + leadership.ToString() + "不足以招募" + _wait_call_char.Name.ToString()+",至少需要"+(_wait_call_char.Tier * 20).ToString()).ToString(), Colors.Red));
                this._wait_call = false;
                appendnum = 0;
            }
            // Only a positive roll hires; zero, a negative roll, or a roll zeroed by a stop above
            // all land in the else branch.
            if (appendnum > 0)
            {
                // Charm / 5 gives a percentage discount capped at 50. Example: charm 120 gives
                // 24%, so a base cost of 100 becomes 100 - 24 = 76 per troop and a roll of 3 costs
                // 228.
                int discount = (int)Math.Floor((double)Hero.MainHero.GetSkillValue(DefaultSkills.Charm) / 5);
                if (discount > 50)
                {
                    discount = 50;
                }
                int realcost = Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(_wait_call_char, Hero.MainHero);
                int discount_cost = realcost * discount / 100;
                int costs = realcost - discount_cost;
                // Stops hiring and hires nothing this hour when the hero cannot pay the roll.
                if (Hero.MainHero.Gold < appendnum * costs)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("已停止招募!金币不足以支付" + (appendnum * costs).ToString()).ToString(), Colors.Red));
                    this._wait_call = false;
                    return;
                }
                // Troops are added before gold is taken; the text variables feed the localized
                // summary message below.
                PartyBase.MainParty.AddElementToMemberRoster(_wait_call_char, appendnum, false);
                MBTextManager.SetTextVariable("ARMY_NUM", appendnum);
                MBTextManager.SetTextVariable("ARMY_NAME", _wait_call_char.Name);
                MBTextManager.SetTextVariable("GOOD_AMOUNT", appendnum * costs);
                MBTextManager.SetTextVariable("GOOD_AMOUNT2", appendnum * discount_cost);
                // Passes null as the receiver, so the discounted total leaves the hero without
                // going to another hero.
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, appendnum * costs, false);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_town_call_army}You recruited {ARMY_NUM} {ARMY_NAME} and spent {GOOD_AMOUNT}{GOLD_ICON}(Skill Discount{GOOD_AMOUNT2}{GOLD_ICON})").ToString()));
            }
            else
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("没有" + _wait_call_char.Name.ToString() + "应招").ToString()));
            }
        }
        private bool game_menu_stop_waiting_at_town_on_condition(MenuCallbackArgs args)
        {
            // Always offered, marked with the leave icon.
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }
        private void C_town_call_info(MenuCallbackArgs args)
        {
            // Text input checked by C_town_isnum; the confirmed text goes to C_town_call_buy.
            InformationManager.ShowTextInquiry(new TextInquiryData(new TextObject("{=str_town_info1}T1").ToString(), new TextObject("{=str_town_info2}T2").ToString(), true, true, new TextObject("{=WiNRdfsm}Done").ToString(), new TextObject("{=3CpNUnVl}Cancel").ToString(), this.C_town_call_buy, null, false, this.C_town_isnum));
        }
        private void C_town_call_info2(MenuCallbackArgs args)
        {
            CultureObject cl = Settlement.CurrentSettlement.Culture;
            List<InquiryElement> inquiryElements = new List<InquiryElement>();
            // Lists soldiers of level 6 or more from the current settlement's culture, ordered by
            // Id. Each entry is keyed by StringId so C_town_call_pick can find the troop again;
            // the shown cost is the model's undiscounted recruitment cost.
            foreach (CharacterObject troops in (from z in CharacterObject.FindAll((CharacterObject character) => character.Level >= 6 & character.Occupation == Occupation.Soldier & character.Culture == cl) orderby z.Id
                                                select z).ToList())
            {
                int recruitmentCost = Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(troops, Hero.MainHero);
                inquiryElements.Add(new InquiryElement(troops.StringId, troops.Name.ToString() + "[费用:" + recruitmentCost.ToString() + "]", new ImageIdentifier(CharacterCode.CreateFrom(troops))));
            }
            InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=str_town_info3}T1").ToString(), new TextObject("{=str_town_info4}T2").ToString(), inquiryElements, true, 1, new TextObject("{=Giblfhdx}DONE").ToString(), "", this.C_town_call_pick, null));
        }
        private void C_town_call_pick(List<InquiryElement> element)
        {
            // Only the first selected entry is used; it is resolved back to a troop through the
            // StringId stored as its identifier.
            CharacterObject new_wait_call_char=CharacterObject.Find(element.First().Identifier as string);
            InformationManager.DisplayMessage(new InformationMessage("已将招募兵种从[" + _wait_call_char.Name.ToString() + "]改为["+ new_wait_call_char.Name.ToString() + "]", Colors.Red));
            // Takes effect from the next HourlyTick, including during a wait already under way.
            this._wait_call_char = new_wait_call_char;
        }
        private void C_town_call_buy(string val)
        {
            // val has passed C_town_isnum, so it is a whole number from 5000 up to the hero's
            // gold.
            int budget = Convert.ToInt32(val);
            // Temporary party that collects the bought troops so they can be shown on a loot
            // screen at the end.
            PartyBase lootParty = new PartyBase(MobileParty.Create("town_army_template"));
            Random rand = new Random();
            int troopnum = 500;
            int bought_num = 0;
            int army_num = 0;
            int realcost = 0;
            int discount_cost = 0;
            int current_costs = 0;
            int current_real_costs = 0;
            int total_discount = 0;
            // Charm / 3 as a percentage discount capped at 80, reached at 240 charm.
            int discount = (int)Math.Floor((double)Hero.MainHero.GetSkillValue(DefaultSkills.Charm)/ 3);
            if (discount > 80){discount = 80;}

            // Soldiers of level 26 or more from any culture, in FindAll order.
            List<CharacterObject> list = CharacterObject.FindAll((CharacterObject character) => character.Level >= 26 & character.Occupation == Occupation.Soldier).ToList();
            // Walks the whole list again and again until spending reaches the budget or 500 troops
            // are bought; each pass gives every troop a fresh roll.
            while (current_real_costs < budget & bought_num < troopnum)
            {
                foreach (CharacterObject troops in list)
                {
                    if (current_real_costs >= budget)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_town_call_army_maxcost}Your recruitment costs are exhausted!").ToString()));
                        break;
                    }
                    if (bought_num >= troopnum)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_town_call_army_max}You have recruited enough people!").ToString()));
                        break;
                    }
                    else
                    {
                        // Random.Next(-5, 5) yields -5..4, so a troop is bought in 4 of 10 cases,
                        // 1 to 4 at a time.
                        army_num = rand.Next(-5, 5);
                        if (army_num > 0)
                        {
                            // Unit price is twice the model's recruitment cost less the discount.
                            // Example: base 200 gives 400; charm 90 gives 30%, so 120 off and 280
                            // each, and a roll of 3 costs 840.
                            realcost = Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(troops, Hero.MainHero) * 2;
                            discount_cost = realcost * discount / 100;
                            current_costs = realcost - discount_cost;
                            // Ends the purchase where this batch would cost more than the hero's gold.
                            if (current_real_costs + army_num * current_costs > Hero.MainHero.Gold)
                            {
                                // Setting budget to the amount already spent makes the next
                                // troop's budget check break and the while condition fail, so
                                // buying ends here.
                                budget = current_real_costs;
                                continue;
                            }
                            lootParty.MemberRoster.AddToCounts(troops, army_num, false, 0, 0, true, -1);
                            // Budget is checked only before a batch, so the total can pass it by
                            // one batch but not the hero's gold: with budget 5000 and 4900 spent,
                            // an 840 batch brings it to 5740 if the hero has that much.
                            current_real_costs += army_num * current_costs;
                            total_discount += army_num * discount_cost;
                            bought_num += army_num;
                        }
                    }
                }
            }
            MBTextManager.SetTextVariable("ARMY_NUM", bought_num);
            MBTextManager.SetTextVariable("GOOD_AMOUNT", current_real_costs);
            MBTextManager.SetTextVariable("GOOD_AMOUNT2", total_discount);
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_town_call_army_over}You recruited {ARMY_NUM} Soldier and spent {GOOD_AMOUNT}{GOLD_ICON}(Skill Discount{GOOD_AMOUNT2}{GOLD_ICON})").ToString()));
            // Gold is charged once for the whole purchase, after which the bought troops open on a
            // loot screen.
            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, current_real_costs, false);
            PartyScreenManager.OpenScreenAsLoot(lootParty);
        }
        private bool C_town_isnum(string inputText)
        {
            if (!string.IsNullOrEmpty(inputText))
            {
                // Allows only digits and whitespace under 30 characters, then requires an integer
                // from 5000, the same minimum as the menu condition, up to the hero's gold.
                if (!inputText.Any(c => !char.IsNumber(c) && !char.IsWhiteSpace(c)) && inputText.Length > 0 && inputText.Length < 30)
                    return int.TryParse(inputText, out int amount) && amount >= 5000 && amount <= Hero.MainHero.Gold;
            }
            // Null or empty input is rejected here.
            return false;
        }
        private bool C_town_call(MenuCallbackArgs args)
        {
            // Shared condition for both notice options; it matches the 5000 minimum of
            // C_town_isnum, so whenever the budget option is offered the smallest valid budget is
            // affordable.
            return Hero.MainHero.Gold >= 5000;
        }
    }
}
