/*
 * Numbers the encyclopedia entries in two explicit runs, leaving 1 and 18 to 22 unused; the
 * highest value, 46, stays below the 52-slot table.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Encyclopedia entries; 2..18 are characters (stat panel) and 23..50 other entries (text panel); values index GameControl.DescriptionPerEncylopediaItem[52].
    /// </summary>
    public enum TutorialEncyclopediaId
    {
        None = 0,
        /// <summary>
        /// Each character after this counts up by one, so CharactersAzkallorHimself is 17.
        /// </summary>
        CharactersBarbarian = 2,
        CharactersWizard,
        CharactersDwarf,
        CharactersGoblin,
        CharactersGoblinElite,
        CharactersOrc,
        CharactersOrcElite,
        CharactersOrcMage,
        CharactersOrcWarlord,
        CharactersSkeleton,
        CharactersSkeletonKing,
        CharactersZombie,
        CharactersMummy,
        CharactersLitch,
        CharactersWarlock,
        CharactersAzkallorHimself,
        /// <summary>
        /// Jumps to 23. Treasures are 23 to 27, powers 28 to 33, spells 34 to 41 and advice 42 to
        /// 46, so an entry inserted in the middle shifts every value after it.
        /// </summary>
        TreasuresAzkallorsGratitude = 23,
        TreasuresFoolsGold,
        TreasuresFortuneTeller,
        TreasuresGargoyleEyes,
        TreasuresGolemGold,
        PowersElixirLife,
        PowersHeroismPotion,
        PowersResistancePotion,
        PowersPotionOfLifeDeath,
        PowersStarReward,
        PowersSpear,
        SpellsBlind,
        SpellsCharm,
        SpellsFireWall,
        SpellsLightingBolt,
        SpellsDetectTrap,
        SpellsDisarmTrap,
        SpellsFortifyPosition,
        SpellsSecretSteel,
        AdviceLeadership,
        AdviceControlHeroes,
        AdviceSkipTurn,
        AdviceStrategicMove,
        AdviceTime
    }
}
