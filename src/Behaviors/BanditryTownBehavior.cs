/*
 * Keeps a pool of looters for each town the player has entered, keyed by settlement ID and saved
 * with the campaign. The pool size depends on the player's relation with the gang leaders staying
 * in the town outside any party. The first visit fills the pool, and each day adds looters while
 * the pool is below the amount those relations allow. CurrentTownData exposes the current town's
 * pool to the party screen logic.
 */
using Banditry.Data;
using Banditry.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Banditry.Behaviors
{
    class BanditryTownBehavior : CampaignBehaviorBase
    {
        private static Dictionary<string, TownData> _townDataDict = new Dictionary<string, TownData>();
        private static double _townRecruitableMultiplier = BanditrySettings.Instance.TownRecruitableMultiplier;

        public static TownData CurrentTownData =>
            _townDataDict[Settlement.CurrentSettlement.StringId];

        // Each campaign adds a new behavior and starts with no pools, until a save is synced.
        public BanditryTownBehavior()
        {
            _townDataDict = new Dictionary<string, TownData>();
        }

        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, OnDailyTick);
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEntered);
        }

        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("Banditry_townDataDict", ref _townDataDict);
        }

        private void OnDailyTick()
        {
            foreach (String townId in _townDataDict.Keys)
            {
                Settlement settlement = Settlement.Find(townId);
                var recruitmentPoolIncreaseAmount = 0;
                foreach (var hero in settlement.HeroesWithoutParty)
                {
                    // Only gang leaders whose relation with the player is zero or higher count.
                    if (hero.IsGangLeader && !(hero.GetRelation(Hero.MainHero) < 0))
                    {
                        // The relation is an integer, so the division truncates before the square
                        // root. For example, relation 40 gives sqrt(4) = 2, times a multiplier of
                        // 2, which is 4. Relations 0 to 9 give 0, which is raised to the floor of
                        // 1.
                        var reputationMult = (int)Math.Max(Math.Sqrt(hero.GetRelation(Hero.MainHero) / 10) * _townRecruitableMultiplier, 1);
                        recruitmentPoolIncreaseAmount += reputationMult;
                    }
                }
                foreach (var hero in settlement.HeroesWithoutParty)
                {
                    if (hero.IsGangLeader && !(hero.GetRelation(Hero.MainHero) < 0))
                    {
                        // Each qualifying gang leader adds one looter while the pool is below the
                        // total, so one day can add as many looters as there are such leaders.
                        if (recruitmentPoolIncreaseAmount > _townDataDict[townId].AvailableRecruits)
                        {
                            MBModUtils.AddTroopsToRoster(_townDataDict[townId].RecruitmentPool, "looter", 1);
                        }
                    }
                }
            }
        }

        private void OnSettlementEntered(MobileParty mobileParty, Settlement settlement, Hero hero)
        {
            if (hero == null)
                return;
            // Only the player's first visit to each town creates its pool.
            if (settlement.IsTown && hero.IsHumanPlayerCharacter)
            {
                if (!_townDataDict.ContainsKey(settlement.StringId))
                {
                    InitializeRecruitmentPool(settlement);
                }
            }
        }

        private void InitializeRecruitmentPool(Settlement town)
        {
            TroopRoster recruitmentRoster = new TroopRoster();
            foreach (var hero in town.HeroesWithoutParty)
            {
                if (hero.IsGangLeader && !(hero.GetRelation(Hero.MainHero) < 0))
                {
                    var reputationMult = (int)Math.Max(Math.Sqrt(hero.GetRelation(Hero.MainHero) / 10) * _townRecruitableMultiplier, 1);
                    // A town with no qualifying gang leaders gets an empty pool.
                    MBModUtils.AddTroopsToRoster(recruitmentRoster, "looter", reputationMult);
                }
            }
            _townDataDict.Add(town.StringId, new TownData(town.StringId, recruitmentRoster));
        }
    }
}
