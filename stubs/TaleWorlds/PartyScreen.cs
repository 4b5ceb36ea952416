// Stand-in for the game's party screen (TaleWorlds.CampaignSystem): the given party on the left, the player's on the right.
using System;
using System.Collections.Generic;
using TaleWorlds.Engine.Screens;

namespace TaleWorlds.CampaignSystem
{
    public static class PartyScreenManager
    {
        public static PartyScreenLogic MyPartyScreenLogic { get; set; }

        public static void OpenScreenAsManageTroops(MobileParty leftParty)
        {
            MyPartyScreenLogic = new PartyScreenLogic(leftParty, MobileParty.MainParty);
            ScreenManager.PushScreen(new PartyScreen());
        }

        // Closes the party screen, with or without Done.
        public static void CloseScreen()
        {
            MyPartyScreenLogic = null;
            ScreenManager.PopScreen();
        }

        // The party screen over the one that opened it.
        private class PartyScreen : ScreenBase
        {
        }
    }

    public class PartyScreenLogic
    {
        public class PartyCommand
        {
        }

        public delegate void PresentationUpdate(PartyCommand command);

        public delegate bool PresentationDoneButtonDelegate(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster,
            TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, bool isForced, List<MobileParty> leftParties,
            List<MobileParty> rightParties);

        public event PresentationUpdate Update;

        private readonly MobileParty _leftParty;
        private readonly MobileParty _rightParty;
        private PresentationDoneButtonDelegate _doneHandler;

        public TroopRoster[] MemberRosters { get; }
        public TroopRoster[] PrisonerRosters { get; }
        public int PartyGoldChangeAmount { get; private set; }

        public PartyScreenLogic(MobileParty leftParty, MobileParty rightParty)
        {
            _leftParty = leftParty;
            _rightParty = rightParty;
            MemberRosters = new[] { Copy(leftParty.MemberRoster), Copy(rightParty.MemberRoster) };
            PrisonerRosters = new[] { Copy(leftParty.PrisonRoster), Copy(rightParty.PrisonRoster) };
        }

        public void SetDoneHandler(PresentationDoneButtonDelegate doneButtonHandler)
        {
            _doneHandler = doneButtonHandler;
        }

        private void SetPartyGoldChangeAmount(int newAmount)
        {
            PartyGoldChangeAmount = newAmount;
        }

        /// <summary>
        /// Moves up to count of the troop from the left members to the right, then tells the listeners.
        /// </summary>
        public void MoveTroop(CharacterObject troop, int count)
        {
            count = Math.Min(count, MemberRosters[0].GetTroopCount(troop));
            MemberRosters[0].RemoveTroop(troop, count);
            MemberRosters[1].AddToCounts(troop, count);
            Update?.Invoke(new PartyCommand());
        }

        /// <summary>
        /// Done: when the handler agrees, the right party takes its new members and pays the gold change.
        /// </summary>
        public void DoneLogic()
        {
            if (_doneHandler != null && !_doneHandler(MemberRosters[0], PrisonerRosters[0], MemberRosters[1], PrisonerRosters[1],
                false, new List<MobileParty> { _leftParty }, new List<MobileParty> { _rightParty }))
                return;
            _rightParty.MemberRoster = MemberRosters[1];
            _rightParty.LeaderHero.Gold += PartyGoldChangeAmount;
            PartyScreenManager.CloseScreen();
        }

        private static TroopRoster Copy(TroopRoster roster)
        {
            var copy = new TroopRoster();
            copy.Add(roster);
            return copy;
        }
    }
}
