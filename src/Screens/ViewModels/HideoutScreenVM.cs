/*
 * View model behind the hideout screen. Its bound properties read the current hideout's pool data
 * each time they are fetched, and its actions start recruitment from that pool or close the
 * screen.
 */
using TaleWorlds.Library;
using Banditry.Behaviors;
using Banditry.Data;
using Banditry.Screens.Logic;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Engine.Screens;

namespace Banditry.Screens.ViewModels
{
    class HideoutScreenVM : ViewModel
    {
        private void OpenRecruitScreenInHideout()
        {
            // The behavior type tells the recruitment logic to write the result back into the
            // hideout's pool.
            PartyScreenRecruitmentLogic.Recruit(BanditryHideoutBehavior.CurrentHideoutData.RecruitmentPool, typeof(BanditryHideoutBehavior));
        }

        public void ExecuteDone()
        {
            ScreenManager.PopScreen();
        }

        [DataSourceProperty]
        public string RecruitCount
        {
            get
            {
                // Like the other properties here, this throws if the current settlement has no
                // hideout entry.
                return string.Format("{0} recruits available.", BanditryHideoutBehavior.CurrentHideoutData.AvailableRecruits.ToString());
            }
        }

        [DataSourceProperty]
        public string TotalTroopCount
        {
            get
            {
                return string.Format("{0} total troops currently in this hideout.", BanditryHideoutBehavior.CurrentHideoutData.TotalTroopCount.ToString());
            }
        }

        [DataSourceProperty]
        public string HideoutName
        {
            get
            {
                return BanditryHideoutBehavior.CurrentHideoutData.TypeOfBandit;
            }
        }
    }
}
