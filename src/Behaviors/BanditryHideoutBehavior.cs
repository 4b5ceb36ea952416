/*
 * Keeps a recruitment pool for each hideout the player has entered, keyed by settlement ID and
 * saved with the campaign. The player's first visit builds the pool from the bandit parties
 * present. Each day the pool grows by one troop while it is below a cap taken from the current
 * bandit count, and the pools of hideouts no longer infested are dropped. The dictionary is
 * static, so the hideout screen and the party screen logic reach the current pool through
 * CurrentHideoutData.
 */
using Banditry.Data;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Banditry.Behaviors
{
    class BanditryHideoutBehavior : CampaignBehaviorBase
    {
        private static Dictionary<string, HideoutData> _hideoutDataDict = new Dictionary<string, HideoutData>();
        /// <summary>
        /// Read once, when the type is first initialized, so it keeps that value for the rest of
        /// the process.
        /// </summary>
        private static double _hideoutRecruitableMultiplier = BanditrySettings.Instance.HideoutRecruitableMultiplier;

        /// <summary>
        /// Throws unless the player's current settlement has an entry, which exists only from the
        /// player's first visit until the daily tick drops it.
        /// </summary>
        public static HideoutData CurrentHideoutData =>
            _hideoutDataDict[Settlement.CurrentSettlement.StringId];

        // Each campaign adds a new behavior and starts with no pools, until a save is synced.
        public BanditryHideoutBehavior()
        {
            _hideoutDataDict = new Dictionary<string, HideoutData>();
        }

        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnDailyTick);
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEntered);
        }

        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("Banditry_hideoutDataDict", ref _hideoutDataDict);
        }

        private void OnDailyTick()
        {
            // Loops over a copy of the keys because entries are removed inside the loop.
            foreach (var hideout in _hideoutDataDict.Keys.ToList())
            {
                if (!Settlement.Find(hideout).Hideout.IsInfested)
                {
                    // A cleared hideout loses its pool, and a later visit builds a new one from
                    // whichever bandits are there then.
                    _hideoutDataDict.Remove(hideout);
                    continue;
                }

                Settlement settlement = Settlement.Find(hideout);
                List<CharacterObject> combinedPartiesTroopList = new List<CharacterObject>();
                foreach (var party in settlement.Parties)
                {
                    if (!party.IsMainParty && party.IsBandit)
                    {
                        // Expands each roster element into one list entry per troop, so the random
                        // pick below is weighted by troop count.
                        party.MemberRoster.ToList().ForEach(element => combinedPartiesTroopList.AddRange(Enumerable.Repeat(element.Character, element.Number)));
                    }
                }
                // Cap on the pool size. For example, 25 bandits with a multiplier of 2 give
                // (int)50 / 10 = 5; the integer division drops any remainder.
                var recruits = (int) (combinedPartiesTroopList.Count * _hideoutRecruitableMultiplier) / 10;
                if (recruits > _hideoutDataDict[hideout].AvailableRecruits)
                {
                    // Adds at most one troop per day, chosen at random from the bandits present.
                    _hideoutDataDict[hideout].RecruitmentPool.AddToCounts(combinedPartiesTroopList.GetRandomElement(), 1);
                }
            }
        }

        private void OnSettlementEntered(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
            // Events with no hero are ignored, since only an event carrying the player's hero can
            // start a pool.
            if (hero == null)
                return;
            if (settlement.IsHideout() && hero.IsHumanPlayerCharacter)
            {
                if (!_hideoutDataDict.ContainsKey(settlement.StringId))
                {
                    InitializeRecruitmentPool(settlement);
                }
            }
        }

        private void InitializeRecruitmentPool(Settlement hideout)
        {
            TroopRoster combinedPartiesRoster = new TroopRoster();
            foreach (var party in hideout.Parties)
            {
                if (!party.IsMainParty && party.IsBandit)
                {
                    combinedPartiesRoster.Add(party.MemberRoster);
                }
            }

            TroopRoster recruitmentRoster = new TroopRoster();
            foreach (var character in combinedPartiesRoster.Troops)
            {
                // Each troop type gets its count times the multiplier over ten, truncated. For
                // example, 13 looters with a multiplier of 2 give 2.6, so 2; a type with too few
                // members gets 0.
                recruitmentRoster.AddToCounts(character, (int)((combinedPartiesRoster.GetTroopCount(character)*_hideoutRecruitableMultiplier)/10));
            }

            _hideoutDataDict.Add(hideout.StringId, new HideoutData(hideout.StringId, recruitmentRoster));
        }
    }
}
