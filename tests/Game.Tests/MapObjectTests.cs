/*
 * Checks how heroes use map objects on the first map. Each test starts a new game, places the
 * Barbarian with GameRun.Ready, clicks a cell and waits for the dungeon to go idle. It then reads
 * object flags, party gold, score, items or the saved checkpoint.
 */
using System.IO;
using System.Windows;
using System.Linq;
using DarkQuestSilverlight;
using Xunit;

public class MapObjectTests
{
    static MapObject Barbarian => GameRun.Hero("Barbarian");

    /// <summary>
    /// Matches Id or Name in the Barbarian's current area, so lookups follow the party into a new
    /// area.
    /// </summary>
    static MapObject Named(string id) => Barbarian.MapAreaRef.MapObjects.First(o => o.Id == id || o.Name == id);

    /// <summary>
    /// Waiting for idle lets the walk, the use and its rewards finish before anything is asserted.
    /// </summary>
    static void UseCell(int x, int y)
    {
        GameRun.ClickCell(x, y);
        GameRun.WaitIdle();
    }

    [Fact]
    public void DoorsOpenChestsPayOutSearchesRevealAndPickupsAreTaken()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        int gold = AppData.Session.PartyGold;

        // Opening the door at (8, 3) wakes the goblin, which is then killed before the chest is
        // tried.
        GameRun.Ready(Barbarian, 7, 3);
        UseCell(8, 3);
        Assert.True(Named("Door").IsOpen);
        Assert.False(AppSupportFunctions.IsTilePathBlocked(Barbarian.MapAreaRef, new GridCell(8, 3)));
        Assert.True(Named("Goblin").IsMonsterAwake);
        AppSupportFunctions.KillCharacter(Named("Goblin"));

        GameRun.Ready(Barbarian, 6, 2);
        UseCell(6, 1);
        Assert.True(Named("Chest").IsOpen);
        // Chest gold varies, so only the 15 to 30 range is checked. Gold is read again afterwards,
        // so the coins below must give exactly 20.
        Assert.InRange(AppData.Session.PartyGold - gold, 15, 30);
        Assert.Contains(Barbarian.Items, i => i.Object.Id == "spellHeroismPotion" && i.Slot == EquipedSlot.Belt);
        gold = AppData.Session.PartyGold;

        GameRun.Ready(Barbarian, 1, 5);
        UseCell(1, 6);
        Assert.True(Named("Bookshelf").HasSearched);
        Assert.False(Named("SecretDoor").IsHidden);

        GameRun.Ready(Barbarian, 2, 4);
        UseCell(2, 5);
        Assert.Equal(gold + 20, AppData.Session.PartyGold);
        Assert.True(Named("GoldCoins").IsHidden);

        GameRun.Ready(Barbarian, 4, 4);
        UseCell(4, 5);
        Assert.Equal(2, Barbarian.Items.Count(i => i.Object.Id == "spellElixirLife"));

        GameRun.Ready(Barbarian, 5, 5);
        UseCell(5, 6);
        Assert.True(Named("Barrel").IsBroken);
    }

    [Fact]
    public void AHeroWithNoActionLeftOpensNoChestAndSaysSo()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        int gold = AppData.Session.PartyGold;
        GameRun.Ready(Barbarian, 6, 2);
        // With no action and no move left, the click is refused and counted as one wrong try.
        Barbarian.ActionsRemaining = 0;
        Barbarian.MovesRemaining = 0;
        int tries = AppData.Session.WrongHeroTryToActCounter;

        UseCell(6, 1);

        Assert.False(Named("Chest").IsOpen);
        Assert.Equal(gold, AppData.Session.PartyGold);
        Assert.Equal(tries + 1, AppData.Session.WrongHeroTryToActCounter);
    }

    [Fact]
    public void ALuckyStarAddsToTheScoreAndFillsAStarOnTheHud()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        int score = AppData.Session.Score;

        GameRun.Ready(Barbarian, 11, 4);
        UseCell(12, 4);
        Assert.Equal(1, AppData.Session.LuckyStarsFound);
        // At least 400 is added. Child 1 of the first star grid turns visible, while child 1 of
        // the second stays collapsed.
        Assert.True(AppData.Session.Score >= score + 400);
        Assert.Equal(Visibility.Visible, App.Singleton.MainPage.GameControl.StarRewardGrid1.Children[1].Visibility);
        Assert.Equal(Visibility.Collapsed, App.Singleton.MainPage.GameControl.StarRewardGrid2.Children[1].Visibility);
    }

    [Fact]
    public void ATrapSpringsOnceAndStopsTheHeroThere()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject trap = Named("SpikeTrap");
        // SaveVsTraps 0 stops the Barbarian from evading the trap.
        Barbarian.SaveVsTraps = 0;
        GameRun.Ready(Barbarian, 2, 6);

        // The walk two cells right ends on the trap's cell at 8 health less the trap's Attack, and
        // the trap will not fire twice.
        UseCell(4, 6);
        GameRun.Run("wait 2");

        Assert.Equal(trap.Position, Barbarian.Position);
        Assert.True(trap.HasTriggered);
        Assert.False(trap.IsHidden);
        Assert.Equal(8 - trap.Attack, Barbarian.Health);
        Assert.False(AppSupportFunctions.TriggerTrapsOnMapObjectPosition(Barbarian));
    }

    [Fact]
    public void DetectTrapsShowsTheHiddenTrapAndDisarmTrapRemovesIt()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject trap = Named("SpikeTrap");
        GameRun.Ready(Barbarian, 2, 5);
        // The short wait lets the new belt icon appear before it is clicked at the holder's index.
        // One use leaves one charge.
        ItemHolder detect = AppSupportFunctions.CreateHolderPower("spellDetectTraps", Barbarian);
        GameRun.Run("wait 0.2");

        GameRun.ClickElement(App.Singleton.MainPage.GameControl.BeltIconsPanel.Children[detect.Index]);
        Assert.False(trap.IsHidden);
        Assert.Equal(1, detect.Object.GetComponent<SpecialPowerComponent>().Charges);

        GameRun.Ready(Barbarian, 2, 6);
        AppSupportFunctions.CreateHolderPower("spellDisarmTrap", Barbarian);
        // With the disarm power, clicking (3, 6) leaves the trap disarmed and unable to trigger.
        UseCell(3, 6);
        Assert.True(trap.IsDisarmed);
        Assert.False(AppSupportFunctions.TriggerTrapsOnMapObjectPosition(trap));
    }

    [Fact]
    public void ATeleporterMovesTheHeroStandingOnItToItsLinkedTile()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        GameRun.Ready(Barbarian, 4, 3);

        // Clicking the cell the hero stands on uses the teleporter there and sends it to
        // TeleporterB.
        UseCell(4, 3);

        Assert.Equal(Named("TeleporterB").Position, Barbarian.Position);
    }

    [Fact]
    public void TheSkullRollOfAPickupAppliesTheWizardsOutcome()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        GameRun.Ready(Barbarian, 6, 5);
        // With LoseGold the only entry, the roll's outcome is fixed, and from 100 gold the party
        // keeps 60 to 80.
        AppData.Session.Azkallor.IntervetionTable.Clear();
        AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.LoseGold);
        AppData.Session.PartyGold = 100;

        UseCell(7, 5);
        GameRun.Run("wait 6");
        Assert.Equal(InGameStateId.AzkallorInterventionRollSkull, AppData.Session.State);
        GameRun.Run("click SkullRollHighlight2", "wait 3");

        Assert.InRange(AppData.Session.PartyGold, 60, 80);
        Assert.True(Named("FortuneTeller").IsUsed);
    }

    [Fact]
    public void StairsTakeThePartyToTheLinkedAreaAndSaveThereTheVillageWayReturnsToTheVillage()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        GameRun.Ready(Barbarian, 10, 5);

        // The stairs at (10, 6) lead to the Crypt: the party arrives at its StartLocation, and
        // slot 1's checkpoint names the Crypt.
        UseCell(10, 6);
        GameRun.Run("wait 2");

        MapArea crypt = AppData.Session.Map.Areas.Single(a => a.Id == "Crypt");
        Assert.Same(crypt, Barbarian.MapAreaRef);
        Assert.Equal(crypt.MapObjects.First(o => o.Id == "StartLocation").Position, AppData.Session.HeroRefs[0].Position);
        var saved = new CheckpointData { SaveFileName = GameRun.SlotFile(1) };
        saved.LoadFromDisk();
        Assert.Equal("Crypt", saved.MapAreaId);

        MapObject village = crypt.MapObjects.Single(o => o.Id == "StairsVillage");
        // From the cell left of StairsVillage, using it plays the after-dungeon cutscene and marks
        // the checkpoint as in the village.
        GameRun.Ready(Barbarian, village.Position.X - 1, village.Position.Y);
        UseCell(village.Position.X, village.Position.Y);
        Assert.Equal(CutsceneId.AfterLongDayInDungeons, AppData.Cutscene);
        Assert.True(AppData.Checkpoint.IsInVillage);
    }
}
