// Stand-in for the game's save system (TaleWorlds.SaveSystem): saves what the behaviours sync, by the types the definers declare.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.SaveSystem
{
    public abstract class SaveableTypeDefiner
    {
        private readonly HashSet<Type> _definedTypes = new HashSet<Type>();

        /// <summary>
        /// saveBaseId is ignored, as are the ids passed to AddClassDefinition, whereas the game
        /// uses these ids to identify saved types.
        /// </summary>
        protected SaveableTypeDefiner(int saveBaseId)
        {
        }

        protected virtual void DefineClassTypes()
        {
        }

        protected virtual void DefineContainerDefinitions()
        {
        }

        protected void AddClassDefinition(Type type, int saveId)
        {
            _definedTypes.Add(type);
        }

        protected void ConstructContainerDefinition(Type type)
        {
            _definedTypes.Add(type);
        }

        // The game finds the definers itself, in the loaded assemblies that build on its save system.
        internal static HashSet<Type> FindDefinedTypes()
        {
            var types = new HashSet<Type>();
            var definerTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == typeof(SaveableTypeDefiner).Assembly.GetName().Name))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(SaveableTypeDefiner)) && !type.IsAbstract);
            foreach (var definerType in definerTypes)
            {
                var definer = (SaveableTypeDefiner)Activator.CreateInstance(definerType, true);
                definer.DefineClassTypes();
                definer.DefineContainerDefinitions();
                types.UnionWith(definer._definedTypes);
            }
            return types;
        }
    }

    /// <summary>
    /// A saved game's data: strings and numbers as they are, rosters as troop ids and counts, declared classes by
    /// their saveable properties and declared dictionaries by their entries. Anything else is refused.
    /// </summary>
    public class SaveData : IDataStore
    {
        private readonly XElement _root;
        private readonly bool _isLoading;
        private readonly HashSet<Type> _definedTypes = SaveableTypeDefiner.FindDefinedTypes();

        public SaveData(XElement root, bool isLoading)
        {
            _root = root;
            _isLoading = isLoading;
        }

        public bool SyncData<T>(string key, ref T data)
        {
            if (!_isLoading)
                _root.Add(Write(key, data, typeof(T)));
            else if (_root.Element(key) != null)
                data = (T)Read(_root.Element(key), typeof(T));
            return true;
        }

        private XElement Write(string name, object value, Type type)
        {
            var element = new XElement(name);
            if (type == typeof(string) || type.IsPrimitive)
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            else if (type == typeof(TroopRoster))
                element.Add(((TroopRoster)value).Select(troop => new XElement("Troop", new XAttribute("id", troop.Character.StringId), new XAttribute("count", troop.Number))));
            else if (!_definedTypes.Contains(type))
                throw new InvalidOperationException("Cannot save " + type + ": no SaveableTypeDefiner declares it");
            else if (value is IDictionary dictionary)
                foreach (DictionaryEntry entry in dictionary)
                    element.Add(new XElement("Entry", Write("Key", entry.Key, type.GetGenericArguments()[0]), Write("Value", entry.Value, type.GetGenericArguments()[1])));
            else
                foreach (var property in SaveableProperties(type))
                    element.Add(Write(property.Name, property.GetValue(value), property.PropertyType));
            return element;
        }

        private object Read(XElement element, Type type)
        {
            if (type == typeof(string) || type.IsPrimitive)
                return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            if (type == typeof(TroopRoster))
            {
                var roster = new TroopRoster();
                foreach (var troop in element.Elements())
                    roster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>((string)troop.Attribute("id")), (int)troop.Attribute("count"));
                return roster;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (var entry in element.Elements())
                    dictionary.Add(Read(entry.Element("Key"), type.GetGenericArguments()[0]), Read(entry.Element("Value"), type.GetGenericArguments()[1]));
                return dictionary;
            }
            var value = RuntimeHelpers.GetUninitializedObject(type);
            foreach (var property in SaveableProperties(type))
                property.SetValue(value, Read(element.Element(property.Name), property.PropertyType));
            return value;
        }

        /// <summary>
        /// Saved properties are matched by name here, and LocalSaveId is never read, whereas the
        /// game's save system identifies properties by their save ids.
        /// </summary>
        private static IEnumerable<PropertyInfo> SaveableProperties(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(property => property.IsDefined(typeof(SaveablePropertyAttribute)));
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SaveablePropertyAttribute : Attribute
    {
        public int LocalSaveId { get; }

        public SaveablePropertyAttribute(int localSaveId)
        {
            LocalSaveId = localSaveId;
        }
    }
}
