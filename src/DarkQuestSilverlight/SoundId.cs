/*
 * Numbers the sound effects from None at 0 up to EndofTurn at 30, so each distinct sound indexes
 * the table of 32 within range.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Sound effects; the value indexes AppAudioShared's table of 32 names, so every value is below 32.
    /// </summary>
    public enum SoundId
    {
        None,
        ButtonUsed,
        ButtonInvalid,
        ButtonPressed,
        ButtonReleased,
        Skull,
        StoneMove,
        DoorOpenMetal,
        LightningBoltSpell,
        ThunderRumble,
        ThunderStrike,
        Search,
        EnemyHurt,
        EnemyAttack,
        PlayerHit,
        EnemyAttackBlocked,
        PlayerMissed,
        EnemyDied,
        PickUpGold,
        PickUpItem,
        TrapTriggered,
        ChestOpened,
        LevelCompleted,
        EvilLaugh,
        /// <summary>
        /// Chestopen (24) and ChestOpened (21) are separate values with separate table entries.
        /// </summary>
        Chestopen,
        StatusDebuffStone,
        Victory,
        Defeat,
        TrapDetected,
        CharacterMovement,
        EndofTurn,
        /// <summary>
        /// From here on, each name reuses an earlier value, e.g. InterfaceClick is 1 and Tick is
        /// 20, so it indexes the same table entry. A member added after Tick without a value would
        /// take 21, the same as ChestOpened.
        /// </summary>
        InterfaceClick = ButtonUsed,
        InterfaceClickNormal = ButtonPressed,
        SkullClick = Skull,
        Miss = PlayerMissed,
        HitShield = EnemyAttackBlocked,
        MonsterAttack = EnemyAttack,
        Tick = TrapTriggered
    }
}
