/*
 * Full-screen Gauntlet view for a hideout, showing the HideoutScreen movie bound to a
 * HideoutScreenVM. OnInitialize creates the layer and loads the movie. OnActivate takes input
 * focus and OnDeactivate releases it. Each frame the screen checks for the exit keys and pops
 * itself when one is released, and OnFinalize removes the layer.
 */
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using Banditry.Screens.ViewModels;

namespace Banditry.Screens
{
    class HideoutScreen : ScreenBase
    {
        private HideoutScreenVM _dataSource;
        private GauntletLayer _gauntletLayer;
        private GauntletMovie _movie;
        protected override void OnFrameTick(float dt)
        {
            base.OnFrameTick(dt);
            // Runs every frame, so any global loading window stays hidden while this screen is up.
            LoadingWindow.DisableGlobalLoadingWindow();
            // The Exit hotkey is looked up in the category that OnActivate registers.
            var doneInput = _gauntletLayer.Input.IsHotKeyReleased("Exit") || _gauntletLayer.Input.IsGameKeyReleased(34);

            if (doneInput)
            {
                ScreenManager.PopScreen();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _dataSource = new HideoutScreenVM();
            _gauntletLayer = new GauntletLayer(100, "GauntletLayer")
            {
                IsFocusLayer = true
            };

            AddLayer(_gauntletLayer);

            // All input goes to this layer while it has focus.
            _gauntletLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
            _movie = _gauntletLayer.LoadMovie("HideoutScreen", _dataSource);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Activation repeats the restriction and focus set in OnInitialize, so they hold again
            // each time the screen comes back to the top.
            _gauntletLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
            _gauntletLayer.Input.RegisterHotKeyCategory(HotKeyManager.GetCategory("GenericCampaignPanelsGameKeyCategory"));
            _gauntletLayer.IsFocusLayer = true;
            ScreenManager.TrySetFocus(_gauntletLayer);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _gauntletLayer.IsFocusLayer = false;
            ScreenManager.TryLoseFocus(_gauntletLayer);
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            RemoveLayer(_gauntletLayer);
            _dataSource = null;
            _gauntletLayer = null;
        }
    }
}
