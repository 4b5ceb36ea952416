// Stand-in for the game's core API (TaleWorlds.Core, Library, Localization, ObjectSystem, MountAndBlade), plainly.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Library;

// The game's part calls the sub-module's steps, as the game does from inside its own assemblies.
[assembly: InternalsVisibleTo("Banditry.Host")]

namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public GameType GameType { get; }

        public Game(GameType gameType)
        {
            GameType = gameType;
        }
    }

    public class InformationMessage
    {
        public string Information { get; }
        public Color Color { get; }

        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }
    }

    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            // Prints only the text and ignores the colour, whereas the game shows the message in
            // its colour in the message log.
            Console.WriteLine(message.Information);
        }
    }

    public static class Extensions
    {
        public static T GetRandomElement<T>(this IReadOnlyList<T> list)
        {
            return list[Random.Shared.Next(list.Count)];
        }
    }
}

namespace TaleWorlds.Library
{
    public struct Color
    {
        public float Red;
        public float Green;
        public float Blue;

        public static Color FromUint(uint color)
        {
            return new Color { Red = (color >> 16 & 0xff) / 255f, Green = (color >> 8 & 0xff) / 255f, Blue = (color & 0xff) / 255f };
        }
    }

    public class ViewModel
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DataSourcePropertyAttribute : Attribute
    {
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _value;

        public TextObject(string value = "", Dictionary<string, object> attributes = null)
        {
            // attributes are ignored and ToString gives the text unchanged, whereas the game fills
            // the text's variables from them.
            _value = value;
        }

        public override string ToString() => _value;
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectManager
    {
        public static MBObjectManager Instance { get; } = new MBObjectManager();

        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public void RegisterObject(string stringId, object obj)
        {
            _objects[stringId] = obj;
        }

        public T GetObject<T>(string objectName) where T : class
        {
            return _objects.TryGetValue(objectName, out var obj) ? obj as T : null;
        }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }
    }
}
