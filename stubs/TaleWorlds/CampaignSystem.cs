// Stand-in for the game's campaign API (TaleWorlds.CampaignSystem): the members the module calls, plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        bool SyncData<T>(string key, ref T data);
    }

    public class MbEvent<TListener> where TListener : Delegate
    {
        private readonly List<TListener> _listeners = new List<TListener>();

        /// <summary>
        /// The owner is ignored in this stub, whereas the game keeps it so an owner's listeners can
        /// later be cleared.
        /// </summary>
        public void AddNonSerializedListener(object owner, TListener listener)
        {
            _listeners.Add(listener);
        }

        public void Invoke(params object[] args)
        {
            // Listeners are called through DynamicInvoke, so an exception in one arrives wrapped
            // in TargetInvocationException and the later listeners are skipped.
            _listeners.ForEach(listener => listener.DynamicInvoke(args));
        }
    }

    public static class CampaignEvents
    {
        public static MbEvent<Action<CampaignGameStarter>> OnSessionLaunchedEvent { get; private set; }
        public static MbEvent<Action> DailyTickEvent { get; private set; }
        public static MbEvent<Action<MobileParty, Settlement, Hero>> SettlementEntered { get; private set; }

        static CampaignEvents()
        {
            Reset();
        }

        // A new campaign starts with no listeners.
        internal static void Reset()
        {
            OnSessionLaunchedEvent = new MbEvent<Action<CampaignGameStarter>>();
            DailyTickEvent = new MbEvent<Action>();
            SettlementEntered = new MbEvent<Action<MobileParty, Settlement, Hero>>();
        }
    }

    public class Campaign : GameType
    {
        public Campaign()
        {
            CampaignEvents.Reset();
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();
        public List<GameMenuOption> MenuOptions { get; } = new List<GameMenuOption>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            CampaignBehaviors.Add(campaignBehavior);
        }

        public void AddGameMenuOption(string menuId, string optionId, string optionText, Func<MenuCallbackArgs, bool> condition,
            Action<MenuCallbackArgs> consequence, bool isLeave = false, int index = -1)
        {
            // isLeave and index are dropped, and options keep the order they were added; the game
            // uses index to place an option within its menu.
            MenuOptions.Add(new GameMenuOption(menuId, optionId, optionText, condition, consequence));
        }
    }

    public class CharacterObject
    {
        public string StringId { get; }
        public int Tier { get; }

        public CharacterObject(string stringId, int tier)
        {
            StringId = stringId;
            Tier = tier;
        }
    }

    public class TroopRosterElement
    {
        public CharacterObject Character { get; set; }
        public int Number { get; set; }
    }

    /// <summary>
    /// Counts troops per character; an element whose count drops to zero is removed.
    /// </summary>
    public class TroopRoster : IEnumerable<TroopRosterElement>
    {
        private readonly List<TroopRosterElement> _elements = new List<TroopRosterElement>();

        public IEnumerable<CharacterObject> Troops => _elements.Select(element => element.Character).ToList();

        public int TotalManCount => _elements.Sum(element => element.Number);

        public int GetTroopCount(CharacterObject troop) => _elements.Where(element => element.Character == troop).Sum(element => element.Number);

        public bool Contains(CharacterObject troop) => _elements.Any(element => element.Character == troop);

        public void Add(TroopRoster roster)
        {
            foreach (var element in roster.ToList())
            {
                AddToCounts(element.Character, element.Number);
            }
        }

        /// <summary>
        /// woundedCount and xpChange are ignored in this stub, whereas the game's roster also
        /// tracks wounded troops and experience.
        /// </summary>
        public int AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0, int xpChange = 0, bool removeDepleted = true)
        {
            var index = _elements.FindIndex(element => element.Character == character);
            if (index < 0)
            {
                index = insertAtFront ? 0 : _elements.Count;
                _elements.Insert(index, new TroopRosterElement { Character = character });
            }
            _elements[index].Number += count;
            if (removeDepleted && _elements[index].Number <= 0)
                _elements.RemoveAt(index);
            return index;
        }

        public void RemoveTroop(CharacterObject troop, int numberToRemove = 1)
        {
            AddToCounts(troop, -numberToRemove);
        }

        public IEnumerator<TroopRosterElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // The rosters of a mobile party or of a settlement (a town's prison roster is its dungeon).
    public class PartyBase
    {
        public TroopRoster MemberRoster { get; set; } = new TroopRoster();
        public TroopRoster PrisonRoster { get; } = new TroopRoster();
    }

    public class MobileParty
    {
        public static List<MobileParty> All { get; } = new List<MobileParty>();
        public static MobileParty MainParty { get; set; }

        public string StringId { get; }
        public TextObject Name { get; set; }
        public PartyBase Party { get; } = new PartyBase();
        public TroopRoster MemberRoster { get => Party.MemberRoster; set => Party.MemberRoster = value; }
        public TroopRoster PrisonRoster => Party.PrisonRoster;
        public bool IsMainParty => this == MainParty;
        public bool IsBandit { get; set; }
        public Hero LeaderHero { get; set; }

        private MobileParty(string stringId)
        {
            StringId = stringId;
            Name = new TextObject(stringId);
        }

        public static MobileParty Create(string stringId)
        {
            var party = new MobileParty(stringId);
            All.Add(party);
            return party;
        }

        public void RemoveParty()
        {
            All.Remove(this);
        }

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false)
        {
            MemberRoster.AddToCounts(element, numberToAdd, insertAtFront);
        }
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }

        private readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();

        public TextObject Name { get; }
        public int Gold { get; set; }
        public bool IsGangLeader { get; set; }
        public bool IsHumanPlayerCharacter => this == MainHero;

        public Hero(string name)
        {
            Name = new TextObject(name);
        }

        public int GetRelation(Hero otherHero) => _relations.TryGetValue(otherHero, out var relation) ? relation : 0;

        public void SetRelation(Hero otherHero, int relation)
        {
            _relations[otherHero] = relation;
        }
    }

    public class Clan
    {
        public TextObject Name { get; }

        public Clan(TextObject name)
        {
            Name = name;
        }
    }

    public class Hideout
    {
        public bool IsInfested { get; set; }
    }

    public class Settlement
    {
        public static List<Settlement> All { get; } = new List<Settlement>();
        public static Settlement CurrentSettlement { get; set; }

        public string StringId { get; }
        public bool IsTown { get; set; }
        public Hideout Hideout { get; set; }
        public Clan MapFaction { get; set; }
        public PartyBase Party { get; } = new PartyBase();
        public List<MobileParty> Parties { get; } = new List<MobileParty>();
        public List<Hero> HeroesWithoutParty { get; } = new List<Hero>();

        public Settlement(string stringId)
        {
            StringId = stringId;
            All.Add(this);
        }

        public bool IsHideout() => Hideout != null;

        public static Settlement Find(string idString) => All.Find(settlement => settlement.StringId == idString);
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class GameMenuOption
    {
        public enum LeaveType
        {
            Default,
            Recruit
        }

        public string MenuId { get; }
        public string Id { get; }
        public string Text { get; }
        public Func<MenuCallbackArgs, bool> Condition { get; }
        public Action<MenuCallbackArgs> Consequence { get; }

        public GameMenuOption(string menuId, string id, string text, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence)
        {
            MenuId = menuId;
            Id = id;
            Text = text;
            Condition = condition;
            Consequence = consequence;
        }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class GiveGoldAction
    {
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = true)
        {
            if (giverHero != null)
                giverHero.Gold -= amount;
            if (recipientHero != null)
                recipientHero.Gold += amount;
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents.Party
{
    public class DefaultPartyWageModel
    {
        // The stand-in's plain rule: each tier costs 20 more.
        public int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero, bool withoutItemCost = false)
        {
            // The buyer and withoutItemCost are ignored here, whereas the game's wage model also
            // takes the buyer into account.
            return 10 + 20 * troop.Tier;
        }
    }
}
