/*
 * Town counterpart of the hideout data: a saved town ID and recruitment roster, with the
 * settlement looked up by ID on each read.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.SaveSystem;

namespace Banditry.Data
{
    internal class TownData
    {
        [SaveableProperty(0)]
        public string TownID { get; set; }

        [SaveableProperty(1)]
        public TroopRoster RecruitmentPool { get; set; }

        public TownData(string townID, TroopRoster recruitmentPool)
        {
            TownID = townID;
            RecruitmentPool = recruitmentPool;
        }

        public Settlement Town { get { return Settlement.Find(TownID); } }

        /// <summary>
        /// Counts the men in the pool, not the distinct troop types.
        /// </summary>
        public int AvailableRecruits { get { return RecruitmentPool.TotalManCount; } }

    }
}
