using System;
using System.IO;
using System.Reflection;
using Xunit;

// The module's behaviours keep static state and the settings folder is one environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Banditry.Tests
{
    public class JobTests
    {
        private static readonly string SettingsFolder = Directory.CreateTempSubdirectory("banditry-settings").FullName;
        private static readonly Assembly Module = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "Module", "bin", "Win64_Shipping_Client", "Banditry.dll"));

        private static void WriteSettings(string settings)
        {
            Environment.SetEnvironmentVariable("MODLIB_SETTINGS", SettingsFolder);
            var file = Path.Combine(SettingsFolder, "Banditry", "Banditry_Settings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (settings == null)
                File.Delete(file);
            else
                File.WriteAllText(file, "<BanditrySettings><ID>Banditry_Settings</ID>" + settings + "</BanditrySettings>");
        }

        [Fact]
        public void J3_SettingsComeFromTheSavedFileOrTheDefaults()
        {
            var instance = Module.GetType("Banditry.BanditrySettings").GetProperty("Instance");
            WriteSettings("<HideoutRecruitableMultiplier>3.5</HideoutRecruitableMultiplier><IsDeactivateModTrue>true</IsDeactivateModTrue>");
            dynamic saved = instance.GetValue(null);
            Assert.Equal(3.5f, saved.HideoutRecruitableMultiplier);
            Assert.Equal(2f, saved.TownRecruitableMultiplier);
            Assert.True(saved.IsDeactivateModTrue);
            WriteSettings(null);
            dynamic defaults = instance.GetValue(null);
            Assert.Equal(2f, defaults.HideoutRecruitableMultiplier);
            Assert.False(defaults.IsDeactivateModTrue);
        }
    }
}
