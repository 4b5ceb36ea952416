// Stand-in for ModLib's settings: reads a mod's saved settings file, or gives the defaults without one.
using System;
using System.IO;
using System.Xml.Serialization;

namespace ModLib.Definitions
{
    public abstract class SettingsBase
    {
        public abstract string ModName { get; }
        public abstract string ModuleFolderName { get; }
        public abstract string ID { get; set; }
    }

    public static class SettingsDatabase
    {
        /// <summary>
        /// Reads MODLIB_SETTINGS (default: ModLib under the user's documents) / ModuleFolderName / ID.xml on every call.
        /// </summary>
        public static T GetSettings<T>() where T : SettingsBase, new()
        {
            var settings = new T();
            var folder = Environment.GetEnvironmentVariable("MODLIB_SETTINGS")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ModLib");
            var file = Path.Combine(folder, settings.ModuleFolderName, settings.ID + ".xml");
            if (!File.Exists(file))
                return settings;
            using (var stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}

namespace ModLib.Definitions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SettingPropertyAttribute : Attribute
    {
        public string DisplayName { get; }
        public float MinValue { get; }
        public float MaxValue { get; }
        public string HintText { get; }

        public SettingPropertyAttribute(string displayName, float minValue, float maxValue, string hintText)
        {
            DisplayName = displayName;
            MinValue = minValue;
            MaxValue = maxValue;
            HintText = hintText;
        }

        public SettingPropertyAttribute(string displayName, string hintText)
        {
            DisplayName = displayName;
            HintText = hintText;
        }
    }
}
