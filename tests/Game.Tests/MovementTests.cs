/*
 * Plays the first map through GameRun and checks movement and the view. Clicking a floor cell
 * walks the hero there and spends the turn. The hint arrow follows the tutorial, clicks pick the
 * active hero or are refused off the map, and fog and monster waking follow what the heroes see.
 * Dragging and Space scroll the map. Each test first calls GameRun.Start and NewGame(0). The last
 * test builds a small area from XML with BuildArea and Row and asks the A* path finder for routes
 * around walls and a goblin.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using Xunit;

public class MovementTests
{
    /// <summary>
    /// Looks the hero up again on every access, so after a NewGame it returns the current session's
    /// barbarian and not one from an earlier game.
    /// </summary>
    static MapObject Barbarian => AppData.Session.HeroRefs.First(h => h.Id == "Barbarian");

    [Fact]
    public void AClickedFloorCellIsWalkedToAndEndsTheHerosAction()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        int turn = AppData.Session.Turn;

        GameRun.ClickCell(5, 2);
        // The walk is animated, so the test waits before reading the final cell.
        GameRun.Run("wait 3");

        Assert.Equal(new GridCell(5, 2), Barbarian.Position);
        // Tiles is a flat row-major array indexed y * Width + x; for (5,2) that is 2 * Width + 5.
        // The hero's object must be listed in the cell it walked to.
        Assert.Contains(Barbarian, Barbarian.MapAreaRef.Tiles[2 * Barbarian.MapAreaRef.Width + 5]);
        // The cell at (1,1) must no longer list the hero once he has left it.
        Assert.DoesNotContain(Barbarian, Barbarian.MapAreaRef.Tiles[1 * Barbarian.MapAreaRef.Width + 1]);
        // A single walk uses the hero's action, so the session's turn count goes up by exactly
        // one.
        Assert.Equal(turn + 1, AppData.Session.Turn);
    }

    [Fact]
    public void TheHintArrowShowsTheFirstMoveThenTheNextThingToTry()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        var arrow = App.Singleton.MainPage.GameControl.MapControl.ArrowHelper1;
        MapArea hall = Barbarian.MapAreaRef;
        // The tutorial's first suggested move is the cell two columns to the right of the
        // barbarian.
        GridCell firstMove = Barbarian.Position + new GridCell(2, 0);
        Assert.Equal(Visibility.Visible, arrow.Visibility);
        // The arrow is placed by the visual X of the first tile in that cell.
        Assert.Equal(AppSupportFunctions.TilesAt(firstMove, hall)[0].VisualPosition.X, arrow.Left);

        GameRun.ClickCell(firstMove.X, firstMove.Y);
        GameRun.WaitIdle();

        Assert.True(AppData.Checkpoint.TutorialHasUsedMoveFirsTime);
        // Once the first move has been used, the arrow moves on to the hall's chest.
        Assert.Equal(hall.MapObjects.Single(o => o.Id == "Chest").VisualPosition.X, arrow.Left);
    }

    [Fact]
    public void ClickingTheOtherHeroMakesItTheActiveOneAndAClickOffTheMapIsRefused()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapObject wizard = AppData.Session.HeroRefs.Single(h => h.Id == "Wizard");

        GameRun.ClickCell(wizard.Position.X, wizard.Position.Y);
        Assert.Same(wizard, AppData.Session.HeroTurnRef);

        GameRun.ClickCell(Barbarian.Position.X, Barbarian.Position.Y);
        Assert.Same(Barbarian, AppData.Session.HeroTurnRef);
        // (-3,1) lies left of the map. The click must leave the state at None and show a floating
        // refusal text instead of starting a walk.
        GameRun.ClickCell(-3, 1);
        Assert.Equal(InGameStateId.None, AppData.Session.State);
        Assert.Contains(App.Singleton.MainPage.GameControl.MapControl.TextEffectsInterface.Children,
            text => ((System.Windows.Controls.TextBlock)text).Text == "You can't walk there!");

        // With no hero picked yet, a click off the map picks none and a click on a hero picks it.
        AppData.Session.HeroTurnRef = null;
        GameRun.ClickCell(-3, 1);
        Assert.Null(AppData.Session.HeroTurnRef);
        GameRun.ClickCell(wizard.Position.X, wizard.Position.Y);
        Assert.Same(wizard, AppData.Session.HeroTurnRef);
    }

    [Fact]
    public void TheFogLiftsOnlyWhereTheHeroesCanSee()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        MapArea hall = Barbarian.MapAreaRef;
        MapObject goblin = hall.MapObjects.Single(o => o.Id == "Goblin");

        // Cells near the heroes start explored, while the goblin's cell is still in fog and the
        // goblin sleeps.
        Assert.True(AppSupportFunctions.IsTileExplored(hall, new GridCell(3, 3)));
        Assert.False(AppSupportFunctions.IsTileExplored(hall, goblin.Position));
        Assert.False(goblin.IsMonsterAwake);
        // The wizard's OnExplored script made him join the party when the heroes first saw him.
        Assert.Equal("HeroesA", AppData.Session.HeroRefs.Single(h => h.Id == "Wizard").Team);

        // Seen once, a monster wakes.
        AppSupportFunctions.AlterPosition(Barbarian, new GridCell(9, 2), hall);
        // AlterPosition only moves the hero, so visibility is recomputed by hand. This is what
        // explores the goblin's cell and wakes it.
        AppFunctionsManager.ComputeHeroVisibility(hall);
        Assert.True(AppSupportFunctions.IsTileExplored(hall, goblin.Position));
        Assert.True(goblin.IsMonsterAwake);
    }

    [Fact]
    public void DraggingScrollsTheMapAndSpaceCentresItOnTheActiveHero()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        var map = App.Singleton.MainPage.GameControl.MapControl;
        Vector2 before = map.MapScrolling;

        GameRun.Run("drag 640 300 540 250", "wait 1");
        Vector2 dragged = map.MapScrolling;
        // The drag runs from x 640 to x 540, a 100-pixel pull to the left, so the scroll X must
        // drop by 100, compared to zero decimals.
        Assert.Equal(before.X - 100, dragged.X, 0);

        GameRun.Run("key Space", "wait 2");
        Assert.NotEqual(dragged.X, map.MapScrolling.X);
        // Space brings the scroll back to its starting X, which shows that the starting view was
        // already centred on the active hero.
        Assert.Equal(before.X, map.MapScrolling.X, 0);
    }

    static MapArea BuildArea(string areaXml)
    {
        // The caller passes the opening MapArea tag and its children. This method adds the outer
        // Map element and both closing tags, so the area tag must not be closed by the caller.
        // Only the first parsed area is returned.
        XmlData xml = AppHelpers.LoadXmlDataFromFileContents(new MemoryStream(Encoding.UTF8.GetBytes("<Map>" + areaXml + "</MapArea></Map>")));
        return AppSupportFunctions.CreateMap(xml).Areas[0];
    }

    /// <summary>
    /// Turns one text row into cell XML. Each character is the cell at (x, y): '#' gives a wall,
    /// and any other character gives a floor. A 'g' also puts a goblin on that floor; for example,
    /// Row(0, "..g") yields three floors and a goblin at (2,0).
    /// </summary>
    static string Row(int y, string cells)
    {
        var text = new StringBuilder();
        for (int x = 0; x < cells.Length; x++)
        {
            text.Append(cells[x] == '#' ? "<MapObject Id=\"DungeonWall\"" : "<MapObject Id=\"DungeonFloor\"").Append(" Position=\"" + x + "," + y + "\"/>");
            if (cells[x] == 'g')
            {
                text.Append("<MapObject Id=\"Goblin\" Position=\"" + x + "," + y + "\"/>");
            }
        }
        return text.ToString();
    }

    [Fact]
    public void PathsGoAroundWallsAndEnemiesAndCanBeHeldToTheMovesLeft()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        // The 5 by 3 area has a goblin at (3,0), walls at (1,1) and (3,1), and an open bottom row.
        MapArea area = BuildArea("<MapArea Id=\"Test\" X=\"0\" Y=\"0\" Width=\"5\" Height=\"3\">" +
            Row(0, "...g.") + Row(1, ".#.#.") + Row(2, "....."));
        MapObject hero = Barbarian;
        List<PathFinderNode> path = null;

        // From (0,0) to (4,0): the goblin at (3,0) and the walls at (1,1) and (3,1) force an
        // 8-step way through the bottom row. The nodes run from the end cell to the start cell.
        Assert.Equal(FunctionResultId.Succesfull, AppSupportFunctions.FindAStarPathBetweenTiles(area, hero, new GridCell(4, 0), new GridCell(0, 0), false, 5, false, ref path));
        // Eight steps give nine nodes. The same limit of 5 is passed here, and the call still
        // succeeds with 8 steps.
        Assert.Equal(9, path.Count);
        Assert.Equal(("0,0", "4,0"), (path[0].X + "," + path[0].Y, path[8].X + "," + path[8].Y));
        Assert.DoesNotContain(path, n => (n.X == 3 && n.Y == 0) || n.Y == 1 && (n.X == 1 || n.X == 3));

        // Limited to 5 moves, the 8 steps are refused.
        Assert.Equal(FunctionResultId.Unknown, AppSupportFunctions.FindAStarPathBetweenTiles(area, hero, new GridCell(4, 0), new GridCell(0, 0), false, 5, false, true, ref path, false));

        // The goblin's own cell can only be the goal when a blocked goal is allowed.
        Assert.Equal(FunctionResultId.Unknown, AppSupportFunctions.FindAStarPathBetweenTiles(area, hero, new GridCell(3, 0), new GridCell(0, 0), false, 5, false, ref path));
        Assert.Equal(FunctionResultId.Succesfull, AppSupportFunctions.FindAStarPathBetweenTiles(area, hero, new GridCell(3, 0), new GridCell(0, 0), false, 5, true, ref path));
        // When the goblin's cell is the goal, the straight way (0,0), (1,0), (2,0), (3,0) is open,
        // giving 4 nodes.
        Assert.Equal(4, path.Count);
    }
}
