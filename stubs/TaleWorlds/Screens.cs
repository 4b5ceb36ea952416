// Stand-in for the game's screens, Gauntlet UI and input (TaleWorlds.Engine, GauntletUI, InputSystem), plainly.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    public static class LoadingWindow
    {
        /// <summary>
        /// Empty in this stub; in the game this call hides the global loading window.
        /// </summary>
        public static void DisableGlobalLoadingWindow()
        {
        }
    }
}

namespace TaleWorlds.Engine.Screens
{
    public abstract class ScreenBase
    {
        public List<GauntletLayer> Layers { get; } = new List<GauntletLayer>();

        protected internal virtual void OnInitialize()
        {
        }

        protected internal virtual void OnActivate()
        {
        }

        protected internal virtual void OnDeactivate()
        {
        }

        protected internal virtual void OnFinalize()
        {
        }

        protected internal virtual void OnFrameTick(float dt)
        {
        }

        public void AddLayer(GauntletLayer layer)
        {
            Layers.Add(layer);
        }

        public void RemoveLayer(GauntletLayer layer)
        {
            Layers.Remove(layer);
        }
    }

    public static class ScreenManager
    {
        private static readonly List<ScreenBase> _screens = new List<ScreenBase>();

        public static ScreenBase TopScreen => _screens.LastOrDefault();
        public static GauntletLayer FocusedLayer { get; private set; }

        public static void PushScreen(ScreenBase screen)
        {
            TopScreen?.OnDeactivate();
            _screens.Add(screen);
            screen.OnInitialize();
            screen.OnActivate();
        }

        public static void PopScreen()
        {
            var screen = TopScreen;
            screen.OnDeactivate();
            screen.OnFinalize();
            _screens.Remove(screen);
            TopScreen?.OnActivate();
        }

        public static void Tick(float dt)
        {
            TopScreen?.OnFrameTick(dt);
        }

        // Only a focus layer takes the focus.
        public static void TrySetFocus(GauntletLayer layer)
        {
            if (layer.IsFocusLayer)
                FocusedLayer = layer;
        }

        public static void TryLoseFocus(GauntletLayer layer)
        {
            if (FocusedLayer == layer)
                FocusedLayer = null;
        }
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public class GauntletLayer
    {
        // The loaded modules' GUI/Prefabs folders.
        public static List<string> PrefabFolders { get; } = new List<string>();

        public bool IsFocusLayer { get; set; }
        public InputRestrictions InputRestrictions { get; } = new InputRestrictions();
        public InputContext Input { get; } = new InputContext();
        public GauntletMovie Movie { get; private set; }

        /// <summary>
        /// Both arguments are ignored here; in the game localOrder sets where the layer is drawn
        /// among the other layers.
        /// </summary>
        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer")
        {
        }

        public GauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            var file = PrefabFolders.Select(folder => Path.Combine(folder, movieName + ".xml")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No prefab found for movie " + movieName);
            Movie = new GauntletMovie(XDocument.Load(file), dataSource);
            return Movie;
        }
    }

    public class InputRestrictions
    {
        public bool MouseVisibility { get; private set; }
        public InputUsageMask InputUsageMask { get; private set; }

        public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All)
        {
            MouseVisibility = isMouseVisible;
            InputUsageMask = mask;
        }
    }
}

namespace TaleWorlds.GauntletUI.Data
{
    public class GauntletMovie
    {
        public XDocument Prefab { get; }
        public ViewModel DataSource { get; }

        public GauntletMovie(XDocument prefab, ViewModel dataSource)
        {
            Prefab = prefab;
            DataSource = dataSource;
        }
    }
}

namespace TaleWorlds.InputSystem
{
    public enum InputUsageMask
    {
        Invalid = 0,
        Mouse = 1,
        Keyboard = 2,
        Gamepad = 4,
        All = 7
    }

    public class GameKeyContext
    {
        public string GameKeyCategoryId { get; }

        public GameKeyContext(string id)
        {
            GameKeyCategoryId = id;
        }
    }

    public static class HotKeyManager
    {
        public static GameKeyContext GetCategory(string categoryId) => new GameKeyContext(categoryId);
    }

    public class InputContext
    {
        // The key released in this frame, by hot key name or game key number.
        public string ReleasedKey { get; set; }
        public List<GameKeyContext> Categories { get; } = new List<GameKeyContext>();

        public void RegisterHotKeyCategory(GameKeyContext category)
        {
            Categories.Add(category);
        }

        public bool IsHotKeyReleased(string hotKeyId) => ReleasedKey == hotKeyId;

        public bool IsGameKeyReleased(int gameKey) => ReleasedKey == gameKey.ToString();
    }
}
