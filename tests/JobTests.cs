/*
 * Runs the module's jobs end to end by sending text commands to a GameHost and checking the
 * console text, the files and the game objects they produce. Start writes the settings file,
 * points the console at a fresh StringWriter and builds a new host that loads from the shared
 * module copy. Run then clears that writer before each batch, so a test must call Start before
 * Run. Pool opens a party screen and reads the recruit pool on its left side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Banditry.Host;
using TaleWorlds.CampaignSystem;
using TaleWorlds.SaveSystem;
using Xunit;

// The module's behaviours keep static state and the settings folder is one environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Banditry.Tests
{
    /// <summary>
    /// Each job through the game's part, as the host runs it. The module is loaded once a run, from a copy of
    /// Module/ whose ModuleData the tests lay out; the world is shared, so each test keeps its own ids.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Settings fragment that turns on deactivation; tests append it after other fragments to
        /// combine settings.
        /// </summary>
        private const string Deactivate = "<IsDeactivateModTrue>true</IsDeactivateModTrue>";
        /// <summary>
        /// Made once per run; Start points MODLIB_SETTINGS here, and the save test keeps its save
        /// file here too.
        /// </summary>
        private static readonly string SettingsFolder = Directory.CreateTempSubdirectory("banditry-settings").FullName;
        /// <summary>
        /// Static fields are initialised in text order, so SettingsFolder exists before the copy is
        /// made; renaming the copy's files never touches the source Module folder.
        /// </summary>
        private static readonly string ModuleCopy = CopyModule();
        /// <summary>
        /// Set only by Start, and xUnit builds a new instance for each test, so calling Run or
        /// reading this before Start throws a NullReferenceException.
        /// </summary>
        private StringWriter _output;

        private static string CopyModule()
        {
            // Climbs four folders from the build output folder (e.g. tests/bin/Debug/<framework>)
            // to the folder that holds Module.
            var module = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "Module"));
            var copy = Directory.CreateTempSubdirectory("banditry-module").FullName;
            foreach (var file in Directory.GetFiles(module, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to Module, so ModuleData/x.xml lands at
                // copy/ModuleData/x.xml.
                var target = Path.Combine(copy, Path.GetRelativePath(module, file));
                // File.Copy does not create missing folders, so each target folder is made first;
                // the copy folder is new, so no file already exists there.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        // Writes the settings file (none for null), loads the module and runs the commands.
        private GameHost Start(string settings, params string[] commands)
        {
            // Set before the host is built on every Start, so each loaded module reads its
            // settings from this folder.
            Environment.SetEnvironmentVariable("MODLIB_SETTINGS", SettingsFolder);
            var file = Path.Combine(SettingsFolder, "Banditry", "Banditry_Settings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // With no file the module falls back to its defaults; File.Delete does nothing when
            // the file is absent.
            if (settings == null)
                File.Delete(file);
            else
                File.WriteAllText(file, "<BanditrySettings><ID>Banditry_Settings</ID>" + settings + "</BanditrySettings>");
            // A fresh writer per Start, so _output holds only this host's loading and command
            // output.
            _output = new StringWriter();
            Console.SetOut(_output);
            var host = new GameHost(ModuleCopy);
            foreach (var command in commands)
                host.Run(command);
            return host;
        }

        // Runs the commands and gives what they printed.
        private string Run(GameHost host, params string[] commands)
        {
            // Clearing first makes the result only what these commands printed, not the earlier
            // startup text.
            _output.GetStringBuilder().Clear();
            foreach (var command in commands)
                host.Run(command);
            return _output.ToString();
        }

        [Fact]
        public void ModuleLoadsAndSwitchesThePartyTemplatesAtTheMainMenu()
        {
            var enabled = Path.Combine(ModuleCopy, "ModuleData", "BanditryPartyTemplates.xml");
            var disabled = Path.Combine(ModuleCopy, "ModuleData", "BanditryPartyTemplates_disabled.xml");
            Start(null);
            // Loading with no settings file enables the templates, which leaves the file under its
            // enabled name.
            Assert.Equal("Loaded module Banditry: Banditry.Main\nMain menu\n", _output.ToString().Replace("\r", ""));
            Assert.True(File.Exists(enabled));
            // Deactivation renames the enabled templates file to its _disabled name.
            Start(Deactivate);
            Assert.True(File.Exists(disabled) && !File.Exists(enabled));
            // Switching the party templates off has the same effect as deactivation and reports no
            // error.
            Start("<IsEnablePartyTemplatesTrue>false</IsEnablePartyTemplatesTrue>");
            Assert.True(File.Exists(disabled) && !File.Exists(enabled));
            Assert.DoesNotContain("Error", _output.ToString());
            Start(null);
            Assert.True(File.Exists(enabled) && !File.Exists(disabled));
            // With the enabled file moved away, neither name exists. Start(null) then looks for
            // the _disabled file to rename and reports it missing, and Deactivate reports the
            // enabled file missing.
            File.Move(enabled, enabled + ".away");
            Start(null);
            Assert.Contains("Error: Couldn't find BanditryPartyTemplates_disabled file! Did you delete or rename it?", _output.ToString());
            Start(Deactivate);
            Assert.Contains("Error: Couldn't find BanditryPartyTemplates file! Did you delete or rename it?", _output.ToString());
            // Puts the file back so later loads find the templates.
            File.Move(enabled + ".away", enabled);
        }

        [Fact]
        public void SettingsComeFromTheSavedFileOrTheDefaults()
        {
            var host = Start("<HideoutRecruitableMultiplier>3.5</HideoutRecruitableMultiplier>" + Deactivate);
            // The settings type lives in the module assembly loaded at run time, so it is reached
            // by reflection and read through dynamic.
            var instance = host.SubModule.GetType().Assembly.GetType("Banditry.BanditrySettings").GetProperty("Instance");
            dynamic saved = instance.GetValue(null);
            Assert.Equal(3.5f, saved.HideoutRecruitableMultiplier);
            // A field absent from the file keeps its default of 2.
            Assert.Equal(2f, saved.TownRecruitableMultiplier);
            Assert.True(saved.IsDeactivateModTrue);
            Start(null);
            // Instance is read again after the new Start, because the earlier object still holds
            // the values from the old file.
            dynamic defaults = instance.GetValue(null);
            Assert.Equal(2f, defaults.HideoutRecruitableMultiplier);
            Assert.False(defaults.IsDeactivateModTrue);
        }

        [Fact]
        public void CampaignStartAddsTheBehavioursAndTheDeactivationOnlyWhenAsked()
        {
            var host = Start(null);
            Assert.Equal("Campaign started: BanditryMenuBehavior, BanditryHideoutBehavior, BanditryTownBehavior\n",
                Run(host, "start").Replace("\r", ""));
            // Starting the campaign registers three menu options.
            Assert.Equal(3, host.Starter.MenuOptions.Count);
            host = Start(Deactivate);
            Assert.Contains("Campaign started: BanditryMenuBehavior, BanditryHideoutBehavior, BanditryTownBehavior, BanditryDeactivationBehavior",
                Run(host, "start"));
        }

        // Opens the option's party screen, reads the pool on its left and leaves without Done.
        private static string Pool(GameHost host, string option)
        {
            host.Run("option " + option);
            // Reads the left roster while the screen is open; cancel then closes the screen
            // without changing the pool.
            var pool = PartyScreenManager.MyPartyScreenLogic.MemberRosters[0];
            host.Run("cancel");
            return GameHost.Describe(pool) + " = " + pool.TotalManCount;
        }

        [Fact]
        public void HideoutPoolIsMadeOnFirstEntryGrowsDailyUnderTheCapAndIsDroppedWhenCleared()
        {
            var host = Start(null, "troop pool_bandit 1", "troop pool_thug 1", "troop pool_looter 0", "hideout pool_hideout Looters",
                "party pool_party pool_hideout pool_bandit 12 pool_thug 4 pool_looter 7", "main pool_bandit 10", "start", "enter pool_hideout");
            // 23 bandits at 2: 12 give 2, 4 give none, 7 give 1; the player's party is not counted.
            Assert.Equal("pool_bandit x2, pool_looter x1 = 3", Pool(host, "hideout_inspect_menu"));
            // One day adds one troop, 3 to 4.
            Run(host, "tick 1");
            Assert.EndsWith(" = 4", Pool(host, "hideout_inspect_menu"));
            // The pool stays at 4 on the next day, so it has reached its cap.
            Run(host, "tick 1");
            Assert.EndsWith(" = 4", Pool(host, "hideout_inspect_menu"));
            // A new campaign in the same run starts from a new pool.
            Run(host, "leave", "start", "enter pool_hideout");
            Assert.Equal("pool_bandit x2, pool_looter x1 = 3", Pool(host, "hideout_inspect_menu"));
            // Clearing the hideout and letting a day pass drops its pool, so opening the menu
            // fails on the missing dictionary key.
            Assert.Contains("error: The given key 'pool_hideout' was not present", Run(host, "clear pool_hideout", "tick 1", "option hideout_inspect_menu"));
            Run(host, "enter pool_hideout");
            // Entering the hideout again builds the pool afresh, back to 3.
            Assert.Equal("pool_bandit x2, pool_looter x1 = 3", Pool(host, "hideout_inspect_menu"));
        }

        [Fact]
        public void TownPoolComesFromGangLeadersByRelationAndGrowsDaily()
        {
            var host = Start(null, "troop looter 0", "town gang_town", "gangleader Gus gang_town 40", "gangleader Neg gang_town -5",
                "start", "enter gang_town");
            // Only Gus gives troops here, 4 of them; Neg's negative relation adds nothing.
            Assert.Equal("looter x4 = 4", Pool(host, "town_recruit_menu"));
            // The cap becomes 4 + 1 (relation 5) + 6 (relation 90); each of the three adds one a day while under it.
            Run(host, "gangleader Low gang_town 5", "gangleader Ally gang_town 90", "tick 1");
            Assert.Equal("looter x7 = 7", Pool(host, "town_recruit_menu"));
            Run(host, "tick 2");
            // Over two days the pool goes 7, then 10, then 11, because the second day stops at the
            // cap of 11.
            Assert.Equal("looter x11 = 11", Pool(host, "town_recruit_menu"));
            Run(host, "option town_recruit_menu", "move looter 5", "done", "leave", "start", "enter gang_town");
            // Recruiting 5 and pressing Done changes this campaign's pool, but the new campaign
            // builds a fresh pool of 11 from the same gang leaders.
            Assert.Equal("looter x11 = 11", Pool(host, "town_recruit_menu"));
        }

        [Fact]
        public void MenusOfferRecruitingOverTheCurrentSettlementsPool()
        {
            var host = Start(null, "troop looter 0", "troop menu_bandit 1", "town menu_town", "gangleader Gus menu_town 0",
                "hideout menu_hideout Looters", "party menu_party menu_hideout menu_bandit 10", "main menu_bandit 1", "start");
            // The town menu shows only the town option. The screen shows the pool (Gus at relation
            // 0 gives 1 looter) on the left and the player's party on the right, with no gold
            // change before any move.
            Assert.Equal("Entered menu_town\ntown_recruit_menu: Recruit from gangleaders\nParty screen: left looter x1; right menu_bandit x1; gold change 0\n",
                Run(host, "enter menu_town", "menu", "option town_recruit_menu").Replace("\r", ""));
            Assert.Equal("Party screen closed\nEntered menu_hideout\nhideout_inspect_menu: Recruits bandits\nhideout_screen_menu: Inspect hideout\nParty screen: left menu_bandit x2; right menu_bandit x1; gold change 0\n",
                Run(host, "cancel", "leave", "enter menu_hideout", "menu", "option hideout_inspect_menu").Replace("\r", ""));
        }

        [Fact]
        public void RecruitingChargesTheCostAndDoneWritesThePoolBack()
        {
            var host = Start(null, "troop looter 1", "troop buy_bandit 2", "town buy_town", "gangleader Gus buy_town 40",
                "gangleader Zed buy_town 0", "hideout buy_hideout Looters", "party buy_party buy_hideout buy_bandit 10", "gold 100",
                "start", "enter buy_town");
            // Moving 2 looters costs 60, which is 30 each. The pool of 5 comes from Gus giving 4
            // and Zed giving 1.
            Assert.Contains("left looter x3; right looter x2; gold change -60", Run(host, "option town_recruit_menu", "move looter 2", "cancel"));
            // Cancel leaves the pool unchanged at 5.
            Assert.Equal("looter x5 = 5", Pool(host, "town_recruit_menu"));
            Run(host, "option town_recruit_menu", "move looter 2", "done");
            // Done writes the pool back, 5 - 2 = 3.
            Assert.Equal("looter x3 = 3", Pool(host, "town_recruit_menu"));
            Run(host, "leave", "enter buy_hideout", "option hideout_inspect_menu", "move buy_bandit 1", "done");
            // No party with id Recruits remains after Done.
            Assert.DoesNotContain(MobileParty.All, party => party.StringId == "Recruits");
            Assert.Equal("buy_bandit x1 = 1", Pool(host, "hideout_inspect_menu"));
            // Gold goes from 100 to -10, which is 60 for the two looters plus 50 for the bandit.
            Assert.Equal("main members: looter x2, buy_bandit x1; prisoners: none; gold: -10\n", Run(host, "show main").Replace("\r", ""));
        }

        [Fact]
        public void PoolsSurviveSaveAndLoadAndUndeclaredTypesAreRefused()
        {
            var file = Path.Combine(SettingsFolder, "save.sav");
            // The save is taken after both pools exist (town 4, hideout 2); the recruiting that
            // follows changes them only after the save.
            var host = Start(null, "troop looter 0", "troop save_bandit 1", "town save_town", "gangleader Gus save_town 40",
                "hideout save_hideout Looters", "party save_party save_hideout save_bandit 10", "start", "enter save_town", "leave", "enter save_hideout",
                "save " + file, "option hideout_inspect_menu", "move save_bandit 2", "done", "leave", "enter save_town",
                "option town_recruit_menu", "move looter 4", "done");
            host = Start(null, "load " + file, "enter save_town");
            // Loading restores the saved town pool, not the reduced one.
            Assert.Equal("looter x4 = 4", Pool(host, "town_recruit_menu"));
            Run(host, "leave", "enter save_hideout");
            Assert.Equal("save_bandit x2 = 2", Pool(host, "hideout_inspect_menu"));
            var undeclared = new List<int>();
            // Syncing a List<int>, a type the save data does not declare, throws.
            Assert.Throws<InvalidOperationException>(() => new SaveData(new XElement("Save"), false).SyncData("key", ref undeclared));
        }

        [Fact]
        public void SessionLaunchStripsTheModsTroopsFromEveryParty()
        {
            // The test treats the five troops ransacker, pillager, scrimmager, manslayer and
            // vandal as the module's own; strip_keep stands for an ordinary troop.
            var host = Start(Deactivate, "troop ransacker 2", "troop pillager 2", "troop scrimmager 2", "troop manslayer 3", "troop vandal 3",
                "troop strip_keep 1", "town strip_town", "party strip_party strip_town ransacker 3 strip_keep 2 manslayer 1",
                "prisoner strip_party vandal 4 pillager 1 strip_keep 1", "main scrimmager 2 strip_keep 5",
                "prisoner strip_town vandal 2 strip_keep 3");
            Assert.Contains("Successfully removed mod data from current save!", Run(host, "start"));
            // Deactivation removes those troops from party members, from prisoners and from the
            // main party, and keeps strip_keep.
            Assert.Equal("strip_party members: strip_keep x2; prisoners: strip_keep x1\nmain members: strip_keep x5; prisoners: none; gold: 0\n",
                Run(host, "show strip_party", "show main").Replace("\r", ""));
            // The settlement's prison roster is stripped as well.
            Assert.Equal("strip_keep x3", GameHost.Describe(Settlement.Find("strip_town").Party.PrisonRoster));
        }

        [Fact]
        public void HideoutScreenShowsThePoolRecruitsAndCloses()
        {
            var host = Start(null, "troop screen_bandit 1", "hideout screen_hideout Sea_Raiders", "party screen_party screen_hideout screen_bandit 20",
                "main screen_bandit 4", "start", "enter screen_hideout");
            Assert.Contains("hideout_screen_menu: Inspect hideout", Run(host, "menu"));
            // The hideout screen lists 4 recruits and counts 24 troops, which is the hideout
            // party's 20 plus the main party's 4, followed by its two buttons.
            Assert.Equal("Screen: HideoutScreen\nSea_Raiders\n4 recruits available.\n24 total troops currently in this hideout.\n"
                + "[OpenRecruitScreenInHideout]\nRecruit\n[ExecuteDone]\nDone\n", Run(host, "option hideout_screen_menu", "screen").Replace("\r", ""));
            Assert.Contains("Party screen: left screen_bandit x4; right screen_bandit x4", Run(host, "click OpenRecruitScreenInHideout", "cancel"));
            // The Exit hot key closes the screen.
            Assert.EndsWith("Screen closed\n", Run(host, "key Exit").Replace("\r", ""));
            // The Done button also closes a reopened screen.
            Assert.EndsWith("Screen closed\n", Run(host, "option hideout_screen_menu", "click ExecuteDone").Replace("\r", ""));
        }
    }
}
