// The game's part, written once for the example host and the tests: loads the module as the game does and turns
// typed commands into the game's events and clicks, printing what the game would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace Banditry.Host
{
    /// <summary>
    /// Holds the loaded sub-module and, once a campaign starts, the starter it filled. Every typed
    /// command goes through Run, which prints any exception as one error line, so a bad command
    /// never ends the session.
    /// </summary>
    public class GameHost
    {
        public MBSubModuleBase SubModule { get; }
        /// <summary>
        /// Null until start or load runs, so save, menu and option fail with an error line before
        /// then.
        /// </summary>
        public CampaignGameStarter Starter { get; private set; }

        /// <summary>
        /// Reads the module's SubModule.xml, loads its DLL, creates its sub-module and runs it up to the main menu.
        /// </summary>
        public GameHost(string moduleFolder)
        {
            // Only the first SubModule element is read, and each setting comes from a child's
            // value attribute through Value.
            var module = XElement.Load(Path.Combine(moduleFolder, "SubModule.xml"));
            var subModule = module.Element("SubModules").Element("SubModule");
            var dll = Path.GetFullPath(Path.Combine(moduleFolder, "bin", "Win64_Shipping_Client", Value(subModule, "DLLName")));
            // GetType with true throws when SubModuleClassType names no type in the DLL, and
            // CreateInstance needs a public parameterless constructor.
            SubModule = (MBSubModuleBase)Activator.CreateInstance(Assembly.LoadFrom(dll).GetType(Value(subModule, "SubModuleClassType"), true));
            // The player hero and main party are made before the sub-module loads, so they exist
            // for everything it runs. Create also puts the main party in MobileParty.All, where
            // FindParty can find it as "main".
            Hero.MainHero = new Hero("Player");
            MobileParty.MainParty = MobileParty.Create("main");
            MobileParty.MainParty.LeaderHero = Hero.MainHero;
            GauntletLayer.PrefabFolders.Add(Path.Combine(moduleFolder, "GUI", "Prefabs"));
            // Same order as the game's start-up: load, then the step before the main menu; no
            // campaign exists until a start or load command.
            SubModule.OnSubModuleLoad();
            Console.WriteLine("Loaded module " + Value(module, "Name") + ": " + SubModule.GetType().FullName);
            SubModule.OnBeforeInitialModuleScreenSetAsRoot();
            Console.WriteLine("Main menu");
        }

        public void Run(string line)
        {
            // Empty entries are dropped, so repeated spaces are harmless and a blank line does
            // nothing.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            try
            {
                Execute(words);
            }
            catch (Exception e)
            {
                // Reflection calls, such as click's Invoke, wrap the module's exception in
                // TargetInvocationException, so the loop unwraps them to print the module's own
                // message.
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                Console.WriteLine("error: " + e.Message);
            }
        }

        private void Execute(string[] words)
        {
            // Arguments are read by position. A missing one throws IndexOutOfRangeException and a
            // non-number throws FormatException, and Run reports both.
            switch (words[0])
            {
                case "troop":
                    // The troop's id and tier come from words[1] and words[2]; registering an id
                    // again replaces the earlier troop.
                    MBObjectManager.Instance.RegisterObject(words[1], new CharacterObject(words[1], int.Parse(words[2])));
                    break;
                case "town":
                    // The object is not stored here: its constructor adds it to Settlement.All,
                    // where later commands find it by id.
                    new Settlement(words[1]) { IsTown = true };
                    break;
                case "hideout":
                    // A hideout starts infested, and words[2] becomes the name of the clan that
                    // holds it.
                    new Settlement(words[1]) { Hideout = new Hideout { IsInfested = true }, MapFaction = new Clan(new TextObject(words[2])) };
                    break;
                case "gangleader":
                    var gangLeader = new Hero(words[1]) { IsGangLeader = true };
                    // words[3] sets the relation on the gang leader's side only; the player's
                    // relation to the gang leader stays 0.
                    gangLeader.SetRelation(Hero.MainHero, int.Parse(words[3]));
                    Settlement.Find(words[2]).HeroesWithoutParty.Add(gangLeader);
                    break;
                case "party":
                    // The party joins MobileParty.All before its settlement is looked up, so even
                    // with an unknown settlement show can still find it. Example: party gang1
                    // hideout1 looter 10 archer 2 gives a bandit party of ten looters and two
                    // archers.
                    var party = MobileParty.Create(words[1]);
                    party.IsBandit = true;
                    Settlement.Find(words[2]).Parties.Add(party);
                    AddTroops(party.MemberRoster, words, 3);
                    break;
                case "main":
                    AddTroops(MobileParty.MainParty.MemberRoster, words, 1);
                    break;
                case "prisoner":
                    // The id is tried as a settlement first and then as a party, so when both
                    // share an id, the troops go to the settlement's prison.
                    AddTroops((Settlement.Find(words[1])?.Party ?? FindParty(words[1]).Party).PrisonRoster, words, 2);
                    break;
                case "gold":
                    Hero.MainHero.Gold = int.Parse(words[1]);
                    break;
                case "start":
                    StartCampaign(null);
                    break;
                case "save":
                    // Each behaviour adds its keys under one Save element, which is written to the
                    // file named by words[1].
                    var save = new XElement("Save");
                    var store = new SaveData(save, false);
                    Starter.CampaignBehaviors.ForEach(behavior => behavior.SyncData(store));
                    save.Save(words[1]);
                    Console.WriteLine("Saved " + words[1]);
                    break;
                case "load":
                    StartCampaign(XElement.Load(words[1]));
                    break;
                case "enter":
                    // An unknown id gives null, so the Parties.Add throws and SettlementEntered is
                    // not raised.
                    var settlement = Settlement.Find(words[1]);
                    Settlement.CurrentSettlement = settlement;
                    settlement.Parties.Add(MobileParty.MainParty);
                    Console.WriteLine("Entered " + settlement.StringId);
                    // The settlement is current and holds the main party before listeners run, so
                    // they see the player inside it.
                    CampaignEvents.SettlementEntered.Invoke(MobileParty.MainParty, settlement, Hero.MainHero);
                    break;
                case "leave":
                    // With no current settlement this throws, and the error is reported.
                    Settlement.CurrentSettlement.Parties.Remove(MobileParty.MainParty);
                    Settlement.CurrentSettlement = null;
                    break;
                case "tick":
                    // The bound is parsed on each pass. For example, tick 3 raises DailyTickEvent
                    // three times and tick 0 raises it none.
                    for (var day = 0; day < int.Parse(words[1]); day++)
                        CampaignEvents.DailyTickEvent.Invoke();
                    break;
                case "clear":
                    // A settlement without a Hideout throws here.
                    Settlement.Find(words[1]).Hideout.IsInfested = false;
                    break;
                case "show":
                    // FindParty picks the last party created with the id; only the main party also
                    // shows the player's gold.
                    var shown = FindParty(words[1]);
                    Console.WriteLine(shown.StringId + " members: " + Describe(shown.MemberRoster) + "; prisoners: " + Describe(shown.PrisonRoster)
                        + (shown.IsMainParty ? "; gold: " + Hero.MainHero.Gold : ""));
                    break;
                case "menu":
                    // Each option's condition gets a fresh MenuCallbackArgs, and only options that
                    // pass are listed.
                    foreach (var option in MenuOptions().Where(option => option.Condition(new MenuCallbackArgs())))
                        Console.WriteLine(option.Id + ": " + option.Text);
                    break;
                case "option":
                    // Single looks at every option of the current menu, whether or not its
                    // condition holds, and throws when none or more than one has the id.
                    // ShowScreens(false) prints a screen the consequence opened and nothing
                    // otherwise.
                    MenuOptions().Single(option => option.Id == words[1]).Consequence(new MenuCallbackArgs());
                    ShowScreens(false);
                    break;
                case "move":
                    // Troop throws on an unknown id before anything moves. The printout then shows
                    // both working rosters and the gold change.
                    PartyScreen().MoveTroop(Troop(words[1]), int.Parse(words[2]));
                    ShowPartyScreen();
                    break;
                case "done":
                    // The module's done handler can refuse. The logic then stays set, and the next
                    // line reports which outcome happened.
                    PartyScreen().DoneLogic();
                    Console.WriteLine(PartyScreenManager.MyPartyScreenLogic == null ? "Party screen closed" : "Party screen stays open");
                    break;
                case "screen":
                    var shownMovie = Movie();
                    // Elements are walked in prefab order, so the click commands in brackets and
                    // the texts print as the prefab lists them.
                    foreach (var widget in shownMovie.Prefab.Descendants())
                    {
                        if (widget.Attribute("Command.Click") != null)
                            Console.WriteLine("[" + widget.Attribute("Command.Click").Value + "]");
                        var text = (string)widget.Attribute("Text");
                        if (text != null)
                            Console.WriteLine(text.StartsWith("@") ? shownMovie.DataSource.GetType().GetProperty(text.Substring(1)).GetValue(shownMovie.DataSource) : text);
                    }
                    break;
                case "click":
                    var movie = Movie();
                    // Only commands named by some Command.Click in the prefab can be clicked. The
                    // method with that name is then called on the data source without arguments,
                    // whether public or not.
                    if (!movie.Prefab.Descendants().Any(widget => (string)widget.Attribute("Command.Click") == words[1]))
                        throw new ArgumentException("no button " + words[1]);
                    movie.DataSource.GetType().GetMethod(words[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(movie.DataSource, null);
                    ShowScreens(true);
                    break;
                case "key":
                    // The key is released on the focused layer for one frame.
                    var input = ScreenManager.FocusedLayer.Input;
                    // Clearing the key after the tick stops later frames from seeing it again.
                    input.ReleasedKey = words[1];
                    ScreenManager.Tick(0.016f);
                    input.ReleasedKey = null;
                    ShowScreens(true);
                    break;
                case "cancel":
                    // Called only for its check, so cancel with no party screen open reports an
                    // error and pops no other screen.
                    PartyScreen();
                    PartyScreenManager.CloseScreen();
                    Console.WriteLine("Party screen closed");
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// A new campaign, or a saved one whose data each behaviour syncs: the sub-module adds its behaviours, each
        /// registers its events, then the session launches.
        /// </summary>
        private void StartCampaign(XElement save)
        {
            // Each start or load makes a new starter, and new Campaign() clears all event
            // listeners, so behaviours from an earlier campaign stop hearing events.
            Starter = new CampaignGameStarter();
            SubModule.OnGameStart(new Game(new Campaign()), Starter);
            if (save != null)
            {
                // Saved data is synced before RegisterEvents and the session launch, so listeners
                // first run with the loaded state. A key missing from the file leaves that
                // behaviour's value unchanged.
                var store = new SaveData(save, true);
                Starter.CampaignBehaviors.ForEach(behavior => behavior.SyncData(store));
            }
            Starter.CampaignBehaviors.ForEach(behavior => behavior.RegisterEvents());
            Console.WriteLine("Campaign started: " + string.Join(", ", Starter.CampaignBehaviors.Select(behavior => behavior.GetType().Name)));
            // Raised last, after every behaviour has registered, so each of their session-launched
            // listeners runs.
            CampaignEvents.OnSessionLaunchedEvent.Invoke(Starter);
        }

        // The current settlement's menu: the town menu in a town, the hideout menu in a hideout.
        private IEnumerable<GameMenuOption> MenuOptions()
        {
            // Any settlement that is not a town uses hideout_place. With no current settlement
            // this throws.
            var menuId = Settlement.CurrentSettlement.IsTown ? "town" : "hideout_place";
            return Starter.MenuOptions.Where(option => option.MenuId == menuId);
        }

        private static void AddTroops(TroopRoster roster, string[] words, int first)
        {
            // Reads id-count pairs from words[first] on, and an unpaired last word is ignored:
            // main looter 5 archer adds only five looters.
            for (var i = first; i + 1 < words.Length; i += 2)
                roster.AddToCounts(Troop(words[i]), int.Parse(words[i + 1]));
        }

        /// <summary>
        /// An unregistered id, or one registered as another type, throws here instead of giving
        /// null.
        /// </summary>
        private static CharacterObject Troop(string id) =>
            MBObjectManager.Instance.GetObject<CharacterObject>(id) ?? throw new ArgumentException("unknown troop " + id);

        private static PartyScreenLogic PartyScreen() =>
            PartyScreenManager.MyPartyScreenLogic ?? throw new InvalidOperationException("no party screen is open");

        // Left is the pool being recruited from, right is the player's party.
        private static void ShowPartyScreen()
        {
            var screen = PartyScreenManager.MyPartyScreenLogic;
            // Nothing is printed when no party screen is open.
            if (screen != null)
                Console.WriteLine("Party screen: left " + Describe(screen.MemberRosters[0]) + "; right " + Describe(screen.MemberRosters[1])
                    + "; gold change " + screen.PartyGoldChangeAmount);
        }

        private static void ShowScreens(bool showClosed)
        {
            // An open party screen is shown in place of any screen name. showClosed decides
            // whether an empty screen stack is reported.
            if (PartyScreenManager.MyPartyScreenLogic != null)
                ShowPartyScreen();
            else if (ScreenManager.TopScreen != null)
                Console.WriteLine("Screen: " + ScreenManager.TopScreen.GetType().Name);
            else if (showClosed)
                Console.WriteLine("Screen closed");
        }

        /// <summary>
        /// Takes the movie from the top screen's last layer that has one; a top screen with no
        /// movie counts as no screen.
        /// </summary>
        private static GauntletMovie Movie() =>
            ScreenManager.TopScreen?.Layers.Select(layer => layer.Movie).LastOrDefault(movie => movie != null)
                ?? throw new InvalidOperationException("no screen is open");

        /// <summary>
        /// If two parties share an id, the most recently created one is found.
        /// </summary>
        private static MobileParty FindParty(string id) =>
            MobileParty.All.FindLast(party => party.StringId == id) ?? throw new ArgumentException("unknown party " + id);

        /// <summary>
        /// Prints none when the roster holds no men, else each element as id and count in roster
        /// order, e.g. looter x10, archer x2.
        /// </summary>
        public static string Describe(TroopRoster roster) =>
            roster.TotalManCount == 0 ? "none" : string.Join(", ", roster.Select(element => element.Character.StringId + " x" + element.Number));

        /// <summary>
        /// A missing child or value attribute throws a NullReferenceException.
        /// </summary>
        private static string Value(XElement element, string name) => element.Element(name).Attribute("value").Value;
    }
}
