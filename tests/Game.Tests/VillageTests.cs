/*
 * Plays a new game through to the village cutscene and tests what can be done there: buying from
 * and selling to the alchemist against party gold, the limits that stop a hero from buying, a
 * night at the tavern, and accepting the old man's mission. The helpers ReachTheVillage, Talk and
 * BuyRow wrap the click-and-wait sequences. A purchase goes through only when the confirm canvas
 * appears, so a refused row leaves gold and items unchanged. The mission test reads the saved
 * checkpoint back from its slot file.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using Xunit;

public class VillageTests
{
    /// <summary>
    /// Every village control is reached through the cutscene control on the main page.
    /// </summary>
    static CutsceneControl Village => App.Singleton.MainPage.CutsceneControl;

    /// <summary>A new game won at once, then travelled on to the village.</summary>
    static void ReachTheVillage()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        // The waits let the victory screen and the travel transition finish before the village is
        // used.
        GameRun.Run("key F8", "wait 4", "click TravelVillageTextButton", "wait 2");
    }

    static void Talk(string npcCanvas)
    {
        GameRun.Run("click " + npcCanvas, "wait 2");
        // The clickable element of the accept button is its first child.
        GameRun.ClickElement(Village.acceptMissionButton.Children[0]);
        GameRun.Run("wait 2");
    }

    static void BuyRow(int row)
    {
        GameRun.ClickElement(Village.ShopPanelList.Children[row]);
        GameRun.Run("wait 0.5");
        // A hidden confirm canvas means the purchase was refused, so BuyRow returns without
        // buying.
        if (Village.ConfirmPurchaseCanvas.Visibility == Visibility.Visible)
        {
            GameRun.ClickElement(Village.buySellItemButton.Children[0]);
            GameRun.Run("wait 2");
        }
    }

    [Fact]
    public void TheAlchemistSellsForPartyGoldAndBuysBack()
    {
        ReachTheVillage();
        Assert.Equal(CutsceneId.Village, AppData.Cutscene);
        MapObject barbarian = GameRun.Hero("Barbarian");
        AppData.Session.PartyGold = 100;

        Talk("VillageSelectAlchemistNPCCanvas");
        BuyRow(1);
        // 100 - 80 = 20, so row 1, the heroism potion, costs 80.
        Assert.Equal(20, AppData.Session.PartyGold);
        ItemHolder heroism = barbarian.Items.Single(i => i.Object.Id == "spellHeroismPotion");
        // The bought potion is placed on the barbarian's belt.
        Assert.Equal(EquipedSlot.Belt, heroism.Slot);

        // Short of gold: the resistance potion costs 70.
        BuyRow(2);
        Assert.Equal(20, AppData.Session.PartyGold);
        Assert.DoesNotContain(barbarian.Items, i => i.Object.Id == "spellPotionResistance");

        // Selecting the belt icon at the potion's Index switches the shared button's label to
        // "Sell Item".
        GameRun.ClickElement(Village.BeltIconsPanel.Children[heroism.Index]);
        GameRun.Run("wait 0.5");
        Assert.Equal("Sell Item", ((TextBlock)Village.buySellItemButton.Children[1]).Text);
        GameRun.ClickElement(Village.buySellItemButton.Children[0]);
        GameRun.Run("wait 1");
        // Selling returns the full price: 20 + 80 = 100.
        Assert.Equal(100, AppData.Session.PartyGold);
        Assert.DoesNotContain(heroism, barbarian.Items);
    }

    [Fact]
    public void AHeroAlreadyHoldingAPowerOrSixItemsCannotBuyMore()
    {
        ReachTheVillage();
        MapObject barbarian = GameRun.Hero("Barbarian");
        AppData.Session.PartyGold = 1000;
        Talk("VillageSelectAlchemistNPCCanvas");

        // Row 0 is refused even with 1000 gold, because the barbarian already holds that power.
        BuyRow(0);
        Assert.Equal(1000, AppData.Session.PartyGold);

        // These five created powers, plus the one item the barbarian already holds, make six,
        // which is the count at which row 2 is refused.
        foreach (string id in new[] { "spellBlind", "spellCharm", "spellFortifyPosition", "spellSecretSteel", "spellDetectTraps" })
        {
            AppSupportFunctions.CreateHolderPower(id, barbarian);
        }
        BuyRow(2);
        Assert.Equal(1000, AppData.Session.PartyGold);
        Assert.Equal(6, barbarian.Items.Count);
    }

    [Fact]
    public void ANightAtTheTavernCosts140GoldAndHealsTheParty()
    {
        ReachTheVillage();
        MapObject barbarian = GameRun.Hero("Barbarian");
        barbarian.Health = 2;
        AppData.Session.PartyGold = 100;

        Talk("VillageSelectTavernNPCCanvas");
        // With only 100 gold the night is refused and health stays at 2.
        Assert.Equal(2, barbarian.Health);

        GameRun.Run("click VillageSelectTavernNPCCanvas", "wait 2");
        // Gold is raised to 150 before accepting, so the 140 charge leaves 150 - 140 = 10.
        AppData.Session.PartyGold = 150;
        GameRun.ClickElement(Village.acceptMissionButton.Children[0]);
        GameRun.Run("wait 4");
        Assert.Equal(10, AppData.Session.PartyGold);
        Assert.True(barbarian.Health >= 8);
    }

    [Fact]
    public void AcceptingTheOldMansMissionSavesTheCheckpointAndLoadsTheNextDungeon()
    {
        ReachTheVillage();

        Talk("VillageSelectStoryNPCCanvas");
        // A second press of accept takes the mission that the talk offered.
        GameRun.ClickElement(Village.acceptMissionButton.Children[0]);
        GameRun.Run("wait 6");

        Assert.Equal(AppState.Game, AppData.State);
        Assert.Equal("dungeon2", AppData.Session.Map.Id);
        // The checkpoint in slot 1 is read back to check that the party has left the village and
        // the mission flag is set.
        var saved = new CheckpointData { SaveFileName = GameRun.SlotFile(1) };
        saved.LoadFromDisk();
        Assert.False(saved.IsInVillage);
        Assert.True(saved.TutorialVillageAcceptedMission);
    }
}
