/*
 * Checks belt powers, spell aiming, object scripts and the ending of the second adventure. The
 * tests use the belt and cell clicks that a player would use. Ready places a hero and prepares him
 * to act. The crypt tests use GoToCrypt to move the party through the ShowNewArea state and clear
 * every monster, so that only the lever, altar and well react. Because some outcomes are random,
 * the tests read the roll or the shown text and check the effect that goes with it.
 */
using System.Linq;
using System.Windows;
using DarkQuestSilverlight;
using Xunit;

public class PowerAndScriptTests
{
    static void ClickBelt(ItemHolder holder)
    {
        // The belt icon is picked by the holder's Index, so the icon panel's child order must
        // match the belt slot indices.
        GameRun.ClickElement(App.Singleton.MainPage.GameControl.BeltIconsPanel.Children[holder.Index]);
    }

    /// <summary>Takes the party down to the crypt, whose monsters are then removed.</summary>
    static MapArea GoToCrypt()
    {
        // Setting NextArea before changing the state tells ShowNewArea which area to load;
        // WaitIdle lets the change finish.
        AppData.Session.Data.NextArea = "Crypt";
        AppData.Session.State = InGameStateId.ShowNewArea;
        GameRun.WaitIdle();
        MapArea crypt = GameRun.Hero("Barbarian").MapAreaRef;
        // ToList makes a snapshot first, so the loop is not affected if killing a monster changes
        // MapObjects.
        foreach (MapObject monster in crypt.MapObjects.Where(o => o.CharacterType == CharacterTypeId.Monster).ToList())
        {
            AppSupportFunctions.KillCharacter(monster);
        }
        return crypt;
    }

    /// <summary>
    /// First throws if the area has no object with that id.
    /// </summary>
    static MapObject Named(MapArea area, string id) => area.MapObjects.First(o => o.Id == id);

    [Fact]
    public void ThePotionsOfTheBeltHealAndGrantActionsAndAnEmptyOneIsRefused()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        GameRun.Ready(barbarian, 3, 2);
        barbarian.Health = 3;
        ItemHolder elixir = barbarian.Items.Single(i => i.Object.Id == "spellElixirLife");

        ClickBelt(elixir);
        // The elixir takes health from 3 to 7, a gain of 4, and uses its last charge.
        Assert.Equal(7, barbarian.Health);
        Assert.Equal(0, elixir.Object.GetComponent<SpecialPowerComponent>().Charges);

        ClickBelt(elixir);
        // With no charges left, a second click is refused and health stays at 7.
        Assert.Equal(7, barbarian.Health);

        ItemHolder heroism = AppSupportFunctions.CreateHolderPower("spellHeroismPotion", barbarian);
        // The heroism potion is added during play, so the test waits briefly for its belt icon
        // before clicking it.
        GameRun.Run("wait 0.2");
        ClickBelt(heroism);
        Assert.Equal(3, barbarian.ActionsRemaining);
    }

    [Fact]
    public void ABoltIsAimedAtAMonsterInRangeAndEscapeCancelsTheAiming()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject wizard = GameRun.Hero("Wizard");
        MapObject goblin = GameRun.Goblin;
        AppSupportFunctions.AlterPosition(goblin, new GridCell(6, 4));
        GameRun.Ready(wizard, 3, 4);
        ItemHolder bolt = wizard.Items.Single(i => i.Object.Id == "spellLightingBolt");
        var gameControl = App.Singleton.MainPage.GameControl;

        ClickBelt(bolt);
        Assert.True(gameControl.IsSelectingSpellTarget);
        GameRun.Run("key Escape");
        Assert.False(gameControl.IsSelectingSpellTarget);

        ClickBelt(bolt);
        // (4,2) holds no monster, so the click is ignored and the spell is still waiting for a
        // target.
        GameRun.ClickCell(4, 2);
        Assert.True(gameControl.IsSelectingSpellTarget);
        GameRun.ClickCell(6, 4);
        // Clicking the goblin's cell at (6,4) fires the bolt, and the game enters the Projectiles
        // state until the bolt lands.
        Assert.Equal(InGameStateId.Projectiles, AppData.Session.State);
        GameRun.Run("wait 2");

        Assert.Equal(1, goblin.Health);
        Assert.Equal(2, bolt.Object.GetComponent<SpecialPowerComponent>().Charges);
        // The cast uses one of the bolt's charges, leaving 2, and ends the wizard's actions.
        Assert.Equal(0, wizard.ActionsRemaining);
    }

    [Fact]
    public void ALeverTypesItsDialogueTapsAdvanceItAndItsCounterPays()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapArea crypt = GoToCrypt();
        MapObject lever = Named(crypt, "Lever");
        MapObject barbarian = GameRun.Hero("Barbarian");
        GameRun.Ready(barbarian, lever.Position.X - 1, lever.Position.Y);
        int gold = AppData.Session.PartyGold;

        GameRun.ClickCell(lever.Position.X, lever.Position.Y);
        Assert.Equal(InGameStateId.Dialogue, AppData.Session.State);
        // Using the lever pays 10 gold and adds one to the map's Levers counter at once, before
        // any dialogue text is typed.
        Assert.Equal(gold + 10, AppData.Session.PartyGold);
        Assert.Equal(1, AppData.Session.Map.Counters.Single(c => c.Id == "Levers").Value);
        GameRun.Run("wait 3");
        Assert.StartsWith("The lever moved", barbarian.DialogueText);

        string speech = "Fools!\nYou have opened my treasury.";
        // The second speech is replaced with text that contains a line break. The check then
        // compares it with the full text the typer produced.
        AppData.Session.Data.DialogueSpeeches[1].Text = speech;
        // The first Escape moves on to the next speech; the wait lets the typer finish it.
        GameRun.Run("key Escape", "wait 4");
        Assert.Equal(speech, AppData.Session.Data.TextTyper.TextTyped);
        GameRun.Run("key Escape", "wait 1");
        // The final Escape closes the dialogue and clears the speaker's text.
        Assert.NotEqual(InGameStateId.Dialogue, AppData.Session.State);
        Assert.Null(barbarian.DialogueText);
    }

    [Fact]
    public void TheAltarsInterventionAppliesTheOutcomeTheSkullRolls()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapArea crypt = GoToCrypt();
        MapObject altar = Named(crypt, "Altar");
        MapObject barbarian = GameRun.Hero("Barbarian");
        GameRun.Ready(barbarian, altar.Position.X - 1, altar.Position.Y);
        int gold = AppData.Session.PartyGold;

        GameRun.ClickCell(altar.Position.X, altar.Position.Y);
        GameRun.Run("wait 6");
        Assert.Equal(InGameStateId.AzkallorInterventionRollSkull, AppData.Session.State);
        // The game waits for the player to roll by clicking the skull highlight.
        Assert.True(GameRun.IsShown("SkullRollHighlight2"));
        GameRun.Run("click SkullRollHighlight2", "wait 1");
        string outcome = App.Singleton.MainPage.GameControl.SkullRollNumber.Text;
        Assert.True(GameRun.IsShown("SkullRollNumber"));
        GameRun.Run("wait 2");

        bool hurt = barbarian.Health == 7;
        bool paid = AppData.Session.PartyGold == gold + 30;
        bool heroic = barbarian.ActionsRemaining >= 2;
        // An XOR of three flags is true when exactly one, or all three, are true. The next line
        // then checks that the shown text names the first effect found, in the order hurt, paid,
        // heroic.
        Assert.True(hurt ^ paid ^ heroic);
        Assert.Equal(hurt ? "Lose 1 health!" : paid ? "Gain 30 gold!" : "You feel heroic!", outcome);
        Assert.NotEqual(InGameStateId.AzkallorInterventionRollSkull, AppData.Session.State);
    }

    [Fact]
    public void TheWellsRollDialogueRunsTheResultOfTheNumberRolled()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapArea crypt = GoToCrypt();
        MapObject well = Named(crypt, "Well");
        MapObject barbarian = GameRun.Hero("Barbarian");
        GameRun.Ready(barbarian, well.Position.X, well.Position.Y - 1);
        int gold = AppData.Session.PartyGold;

        GameRun.ClickCell(well.Position.X, well.Position.Y);
        Assert.Equal(InGameStateId.Roll, AppData.Session.State);
        // The well rolls one number; a roll of 4 or more pays 20 gold, and a lower roll pays
        // nothing.
        int rolled = AppData.Session.Data.RollNumbers.Single();
        GameRun.Run("wait 2");

        Assert.Equal(rolled >= 4 ? gold + 20 : gold, AppData.Session.PartyGold);
    }

    [Fact]
    public void ARandomEntryRunsItsFunctionsOnceWhenItsChanceComesUpAndNeverOtherwise()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        foreach (int chance in new[] { 0, 100 })
        {
            string xml = "<ScriptComponent><Event Id=\"OnTrigger\"><Function Id=\"RandomEntry\"><Variable Id=\"entryChance\" Value=\"" + chance + "\"/>"
                + "<Function Id=\"GainGold\"><Variable Id=\"amount\" Value=\"5\"/><Variable Id=\"character\" Value=\"Activator\"/></Function></Function></Event></ScriptComponent>";
            var script = new ScriptComponent { Scripts = AppHelpers.LoadXmlDataFromFileContents(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))) };
            // ClearValues is called with the barbarian and his area before the event is raised;
            // the script's character value is "Activator".
            script.ClearValues(barbarian, barbarian.MapAreaRef);
            int gold = AppData.Session.PartyGold;

            script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
            // The expected gain is chance / 20: 0 / 20 gives 0 at a chance of 0, and 100 / 20
            // gives 5 at a chance of 100, which is the GainGold amount.
            Assert.Equal(gold + chance / 20, AppData.Session.PartyGold);
        }
    }

    [Fact]
    public void TheSealKillsTheAwakeMonstersAndAzkallorsLastWordsEndTheGame()
    {
        GameRun.ContinueSecondAdventure(0);
        MapObject barbarian = GameRun.Hero("Barbarian");
        // The match uses both the id and the cell, because this map holds more than one goblin.
        MapObject goblin = barbarian.MapAreaRef.MapObjects.First(o => o.Id == "Goblin" && o.Position == new GridCell(9, 2));
        GameRun.Ready(barbarian, 9, 1);
        Assert.True(goblin.IsMonsterAwake);

        // The barbarian stands at (9,1), and the click on (10,1) activates the seal next to him.
        GameRun.ClickCell(10, 1);
        GameRun.Run("wait 2");
        Assert.True(goblin.IsDead);
        Assert.Equal(InGameStateId.Dialogue, AppData.Session.State);
        Assert.True(AppData.Session.Data.GameEnded);
        // Each round waits for a speech to be typed and then skips it; seven rounds take the
        // dialogue through to the victory screen.
        for (int i = 0; i < 7; i++)
        {
            GameRun.Run("wait 4", "key Escape");
        }
        GameRun.Run("wait 2");
        Assert.Equal(InGameStateId.VictoryScreen, AppData.Session.State);
        // Slot 3's file is deleted once the game has ended.
        System.IO.File.Delete(GameRun.SlotFile(3));
    }
}
