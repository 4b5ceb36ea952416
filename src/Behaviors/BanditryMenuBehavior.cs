/*
 * Adds three options to the campaign game menus when a session starts, two on the hideout place
 * menu and one on the town menu. The two recruit options pass the matching recruitment roster and
 * the owning behavior's type to the shared recruitment logic. The inspect option opens a new
 * hideout screen instead.
 */
using Banditry.Screens;
using Banditry.Screens.Logic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Engine.Screens;

namespace Banditry.Behaviors
{
    internal class BanditryMenuBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            // The listener is non-serialized, so it is attached again each session and the menu
            // options are rebuilt on every launch.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        /// <summary>
        /// This behavior stores nothing itself, so there is no data to sync.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption("hideout_place", "hideout_inspect_menu", "Recruits bandits",
                (args) => {
                    // Each condition only sets the Recruit leave type and returns true, so the
                    // option is never hidden or disabled.
                    args.optionLeaveType = GameMenuOption.LeaveType.Recruit;

                    return true;
                }, OnRecruitsBanditsClicked,
                false, 1);

            campaignGameStarter.AddGameMenuOption("hideout_place", "hideout_screen_menu", "Inspect hideout",
                (args) => {
                    args.optionLeaveType = GameMenuOption.LeaveType.Recruit;

                    return true;
                }, (args) => ScreenManager.PushScreen(new HideoutScreen()),
                false, 2);

            campaignGameStarter.AddGameMenuOption("town", "town_recruit_menu", "Recruit from gangleaders",
                (args) => {
                    args.optionLeaveType = GameMenuOption.LeaveType.Recruit;

                    return true;
                }, OnRecruitFromGangleadersClicked,
                false, 6);
        }

        private void OnRecruitsBanditsClicked(MenuCallbackArgs args)
        {
            // The static current hideout data is read when the option is clicked, so the pool
            // passed is whatever that property holds at that moment.
            PartyScreenRecruitmentLogic.Recruit(BanditryHideoutBehavior.CurrentHideoutData.RecruitmentPool, typeof(BanditryHideoutBehavior));
        }
        private void OnRecruitFromGangleadersClicked(MenuCallbackArgs args)
        {
            PartyScreenRecruitmentLogic.Recruit(BanditryTownBehavior.CurrentTownData.RecruitmentPool, typeof(BanditryTownBehavior));
        }
    }
}
