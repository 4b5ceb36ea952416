using System;
using System.IO;
using Banditry.Host;
using TaleWorlds.CampaignSystem;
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
        private const string Deactivate = "<IsDeactivateModTrue>true</IsDeactivateModTrue>";
        private static readonly string SettingsFolder = Directory.CreateTempSubdirectory("banditry-settings").FullName;
        private static readonly string ModuleCopy = CopyModule();
        private StringWriter _output;

        private static string CopyModule()
        {
            var module = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "Module"));
            var copy = Directory.CreateTempSubdirectory("banditry-module").FullName;
            foreach (var file in Directory.GetFiles(module, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(module, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        // Writes the settings file (none for null), loads the module and runs the commands.
        private GameHost Start(string settings, params string[] commands)
        {
            Environment.SetEnvironmentVariable("MODLIB_SETTINGS", SettingsFolder);
            var file = Path.Combine(SettingsFolder, "Banditry", "Banditry_Settings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (settings == null)
                File.Delete(file);
            else
                File.WriteAllText(file, "<BanditrySettings><ID>Banditry_Settings</ID>" + settings + "</BanditrySettings>");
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
            _output.GetStringBuilder().Clear();
            foreach (var command in commands)
                host.Run(command);
            return _output.ToString();
        }

        [Fact]
        public void J1_J2_ModuleLoadsAndSwitchesThePartyTemplatesAtTheMainMenu()
        {
            var enabled = Path.Combine(ModuleCopy, "ModuleData", "BanditryPartyTemplates.xml");
            var disabled = Path.Combine(ModuleCopy, "ModuleData", "BanditryPartyTemplates_disabled.xml");
            Start(null);
            Assert.Equal("Loaded module Banditry: Banditry.Main\nMain menu\n", _output.ToString().Replace("\r", ""));
            Assert.True(File.Exists(enabled));
            Start(Deactivate);
            Assert.True(File.Exists(disabled) && !File.Exists(enabled));
            Start("<IsEnablePartyTemplatesTrue>false</IsEnablePartyTemplatesTrue>");
            Assert.True(File.Exists(disabled) && !File.Exists(enabled));
            Assert.DoesNotContain("Error", _output.ToString());
            Start(null);
            Assert.True(File.Exists(enabled) && !File.Exists(disabled));
            File.Move(enabled, enabled + ".away");
            Start(null);
            Assert.Contains("Error: Couldn't find BanditryPartyTemplates_disabled file! Did you delete or rename it?", _output.ToString());
            Start(Deactivate);
            Assert.Contains("Error: Couldn't find BanditryPartyTemplates file! Did you delete or rename it?", _output.ToString());
            File.Move(enabled + ".away", enabled);
        }

        [Fact]
        public void J3_SettingsComeFromTheSavedFileOrTheDefaults()
        {
            var host = Start("<HideoutRecruitableMultiplier>3.5</HideoutRecruitableMultiplier>" + Deactivate);
            var instance = host.SubModule.GetType().Assembly.GetType("Banditry.BanditrySettings").GetProperty("Instance");
            dynamic saved = instance.GetValue(null);
            Assert.Equal(3.5f, saved.HideoutRecruitableMultiplier);
            Assert.Equal(2f, saved.TownRecruitableMultiplier);
            Assert.True(saved.IsDeactivateModTrue);
            Start(null);
            dynamic defaults = instance.GetValue(null);
            Assert.Equal(2f, defaults.HideoutRecruitableMultiplier);
            Assert.False(defaults.IsDeactivateModTrue);
        }

        [Fact]
        public void J4_CampaignStartAddsTheBehavioursAndTheDeactivationOnlyWhenAsked()
        {
            var host = Start(null);
            Assert.Equal("Campaign started: BanditryMenuBehavior, BanditryHideoutBehavior, BanditryTownBehavior\n",
                Run(host, "start").Replace("\r", ""));
            Assert.Equal(2, host.Starter.MenuOptions.Count);
            host = Start(Deactivate);
            Assert.Contains("Campaign started: BanditryMenuBehavior, BanditryHideoutBehavior, BanditryTownBehavior, BanditryDeactivationBehavior",
                Run(host, "start"));
        }

        [Fact]
        public void J10_SessionLaunchStripsTheModsTroopsFromEveryParty()
        {
            var host = Start(Deactivate, "troop ransacker 2", "troop pillager 2", "troop scrimmager 2", "troop manslayer 3", "troop vandal 3",
                "troop j10_keep 1", "town j10_town", "party j10_party j10_town ransacker 3 j10_keep 2 manslayer 1",
                "prisoner j10_party vandal 4 pillager 1 j10_keep 1", "main scrimmager 2 j10_keep 5");
            Assert.Contains("Successfully removed mod data from current save!", Run(host, "start"));
            Assert.Equal("j10_party members: j10_keep x2; prisoners: j10_keep x1\nmain members: j10_keep x5; prisoners: none; gold: 0\n",
                Run(host, "show j10_party", "show main").Replace("\r", ""));
        }
    }
}
