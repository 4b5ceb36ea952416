/*
 * Runs recruitment from a Banditry pool through the game's party screen. Recruit puts the pool's
 * troops into a temporary party and opens the screen for troop management. Each screen update
 * works out which troops the player took, what stays in the pool and the gold cost. Done writes
 * the remaining pool back to the town or hideout the player is in. All state is static, so a new
 * call to Recruit replaces the state of the previous one.
 */
using Banditry.Behaviors;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace Banditry.Screens.Logic
{
    class PartyScreenRecruitmentLogic
    {
        private static TroopRoster _originalRecruitmentPool;
        private static Type _recruitmentBehaviorType;
        private static TroopRoster _updatedTroopRoster;
        private static MobileParty _recruitsParty;

        public static void Recruit(TroopRoster recruitmentRoster, Type recruitmentBehaviorType)
        {
            _recruitmentBehaviorType = recruitmentBehaviorType;
            _originalRecruitmentPool = recruitmentRoster;
            // Until the first update, the remaining pool is the pool itself, so Done without
            // changes writes back the same roster.
            _updatedTroopRoster = recruitmentRoster;

            // The party of a screen left without Done goes now; Done removes its own.
            _recruitsParty?.RemoveParty();
            _recruitsParty = MobileParty.Create("Recruits");
            _recruitsParty.Name = new TextObject("Recruits");
            _recruitsParty.MemberRoster.Add(recruitmentRoster);
            PartyScreenManager.OpenScreenAsManageTroops(_recruitsParty);
            PartyScreenManager.MyPartyScreenLogic.Update += OnPartyScreenUpdate;
            PartyScreenManager.MyPartyScreenLogic.SetDoneHandler(OnDone);
        }

        private static void OnPartyScreenUpdate(PartyScreenLogic.PartyCommand command)
        {
            // The roster at index 0, read here as the troops still in the recruits party.
            TroopRoster updatedRoster = PartyScreenManager.MyPartyScreenLogic.MemberRosters[0];
            TroopRoster rosterDifference = new TroopRoster();
            _updatedTroopRoster = new TroopRoster();
            _updatedTroopRoster.Add(_originalRecruitmentPool);
            rosterDifference.Add(_originalRecruitmentPool);
            foreach (var element in updatedRoster.Troops)
            {
                int countToRemove;
                // Takes the smaller count, so a troop type that was never in the pool removes
                // nothing. For example, a pool of 5 looters with 2 left gives 2 removed from the
                // copy, so 3 were recruited.
                if (updatedRoster.GetTroopCount(element) < _originalRecruitmentPool.GetTroopCount(element))
                {
                    countToRemove = updatedRoster.GetTroopCount(element);
                }
                else
                {
                    countToRemove = _originalRecruitmentPool.GetTroopCount(element);
                }
                if(rosterDifference.Contains(element))
                    rosterDifference.RemoveTroop(element, countToRemove);
            }
            foreach (var element in rosterDifference.Troops)
            {
                // The remaining pool is the original minus what was taken; in the example, 5 - 3 =
                // 2 looters.
                _updatedTroopRoster.RemoveTroop(element, rosterDifference.GetTroopCount(element));
            }
            var cost = 0;
            foreach (var element in rosterDifference.Troops)
            {
                // Negative because it is gold paid: the sum of each taken troop's recruitment cost
                // times its count.
                cost -= new TaleWorlds.CampaignSystem.SandBox.GameComponents.Party.DefaultPartyWageModel().GetTroopRecruitmentCost(element, Hero.MainHero, false) * rosterDifference.GetTroopCount(element);
            }
            // The gold change method is reached by name through Harmony's Traverse, resolved for
            // one int argument, and then called with the cost.
            Traverse.Create(PartyScreenManager.MyPartyScreenLogic).Method("SetPartyGoldChangeAmount", 0).GetValue(cost);
        }

        private static bool OnDone(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster,
            TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, bool isForced, List<MobileParty> leftParties,
            List<MobileParty> rightParties)
        {
            UpdateRealRoster();
            _recruitsParty.RemoveParty();
            _recruitsParty = null;
            // Returning true lets the screen close.
            return true;
        }

        private static void UpdateRealRoster()
        {
            // Writes into the pool of the current settlement, so the player must still be at the
            // settlement the pool came from.
            if (_recruitmentBehaviorType == typeof(BanditryTownBehavior))
                BanditryTownBehavior.CurrentTownData.RecruitmentPool = _updatedTroopRoster;
            if (_recruitmentBehaviorType == typeof(BanditryHideoutBehavior))
                BanditryHideoutBehavior.CurrentHideoutData.RecruitmentPool = _updatedTroopRoster;
        }
    }
}
