/*
 * Small helpers that look up a troop type by its string ID through the object manager and add it
 * to a party or a roster, or add it and charge gold for it.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Banditry.Utils
{
    class MBModUtils
    {
        public static void AddTroopsToParty(MobileParty party, string troopID, int amount)
        {
            // A negative amount leaves everything unchanged; zero still goes through.
            if (amount < 0)
                return;
            party.AddElementToMemberRoster(MBObjectManager.Instance.GetObject<CharacterObject>(troopID), amount, false);
        }

        public static void AddTroopsToRoster(TroopRoster roster, string troopID, int amount)
        {
            if (amount < 0)
                return;
            roster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>(troopID), amount, false, 0, 0, true);
        }

        public static void RecruitTroopsToParty(MobileParty party, string troopID, int amount, int cost)
        {
            if (amount < 0)
                return;
            party.AddElementToMemberRoster(MBObjectManager.Instance.GetObject<CharacterObject>(troopID), amount, false);
            // Gives the cost from the party's leader hero with no receiving hero.
            GiveGoldAction.ApplyBetweenCharacters(party.LeaderHero, null, cost, false);
        }

        public static CharacterObject GetCharacterObject(String troopID)
        {
            // Each call does a fresh lookup by ID.
            return MBObjectManager.Instance.GetObject<CharacterObject>(troopID);
        }
    }
}
