/*
 * Party rules for experience and gold gain, shared movement and automatic character selection.
 */
namespace DarkQuestSilverlight
{
    public class GameRuleset
    {
        public PartyExperienceAdvacementId ExperienceRuleset;
        public PartyGoldAdvacementId GoldRuleset;
        public bool SharedPartyMovement;
        public bool AutoselectNextCharacter;
    }
}
