/*
 * Drives combat through the running game. Each test starts a new game in slot 0 or the second
 * adventure in slot 3, arranges heroes and the goblin directly, and acts through clicks, keys and
 * waits. It then checks session state, map objects or the saved checkpoint. The game's state is
 * static and shared, so every test sets up its own game first.
 */
using System.IO;
using System.Linq;
using DarkQuestSilverlight;
using Xunit;

public class CombatTests
{
    [Fact]
    public void ClickingAnAdjacentMonsterFightsItWithDiceAndSpendsTheAction()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        MapObject goblin = GameRun.Goblin;
        AppSupportFunctions.AlterPosition(goblin, new GridCell(2, 1));
        // Attack 20 against Defense 0 makes the kill certain, so the assertions do not hang on the
        // dice.
        barbarian.Attack = 20;
        goblin.Defense = 0;

        // The goblin sits at (2, 1), next to the Barbarian, so this click attacks instead of
        // moving.
        GameRun.ClickCell(2, 1);
        Assert.Equal(InGameStateId.BattleAttack, AppData.Session.State);
        GameRun.Run("wait 2");

        Assert.True(goblin.IsDead);
        Assert.True(goblin.IsHidden);
        Assert.Equal(goblin.ExperienceReward, AppData.Session.Score);
        // The coins dropped on death are expected as the last object added to the area, carrying
        // the goblin's gold.
        MapObject coins = barbarian.MapAreaRef.MapObjects.Last();
        Assert.Equal(("GoldCoins", goblin.Gold), (coins.Id, coins.Gold));
        Assert.Equal(0, barbarian.ActionsRemaining);
    }

    [Fact]
    public void ARangedHeroShootsAMonsterInSightAndTheBattleFollowsTheProjectile()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject wizard = GameRun.Hero("Wizard");
        wizard.ActionsRemaining = 1;
        wizard.MovesRemaining = 5;
        AppSupportFunctions.AlterPosition(GameRun.Goblin, new GridCell(wizard.Position.X + 3, wizard.Position.Y));
        // Clicking the Wizard's own cell first makes the next click, on the goblin three cells
        // along the row, a shot from the Wizard.
        GameRun.ClickCell(wizard.Position.X, wizard.Position.Y);

        GameRun.ClickCell(wizard.Position.X + 3, wizard.Position.Y);

        Assert.Equal(InGameStateId.Projectiles, AppData.Session.State);
        Assert.Same(GameRun.Goblin, AppData.Session.Data.Projectiles.Single().Target);
        GameRun.Run("wait 3");
        Assert.Equal(0, wizard.ActionsRemaining);
        Assert.NotEqual(InGameStateId.Projectiles, AppData.Session.State);
    }

    [Fact]
    public void SkullsThatPassTheShieldsAreDamageAndDeathComesAtNoHealth()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        MapObject goblin = GameRun.Goblin;
        AppData.Session.Data.AttackDamageType = DamageType.Physical;

        // Three skulls against one shield leave the goblin at 1 health and still alive.
        AppSupportFunctions.ProccessAttackResults(barbarian, goblin, 3, 1);
        Assert.Equal(1, goblin.Health);
        Assert.False(goblin.IsDead);

        // Past the twenty damage numbers that can float at once, more are left out.
        for (int i = 0; i < 21; i++)
        {
            // Health goes back to 2 before each one-skull hit, so all 21 land on a live goblin.
            // With the hit above that makes 22 damage numbers, of which 20 stay.
            goblin.Health = 2;
            AppSupportFunctions.ProccessAttackResults(barbarian, goblin, 1, 0);
        }
        Assert.Equal(20, System.Windows.App.Singleton.MainPage.GameControl.MapControl.TextEffectsInterface.Children.Count);

        // Magic is stopped by a block charge, once.
        goblin.BlockMagicCharges = 1;
        Assert.Equal(0, AppSupportFunctions.ReceiveDamage(barbarian, goblin, 5, DamageType.Magical, false));
        Assert.Equal(0, goblin.BlockMagicCharges);

        // Lethal damage of 0 still deals 1 and kills, and the dead goblin then takes 0.
        Assert.Equal(1, AppSupportFunctions.ReceiveDamage(null, goblin, 0, DamageType.Lethal));
        Assert.True(goblin.IsDead);
        Assert.Equal(0, AppSupportFunctions.ReceiveDamage(barbarian, goblin, 3, DamageType.Physical, false));

        // Chaotic and lethal damage cannot be blocked by shields.
        barbarian.Defense = 50;
        Assert.Equal(0, AppSupportFunctions.RollDefenceShields(barbarian, DamageType.Chaotic));
        Assert.True(AppSupportFunctions.RollDefenceShields(barbarian, DamageType.Physical) > 0);
    }

    [Fact]
    public void F7KillsThePartyAndReplayReloadsTheCheckpoint()
    {
        GameRun.Start();
        GameRun.NewGame(0);

        GameRun.Run("key F7", "wait 4");
        Assert.Equal(InGameStateId.DeathGameOver, AppData.Session.State);
        Assert.True(GameRun.IsShown("DefeatImage"));

        // Replay reloads the checkpoint: the Barbarian lives again and nothing is running.
        GameRun.Run("click ReplayLevelButton", "wait 4");
        Assert.Equal(AppState.Game, AppData.State);
        Assert.False(GameRun.Hero("Barbarian").IsDead);
        Assert.Equal(InGameStateId.None, AppData.Session.State);
    }

    [Fact]
    public void VictoryTravelsOnToTheVillageWithTheHeroesTheNextAdventureKeeps()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        // The Wizard is set to 1 health here, yet the checkpoint written on travel holds 4 for it.
        GameRun.Hero("Wizard").Health = 1;

        GameRun.Run("key F8", "wait 4", "click TravelVillageTextButton", "wait 2");

        Assert.Equal(CutsceneId.Village, AppData.Cutscene);
        // NewGame(0) saves to checkpoint1.bin, since SlotFile numbers files from 1.
        var saved = new CheckpointData { SaveFileName = GameRun.SlotFile(1) };
        saved.LoadFromDisk();
        Assert.Equal(("SecondAdventure.xml", "dungeon2", true), (saved.AdventureId, saved.MapId, saved.IsInVillage));
        Assert.Equal(new[] { "Barbarian", "Wizard" }, saved.Heroes.Select(h => h.Id));
        Assert.Equal(4, saved.Heroes[1].Health);
    }

    [Fact]
    public void AfterTheLastAdventureTheGameIsCompleted()
    {
        GameRun.ContinueSecondAdventure(500);
        AppData.Session.Score = 120;

        GameRun.Run("key F8", "wait 4", "click TravelVillageTextButton", "wait 2");

        Assert.Equal(CutsceneId.GameCompleted, AppData.Cutscene);
        Assert.True(GameRun.IsShown("ExitWindowsDemo_Copy2"));
        // 620 is the checkpoint's 500 plus the 120 session score set above.
        Assert.Equal("620", ((System.Windows.Controls.TextBlock)System.Windows.App.Singleton.MainPage.CutsceneControl.FindName("ExitWindowsDemo_Copy2")).Text);
        GameRun.Run("click ExitWindowsDemo", "wait 4");
        Assert.Equal(AppState.MainMenu, AppData.State);
        // Removes the checkpoint ContinueSecondAdventure wrote, so it does not stay in the shared
        // save folder.
        File.Delete(GameRun.SlotFile(3));
    }
}
