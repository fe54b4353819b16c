/*
 * Names each step of the in-game state machine: checkpoint loading, hero movement, battle, dice
 * rolls, companion, minion and monster turns, Azkallor's intervention and the end screens. Values
 * count up from 0 in declaration order, so FinalBossDefeated is 42.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// States of the in-game state machine run by AppFunctions.UpdateGameState; Main is the idle state None.
    /// </summary>
    public enum InGameStateId
    {
        /// <summary>
        /// None is 0, so GameSession.State reads as None until something assigns it.
        /// </summary>
        None,
        FadingIn,
        LoadCheckpoint,
        PlayersPlaying,
        ChangeCharacterTurn,
        MoveHero,
        MoveHeroBacktrackBegin,
        MoveHeroBacktrack,
        MoveHeroAsGroup,
        MoveHeroAsGroupAnimation,
        MoveObjectAnimation,
        MoveObjectAnimationBacktrack,
        ScrollToPointofIntrest,
        ShowNewArea,
        ShowNewAreaCompleted,
        UseWeapon,
        BattleAttack,
        BattleDefend,
        BattleShowHurt,
        BattleResult,
        Projectiles,
        EndSpellSession,
        Roll,
        RollSkullEvent,
        RollSkullEventCompleted,
        GameEvent,
        Dialogue,
        BeginCompanions,
        BeginMinions,
        EndMinions,
        BeginMonstersTurn,
        CalculateNextMonsterAI,
        MoveMonster,
        RotateHourglassAndBeginNewTurn,
        TimeIsUp,
        AzkallorInterventionFadeIn,
        AzkallorIntervention,
        AzkallorInterventionRollSkull,
        AzkallorInterventionRollSkullProccessingResults,
        BeginDeathGameOver,
        DeathGameOver,
        VictoryScreen,
        FinalBossDefeated,
        /// <summary>
        /// Main is an alias of None, not a new value: it compares equal to None and adds no state.
        /// </summary>
        Main = None
    }
}
