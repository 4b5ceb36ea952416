/*
 * Holds a hideout's ID and its recruitment roster, which are the only two saved properties. The
 * settlement, bandit faction name and troop counts are recomputed from them on each read.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.SaveSystem;

namespace Banditry.Data
{
    internal class HideoutData
    {
        [SaveableProperty(0)]
        public string HideoutID { get; set; }

        [SaveableProperty(1)]
        public TroopRoster RecruitmentPool { get; set; }

        public HideoutData(string hideoutID, TroopRoster recruitmentPool)
        {
            HideoutID = hideoutID;
            RecruitmentPool = recruitmentPool;
        }

        public Settlement Hideout { get { return Settlement.Find(HideoutID); } }

        public int AvailableRecruits { get { return RecruitmentPool.TotalManCount; } }

        public string TypeOfBandit { get { return Hideout.MapFaction.Name.ToString(); } }

        public int TotalTroopCount { get
            {
                // Merges every party's member roster into a temporary roster to count the men; for
                // parties of 5 and 8 men this returns 13.
                var rosters = new TroopRoster();
                Hideout.Parties.ToList().ForEach(party => rosters.Add(party.MemberRoster));
                return rosters.TotalManCount; 
            } 
        }
    }
}
