/*
 * Checks how save slots are written and read back through the slot screen. The tests either let a
 * new game save itself or write a CheckpointData by hand with SaveToDisk, then open the slot and
 * compare the session with what was saved. OpenSlot counts from zero and SlotFile from one, so
 * OpenSlot(0) reads SlotFile(1) and OpenSlot(1) reads SlotFile(2). Slot 1's file is deleted first,
 * so opening slot 0 starts a new game.
 */
using System.IO;
using System.Linq;
using System.Windows;
using DarkQuestSilverlight;
using Xunit;

public class SaveSlotTests
{
    [Fact]
    public void ANewGameSavesTheBarbarianAndShowsHimOnTheFirstMap()
    {
        GameRun.Start();
        File.Delete(GameRun.SlotFile(1));
        GameRun.OpenSlot(0);
        GameRun.Run("click HeroIntroAccepText");
        // The map script's OnStart prints its text once, when the fade-in ends.
        var effects = App.Singleton.MainPage.GameControl.MapControl.TextEffectsInterface.Children;
        int printed = 0, shown = 0;
        // About 150 frames of 0.034 s each, roughly 5.1 s in all, are watched. Each time the count
        // of matching texts rises, the rise is added to printed, so the text appearing twice
        // counts 2 even if the first one was gone. For example, counts 0, 1, 1, 0, 1 give 2.
        for (int frame = 0; frame < 150; frame++)
        {
            GameRun.Run("wait 0.034");
            int now = effects.Count(text => ((System.Windows.Controls.TextBlock)text).Text == "Find the way down!");
            printed += System.Math.Max(0, now - shown);
            shown = now;
        }
        Assert.Equal(1, printed);

        Assert.Equal(AppState.Game, AppData.State);
        MapObject barbarian = AppData.Session.HeroRefs.First(h => h.Id == "Barbarian");
        Assert.Same(barbarian, AppData.Session.LeaderHeroRef);
        MapObject start = barbarian.MapAreaRef.MapObjects.First(o => o.Id == "StartLocation");
        Assert.Equal(start.Position, barbarian.Position);
        Assert.Equal(barbarian.MapAreaRef, App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated);
        Assert.True(GameRun.IsShown("GameControl"));

        // The new game saved into the file of the slot it was started from.
        var saved = new CheckpointData { SaveFileName = GameRun.SlotFile(1) };
        saved.LoadFromDisk();
        Assert.Equal("DemoAdventure.xml", saved.AdventureId);
        Assert.Equal("dungeon1", saved.MapId);
        CheckpointHeroData hero = saved.Heroes.Single();
        Assert.Equal("Barbarian", hero.Id);
        Assert.Equal(8, hero.Health);
        Assert.Equal("spellElixirLife", hero.Items.Single().Id);
    }

    [Fact]
    public void ContinuingASlotRestoresItsPartyGoldAndScore()
    {
        GameRun.Start();
        var checkpoint = new CheckpointData
        {
            SaveFileName = GameRun.SlotFile(2), AdventureId = "DemoAdventure.xml", MapId = "dungeon1", MapAreaId = "",
            Gold = 75, Score = 300, ProgressMeter = 3, TutorialHasUsedOpenDoor = true,
        };
        checkpoint.Heroes.Add(new CheckpointHeroData { Id = "Barbarian", Health = 5 });
        checkpoint.Heroes[0].Items.Add(new CheckpointItemData { Id = "spellElixirLife", Slot = EquipedSlot.Belt, SlotIndex = 2, Count = 3 });
        checkpoint.EncyclopediaDiscovered.Add(TutorialEncyclopediaId.CharactersBarbarian);
        checkpoint.SaveToDisk();

        GameRun.OpenSlot(1);
        GameRun.Run("wait 4");

        Assert.Equal(AppState.Game, AppData.State);
        Assert.Equal(75, AppData.Session.PartyGold);
        Assert.Equal(300, AppData.Session.TotalScore);
        Assert.True(AppData.Checkpoint.TutorialHasUsedOpenDoor);
        Assert.Equal(3f, AppData.Checkpoint.ProgressMeter);
        Assert.Contains(TutorialEncyclopediaId.CharactersBarbarian, AppData.Checkpoint.EncyclopediaDiscovered);
        MapObject barbarian = AppData.Session.HeroRefs.First(h => h.Id == "Barbarian");
        Assert.Equal(5, barbarian.Health);
        ItemHolder elixir = barbarian.Items.Single();
        // The saved belt slot, slot index and count come back as the holder's Slot, Index and
        // Stack.
        Assert.Equal((EquipedSlot.Belt, 2, 3), (elixir.Slot, elixir.Index, elixir.Stack));
    }

    [Fact]
    public void AHeroWhoJoinedJoinsOnceAndIsNotOnTheMapAgainAfterAContinue()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject wizard = GameRun.Hero("Wizard");
        GameRun.Ready(GameRun.Hero("Barbarian"), 10, 5);
        GameRun.ClickCell(10, 6);
        GameRun.Run("wait 0.5");
        // Half a second after the click, the wizard has joined and moved with the party into the
        // crypt, and he says nothing.
        Assert.Equal("Crypt", wizard.MapAreaRef.Id);
        Assert.Null(wizard.DialogueText);

        GameRun.WaitIdle();
        // Opening slot 0 again continues from the save in SlotFile(1) that was made while the
        // wizard was in the party.
        GameRun.OpenSlot(0);
        GameRun.Run("wait 4");
        GameRun.Ready(GameRun.Hero("Barbarian"), 21, 1);
        GameRun.ClickCell(21, 2);
        GameRun.WaitIdle();

        Assert.Equal("Hall", GameRun.Hero("Barbarian").MapAreaRef.Id);
        Assert.Equal(new[] { "Barbarian", "Wizard" }, AppData.Session.HeroRefs.Select(h => h.Id));
        // After the party returns to the hall, the first area must hold exactly one Wizard object,
        // so the saved party member has not been placed on the map a second time.
        Assert.Single(AppData.Session.Map.Areas[0].MapObjects, o => o.Id == "Wizard");
    }

    [Fact]
    public void ContinuingASlotSavedInTheVillageOpensTheVillage()
    {
        GameRun.Start();
        var checkpoint = new CheckpointData { SaveFileName = GameRun.SlotFile(2), AdventureId = "DemoAdventure.xml", MapId = "dungeon1", IsInVillage = true, Gold = 40 };
        checkpoint.Heroes.Add(new CheckpointHeroData { Id = "Barbarian", Health = 8 });
        checkpoint.SaveToDisk();

        GameRun.OpenSlot(1);
        GameRun.Run("wait 4");

        // A checkpoint marked as in the village opens the village cutscene rather than the game
        // map.
        Assert.Equal(AppState.Cutscene, AppData.State);
        Assert.Equal(CutsceneId.Village, AppData.Cutscene);
        Assert.True(GameRun.IsShown("VillageScreen"));
        Assert.Equal(40, AppData.Session.PartyGold);
        Assert.Equal("Barbarian", AppData.Session.HeroRefs.Single().Id);
    }

    [Fact]
    public void DeletingASlotRemovesItsFile()
    {
        GameRun.Start();
        new CheckpointData { SaveFileName = GameRun.SlotFile(3), AdventureId = "DemoAdventure.xml", MapId = "dungeon1" }.SaveToDisk();
        GameRun.ToMainMenu();
        GameRun.Run("click PlayDemoText", "wait 2");
        // The slot screen shows a progress bar for each slot that has a save file.
        Assert.True(GameRun.IsShown("ProgressBarSlot3"));

        GameRun.Run("click DeleteSaveSlot3", "wait 1");

        Assert.False(File.Exists(GameRun.SlotFile(3)));
        Assert.False(GameRun.IsShown("ProgressBarSlot3"));
    }
}
