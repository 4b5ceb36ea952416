/*
 * Removes the mod's own troop types from the game world when a session starts, so a campaign can
 * go on without the mod. Main adds this behavior only when the removal setting is on. At session
 * launch it walks every mobile party and every settlement party, strips each listed troop type
 * from them, and then shows a confirmation message.
 */
using Banditry.Utils;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Banditry
{
    class BanditryDeactivationBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        /// <summary>
        /// Nothing is synced, so this behavior adds no data of its own to the save it is cleaning.
        /// </summary>
        public override void SyncData(IDataStore dataStore) { }

        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            // Strips these troop IDs from the members and prisoners of every mobile party and
            // settlement so the save loads without the mod.
            foreach (var party in MobileParty.All.Select(mobileParty => mobileParty.Party).Concat(Settlement.All.Select(settlement => settlement.Party)))
            {
                RemoveUnitIfPresent("ransacker", party);
                RemoveUnitIfPresent("pillager", party);
                RemoveUnitIfPresent("scrimmager", party);
                RemoveUnitIfPresent("manslayer", party);
                RemoveUnitIfPresent("vandal", party);
            }
            InformationManager.DisplayMessage(new InformationMessage("Successfully removed mod data from current save! You may now restart the game without the mod and continue your campaign safely.", Color.FromUint(65299u)));
        }

        /// <summary>
        /// Removes the troop's whole count from the members and then from the prisoners, so none of
        /// that type is left in either roster; a roster that lacks it is not touched.
        /// </summary>
        private static void RemoveUnitIfPresent(string troopID, PartyBase party)
        {
            if (party.MemberRoster.Contains(MBModUtils.GetCharacterObject(troopID)))
            {
                party.MemberRoster.RemoveTroop(MBModUtils.GetCharacterObject(troopID), party.MemberRoster.GetTroopCount(MBModUtils.GetCharacterObject(troopID)));
            }
            if (party.PrisonRoster.Contains(MBModUtils.GetCharacterObject(troopID)))
            {
                party.PrisonRoster.RemoveTroop(MBModUtils.GetCharacterObject(troopID), party.PrisonRoster.GetTroopCount(MBModUtils.GetCharacterObject(troopID)));
            }
        }
    }
}
