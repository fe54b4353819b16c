/*
 * Drives whole games through GameRun to check the end-of-turn cycle: the hourglass ending a turn,
 * awake monsters walking and attacking, a monster that cannot act passing the turn on, auto-follow
 * companions, running out of turns, and the leader changing. Each test starts a fresh game with
 * Start and NewGame(0), places heroes and the goblin with AlterPosition, and sets session fields
 * directly. It then advances with "wait" steps so the state machine can run before the checks. A
 * settings change is undone in a finally block because AppData is shared between tests.
 */
using System.Linq;
using DarkQuestSilverlight;
using Xunit;

public class TurnTests
{
    [Fact]
    public void TheHourglassEndsTheTurnTheAwakeMonstersActAndANewTurnBegins()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        AppSupportFunctions.AlterPosition(barbarian, new GridCell(7, 2));
        GameRun.Goblin.IsMonsterAwake = true;
        int turn = AppData.Session.Turn;

        GameRun.Run("click stoneHourglass", "wait 8");

        // Behind the closed door the goblin finds no way to the heroes; its phase still passes.
        Assert.Equal(turn + 1, AppData.Session.Turn);
        Assert.Equal(InGameStateId.None, AppData.Session.State);
        // Every hero begins the new turn with one action and its full Movement as moves.
        Assert.All(AppData.Session.HeroRefs, h => Assert.Equal((1, h.Movement), (h.ActionsRemaining, h.MovesRemaining)));
        // The turn returns to the barbarian, the hero placed at (7, 2).
        Assert.Same(barbarian, AppData.Session.HeroTurnRef);
    }

    [Fact]
    public void AnAwakeMonsterWalksToTheNearestHeroAndAttacksIt()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        MapObject goblin = GameRun.Goblin;
        goblin.IsMonsterAwake = true;
        AppSupportFunctions.AlterPosition(goblin, new GridCell(6, 3));
        AppSupportFunctions.AlterPosition(barbarian, new GridCell(2, 3));
        barbarian.Defense = 0;

        AppFunctionsManager.EndofTurn();
        GameRun.Run("wait 8");

        // A Manhattan distance of 1 means the goblin ended orthogonally beside its target. From
        // (6, 3), with the barbarian still at (2, 3), that is the cell (3, 3).
        Assert.Equal(1, System.Math.Abs(goblin.Position.X - barbarian.Position.X) + System.Math.Abs(goblin.Position.Y - barbarian.Position.Y));
        Assert.Same(goblin, AppData.Session.Data.Attacker);
        Assert.Contains(barbarian, AppData.Session.Data.Defenders);
    }

    [Fact]
    public void AMonsterBesideAHeroItCannotAttackHandsTheTurnOn()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject goblin = GameRun.Goblin;
        goblin.IsMonsterAwake = true;
        AppSupportFunctions.AlterPosition(GameRun.Hero("Barbarian"), new GridCell(2, 3));
        AppSupportFunctions.AlterPosition(goblin, new GridCell(3, 3));
        // The goblin is already beside the barbarian but has no actions left, while its moves are
        // full. The test expects it to stay where it is and still let the turn advance.
        goblin.ActionsRemaining = 0;
        goblin.MovesRemaining = goblin.Movement;
        int turn = AppData.Session.Turn;

        // The state machine is entered directly at CalculateNextMonsterAI with the goblin as the
        // active object, skipping the hourglass and any earlier phases.
        AppData.Session.Data.ActiveMapObject = goblin;
        AppData.Session.State = InGameStateId.CalculateNextMonsterAI;
        GameRun.Run("wait 8");

        Assert.Equal(new GridCell(3, 3), goblin.Position);
        Assert.Equal(turn + 1, AppData.Session.Turn);
    }

    [Fact]
    public void WithAutoFollowTheCompanionsWalkUpToTheLeader()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject wizard = GameRun.Hero("Wizard");
        wizard.ActionsRemaining = 1;
        wizard.MovesRemaining = 5;
        // The option is switched back with ToggleSetting in the finally block, even if a step in
        // between throws.
        AppData.Settings.Enable(GameSettingsOptionId.AutofollowEnabled);
        try
        {
            AppFunctionsManager.EndofTurn();
            // With auto-follow on, ending the turn enters the BeginCompanions state.
            Assert.Equal(InGameStateId.BeginCompanions, AppData.Session.State);
            GameRun.Run("wait 6");
        }
        finally
        {
            AppData.Settings.ToggleSetting(GameSettingsOptionId.AutofollowEnabled);
        }

        // The barbarian is taken as the leader, so the wizard must finish one orthogonal step from
        // it.
        GridCell leader = GameRun.Hero("Barbarian").Position;
        Assert.Equal(1, System.Math.Abs(wizard.Position.X - leader.X) + System.Math.Abs(wizard.Position.Y - leader.Y));
    }

    [Fact]
    public void WhenTheLastTurnEndsTimeIsUpAndThePartyFalls()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        // Setting Turn to MaxTurns - 1 makes the next EndofTurn the last one the session allows.
        AppData.Session.Turn = AppData.Session.MaxTurns - 1;

        AppFunctionsManager.EndofTurn();
        GameRun.Run("wait 3");
        Assert.Equal(InGameStateId.TimeIsUp, AppData.Session.State);
        GameRun.Run("wait 10");

        Assert.All(AppData.Session.HeroRefs, h => Assert.True(h.IsDead));
        Assert.Equal(InGameStateId.DeathGameOver, AppData.Session.State);
        // The game-over screen offers a replay of the level.
        Assert.True(GameRun.IsShown("ReplayLevelButton"));
    }

    [Fact]
    public void TheCharacterSheetButtonPromotesTheActiveHeroAndADeadLeaderIsReplaced()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject wizard = GameRun.Hero("Wizard");
        // Clicking the wizard's own cell makes it the active hero, which the character sheet
        // button then promotes to leader.
        GameRun.ClickCell(wizard.Position.X, wizard.Position.Y);

        GameRun.Run("click CharacterSheetButton");
        Assert.Same(wizard, AppData.Session.LeaderHeroRef);

        // Killing the leader hands leadership back to the barbarian.
        AppSupportFunctions.KillCharacter(wizard);
        Assert.Same(GameRun.Hero("Barbarian"), AppData.Session.LeaderHeroRef);
    }
}
