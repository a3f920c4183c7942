// Stand-in for the game's API: the campaign, troops, parties, menus and events that the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem
{
    public class CultureObject { }
    public class CharacterObject
    {
        internal static readonly List<CharacterObject> All = new List<CharacterObject>();
        public int Id, Level;
        public string StringId;
        public TextObject Name;
        public Occupation Occupation;
        public CultureObject Culture;
        // Levels 6 to 31 give tiers 1 to 6.
        public int Tier { get { return (this.Level - 1) / 5; } }

        public static CharacterObject Find(string stringId) { return All.Find(c => c.StringId == stringId); }
        public static IEnumerable<CharacterObject> FindAll(Func<CharacterObject, bool> predicate) { return All.Where(predicate); }
        internal static void Register(string stringId, string name, int level, Occupation occupation, CultureObject culture)
        {
            All.Add(new CharacterObject { Id = All.Count + 1, StringId = stringId, Name = new TextObject(name), Level = level, Occupation = occupation, Culture = culture });
        }
    }
    public class Hero
    {
        public static Hero MainHero;
        public int Gold;
        public readonly Dictionary<SkillObject, int> Skills = new Dictionary<SkillObject, int>();

        public int GetSkillValue(SkillObject skill)
        {
            this.Skills.TryGetValue(skill, out int value);
            return value;
        }
    }
    public class Settlement
    {
        public static Settlement CurrentSettlement;
        public TextObject EncyclopediaLinkWithName;
        public CultureObject Culture;
    }
    public class TroopRoster
    {
        public readonly Dictionary<CharacterObject, int> Counts = new Dictionary<CharacterObject, int>();
        public int TotalManCount { get { return this.Counts.Values.Sum(); } }

        /// <summary>
        /// Only the count changes here: insertAtFront, woundedCount, xpChange, removeDepleted and
        /// index are ignored, and a count that falls to zero keeps its entry, whereas the game's
        /// roster also tracks wounded men and experience and drops depleted entries.
        /// </summary>
        public void AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0, int xpChange = 0, bool removeDepleted = true, int index = -1)
        {
            this.Counts.TryGetValue(character, out int current);
            this.Counts[character] = current + count;
        }
    }
    public class MobileParty
    {
        /// <summary>
        /// The id is ignored and a bare party is returned, whereas the game creates a party
        /// registered under that id.
        /// </summary>
        public static MobileParty Create(string stringId) { return new MobileParty(); }
    }
    public class PartyBase
    {
        public static PartyBase MainParty;
        public readonly TroopRoster MemberRoster = new TroopRoster();
        public int PartySizeLimit;

        public PartyBase(MobileParty mobileParty) { }
        // The main party counts its hero too.
        public int NumberOfAllMembers { get { return this.MemberRoster.TotalManCount + (this == MainParty ? 1 : 0); } }
        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false) { this.MemberRoster.AddToCounts(element, numberToAdd); }
    }
    // Keeps the offered loot party until the player takes from it.
    public static class PartyScreenManager
    {
        public static PartyBase Loot;

        /// <summary>
        /// Only the party is kept and no screen opens, unlike the game, which opens the party
        /// screen with this party on the left.
        /// </summary>
        public static void OpenScreenAsLoot(PartyBase leftParty) { Loot = leftParty; }
        // Moves the chosen troops into the main party and closes the screen.
        public static void TakeLoot(IEnumerable<CharacterObject> troops)
        {
            foreach (CharacterObject troop in troops)
            {
                PartyBase.MainParty.MemberRoster.AddToCounts(troop, Loot.MemberRoster.Counts[troop]);
            }
            Loot = null;
        }
    }
    public class GameModels
    {
        public readonly SettlementAccessModel SettlementAccessModel = new SettlementAccessModel();
        public readonly PartyWageModel PartyWageModel = new PartyWageModel();
    }
    public class SettlementAccessModel
    {
        public enum SettlementAction { WaitInSettlement }

        // Shows the action, enabled while the hero is in a settlement.
        public bool CanMainHeroDoSettlementAction(Settlement settlement, SettlementAction action, out bool disableOption, out TextObject disabledText)
        {
            // The action is always shown, and only a missing settlement disables it, whereas the
            // game's model can also refuse or disable the action for other reasons.
            disableOption = settlement == null;
            disabledText = null;
            return true;
        }
    }
    public class PartyWageModel
    {
        // 50 gold a tier, counting from tier 0, so never 0.
        public int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero) { return 50 * (troop.Tier + 1); }
    }
    public struct CampaignTime
    {
        public double ToHours;
    }
    public interface IDataStore { }
    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }
    public class MbEvent : List<Action>
    {
        /// <summary>
        /// The owner is dropped, so listeners cannot be cleared by owner as the game's events
        /// allow.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action) { this.Add(action); }
    }
    public class MbEvent<T> : List<Action<T>>
    {
        public void AddNonSerializedListener(object owner, Action<T> action) { this.Add(action); }
    }
    public static class CampaignEvents
    {
        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent;
        public static MbEvent HourlyTickEvent;
    }
    // Holds the behaviors a module adds, and the menus with their options.
    public class CampaignGameStarter : IGameStarter
    {
        public readonly List<CampaignBehaviorBase> Behaviors = new List<CampaignBehaviorBase>();
        public readonly Dictionary<string, GameMenu> Menus = new Dictionary<string, GameMenu>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) { this.Behaviors.Add(campaignBehavior); }
        public void AddWaitGameMenu(string idString, string text, OnInitDelegate initDelegate, OnConditionDelegate condition, OnConsequenceDelegate consequence, OnTickDelegate tick, GameMenu.MenuAndOptionType type, GameOverlays.MenuOverlayType overlay, float targetWaitHours, GameMenu.MenuFlags flags, object relatedObject)
        {
            // Init, consequence, target hours, type, overlay and flags are dropped, so entering
            // the menu runs no init delegate, unlike the game.
            this.Menus[idString] = new GameMenu { Text = text, Condition = condition, Tick = tick };
        }
        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false)
        {
            // isLeave, index and isRepeatable are ignored, so options stay in the order they were
            // added, whereas the game can place an option at index.
            this.Menus[menuId].Options.Add(new GameMenuOption { StringId = optionId, Text = optionText, Condition = condition, Consequence = consequence });
        }
    }
    public class Campaign : GameType
    {
        public static Campaign Current;
        public readonly GameModels Models = new GameModels();
        public readonly CampaignGameStarter Starter = new CampaignGameStarter();
        public GameMenu CurrentMenu;

        // Events with no listeners, and the game's own back-streets menu.
        public Campaign()
        {
            CampaignEvents.OnSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();
            CampaignEvents.HourlyTickEvent = new MbEvent();
            this.Starter.Menus["town_backstreet"] = new GameMenu { Text = "You are in the back streets of the town." };
        }
        // Runs the module's lifecycle in the game's order, then launches the session.
        public void Start(MBSubModuleBase module, bool load)
        {
            Game game = new Game { GameType = this };
            module.OnSubModuleLoad();
            module.OnGameStart(game, this.Starter);
            if (load)
            {
                module.OnGameLoaded(game, this.Starter);
            }
            else
            {
                module.OnCampaignStart(game, this.Starter);
            }
            this.Starter.Behaviors.ForEach(behavior => behavior.RegisterEvents());
            CampaignEvents.OnSessionLaunchedEvent.ForEach(listener => listener(this.Starter));
            GameMenu.SwitchToMenu("town_backstreet");
        }
        // Runs the current menu's condition, then gives its text.
        public string MenuText()
        {
            this.CurrentMenu.Condition?.Invoke(new MenuCallbackArgs(this.CurrentMenu));
            return new TextObject(this.CurrentMenu.Text).ToString();
        }
        // The shown options, each with the arguments its condition set.
        public List<(GameMenuOption Option, MenuCallbackArgs Args)> ShownOptions()
        {
            List<(GameMenuOption, MenuCallbackArgs)> shown = new List<(GameMenuOption, MenuCallbackArgs)>();
            foreach (GameMenuOption option in this.CurrentMenu.Options)
            {
                MenuCallbackArgs args = new MenuCallbackArgs(this.CurrentMenu);
                if (option.Condition(args))
                {
                    shown.Add((option, args));
                }
            }
            return shown;
        }
        // Picks the shown and enabled option with that id; false when there is none.
        public bool Choose(string optionId)
        {
            foreach ((GameMenuOption option, MenuCallbackArgs args) in this.ShownOptions())
            {
                if (option.StringId == optionId && args.IsEnabled)
                {
                    option.Consequence(args);
                    return true;
                }
            }
            return false;
        }
        // The wait menu ticks one hour, then the hourly event is raised.
        public void PassHour()
        {
            this.CurrentMenu.Tick?.Invoke(new MenuCallbackArgs(this.CurrentMenu), new CampaignTime { ToHours = 1 });
            CampaignEvents.HourlyTickEvent.ForEach(listener => listener());
        }
    }
    public static class World
    {
        // A new campaign and its world: two cultures, a town, the troops, the hero and the main party.
        public static void Build(int gold, int leadership, int charm)
        {
            CharacterObject.All.Clear();
            InformationManager.Messages.Clear();
            Campaign.Current = new Campaign();
            CultureObject vale = new CultureObject(), coast = new CultureObject();
            Settlement.CurrentSettlement = new Settlement { EncyclopediaLinkWithName = new TextObject("Greyford"), Culture = vale };
            CharacterObject.Register("mercenary_1", "Sellsword", 6, Occupation.Soldier, null);
            string[] ranks = { "Recruit", "Footman", "Spearman", "Veteran", "Guard", "Champion" };
            foreach ((CultureObject culture, string name) in new[] { (vale, "Vale"), (coast, "Coast") })
            {
                for (int tier = 1; tier <= 6; tier++)
                {
                    CharacterObject.Register(name.ToLower() + "_" + tier, name + " " + ranks[tier - 1], 1 + 5 * tier, Occupation.Soldier, culture);
                }
            }
            CharacterObject.Register("vale_smith", "Vale Smith", 11, Occupation.Townsfolk, vale);
            Hero.MainHero = new Hero { Gold = gold };
            Hero.MainHero.Skills[DefaultSkills.Leadership] = leadership;
            Hero.MainHero.Skills[DefaultSkills.Charm] = charm;
            PartyBase.MainParty = new PartyBase(MobileParty.Create("main_party")) { PartySizeLimit = 100 };
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
        {
            // Only the giver loses gold and no notice is shown, whereas the game pays the amount
            // to the recipient.
            giverHero.Gold -= amount;
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public delegate void OnInitDelegate(MenuCallbackArgs args);
    public delegate bool OnConditionDelegate(MenuCallbackArgs args);
    public delegate void OnConsequenceDelegate(MenuCallbackArgs args);
    public delegate void OnTickDelegate(MenuCallbackArgs args, CampaignTime dt);
    public class GameMenu
    {
        public enum MenuAndOptionType { WaitMenuShowProgressAndHoursOption }
        public enum MenuFlags { None }
        public string Text;
        public OnConditionDelegate Condition;
        public OnTickDelegate Tick;
        public readonly List<GameMenuOption> Options = new List<GameMenuOption>();
        public float Progress;

        public static void SwitchToMenu(string menuId) { Campaign.Current.CurrentMenu = Campaign.Current.Starter.Menus[menuId]; }
        public void SetProgressOfWaitingInMenu(float progress) { this.Progress = progress; }
        /// <summary>
        /// The body is empty here; in the game this lets the wait menu pass time without the player
        /// starting it.
        /// </summary>
        public void AllowWaitingAutomatically() { }
    }
    public class GameMenuOption
    {
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);
        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);
        public enum LeaveType { Wait, Leave }
        public string StringId, Text;
        public OnConditionDelegate Condition;
        public OnConsequenceDelegate Consequence;
    }
    public class MenuContext
    {
        public GameMenu GameMenu;
    }
    public class MenuCallbackArgs
    {
        public readonly MenuContext MenuContext;
        public GameMenuOption.LeaveType optionLeaveType;
        public bool IsEnabled = true;

        public MenuCallbackArgs(GameMenu menu) { this.MenuContext = new MenuContext { GameMenu = menu }; }
    }
}

namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType { SettlementWithBoth }
    }
}

namespace Helpers
{
    public static class MenuHelper
    {
        // Sets the option's enabled state, and gives whether it shows.
        public static bool SetOptionProperties(MenuCallbackArgs args, bool canPlayerDo, bool shouldBeDisabled, TextObject disabledText)
        {
            // disabledText is dropped, whereas the game shows it as the option's tooltip.
            args.IsEnabled = !shouldBeDisabled;
            return canPlayerDo;
        }
    }
}
