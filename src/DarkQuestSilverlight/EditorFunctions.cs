/*
 * Lays out a dungeon as a grid of 3 by 3 tile rooms. Each room is two string arrays indexed row by
 * row: 0 to 2 is the top row, 4 is the centre, 1 is the top exit, 3 the left, 5 the right and 7
 * the bottom. GenerateDungeonQuestRoom fills one room's arrays in place. It draws one of eight
 * fixed layouts, gives the grid's middle rooms plain floor, and then walls off exits that face the
 * map border. GenerateDungeonQuestMap walks a 15 by 10 room grid and creates a GridCell at each
 * room's top-left tile.
 */
namespace DarkQuestSilverlight
{
    public static class EditorFunctions
    {
        /// <summary>
        /// Writes into arrays the caller owns and returns nothing. baseTiles needs at least 9
        /// entries and specialTiles at least 8, since index 7 is written. Every special tile is
        /// cleared first so doors from a previously filled room do not carry over.
        /// </summary>
        public static void GenerateDungeonQuestRoom(int roomX, int roomY, int totalRoomsX, int totalRoomsY, string[] baseTiles, string[] specialTiles)
        {
            for (int i = 0; i < specialTiles.Length; i++)
            {
                specialTiles[i] = null;
            }
            // Next(0, 8) excludes its upper bound, so r is 0 to 7, one value per layout. The draw
            // happens before the centre check, so every room advances the random sequence.
            int r = AppHelpers.Random.Next(0, 8);

            // Integer division picks the middle column and the two middle rows. With a 15 by 10
            // grid that is rooms (7,4) and (7,5). These rooms get all nine tiles as floor,
            // including the corners, and no doors. Their early return also skips the border
            // walling below.
            if ((roomX == totalRoomsX / 2) && ((roomY == totalRoomsY / 2) || (roomY == (totalRoomsY / 2)-1)))
            {
                baseTiles[0] = "DungeonFloor";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonFloor";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonFloor";
                baseTiles[6] = "DungeonFloor";
                baseTiles[7] = "DungeonFloor";
                baseTiles[8] = "DungeonFloor";
                return;
            }

            // In every layout the four corners are wall and the centre is floor. The layouts
            // differ only in which of the exits 1, 3, 5 and 7 are open. A door goes on 5 or 7
            // exactly when that exit is floor, and exits 1 and 3 never get a door.
            if (r == 0)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonFloor";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonFloor";
                baseTiles[8] = "DungeonWall";
                specialTiles[5] = "DoorVertical";
                specialTiles[7] = "Door";
            }
            else if (r == 1)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonWall";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonFloor";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonFloor";
                baseTiles[8] = "DungeonWall";
                specialTiles[5] = "DoorVertical";
                specialTiles[7] = "Door";
            }
            else if (r == 2)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonFloor";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonWall";
                baseTiles[8] = "DungeonWall";
                specialTiles[5] = "DoorVertical";
            }
            else if (r == 3)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonWall";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonFloor";
                baseTiles[8] = "DungeonWall";
                specialTiles[7] = "Door";
            }
            else if (r == 4)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonWall";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonFloor";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonFloor";
                baseTiles[8] = "DungeonWall";
                specialTiles[5] = "DoorVertical";
                specialTiles[7] = "Door";
            }
            else if (r == 5)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonWall";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonFloor";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonWall";
                baseTiles[8] = "DungeonWall";
                specialTiles[5] = "DoorVertical";
            }
            else if (r == 6)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonWall";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonWall";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonFloor";
                baseTiles[8] = "DungeonWall";
                specialTiles[7] = "Door";
            }
            else if (r == 7)
            {
                baseTiles[0] = "DungeonWall";
                baseTiles[1] = "DungeonFloor";
                baseTiles[2] = "DungeonWall";
                baseTiles[3] = "DungeonFloor";
                baseTiles[4] = "DungeonFloor";
                baseTiles[5] = "DungeonWall";
                baseTiles[6] = "DungeonWall";
                baseTiles[7] = "DungeonWall";
                baseTiles[8] = "DungeonWall";
            }

            // The edge walls run after the pattern and can close an exit that still has a door. On
            // the right or bottom edge that door is dropped with the exit.
            if (roomX == 0)
            {
                // The left and top edges need no door clearing because layouts never place a door
                // at index 3 or 1.
                baseTiles[3] = "DungeonWall";
            }

            if (roomY == 0)
            {
                baseTiles[1] = "DungeonWall";
            }

            if (roomX == totalRoomsX-1)
            {
                baseTiles[5] = "DungeonWall";
                specialTiles[5] = null;
            }

            if (roomY == totalRoomsY-1)
            {
                baseTiles[7] = "DungeonWall";
                specialTiles[7] = null;
            }
        }

        public static void GenerateDungeonQuestMap()
        {
            string[] roomTiles = new string[9];
            roomTiles[0] = "DungeonWall";
            roomTiles[1] = "DungeonFloor";
            roomTiles[2] = "DungeonWall";
            roomTiles[3] = "DungeonFloor";
            roomTiles[4] = "DungeonFloor";
            roomTiles[5] = "DungeonFloor";
            roomTiles[6] = "DungeonWall";
            roomTiles[7] = "DungeonFloor";
            roomTiles[8] = "DungeonWall";

            // 15 by 10 rooms of 3 tiles each span 45 by 30 tiles.
            int totalRoomsX = 15;
            int totalRoomsY = 10;

            for (int j = 0; j < totalRoomsY; j++)
            {
                for (int i = 0; i < totalRoomsX; i++)
                {
                   // Passes the room's top-left tile position. For example, room i=2, j=1 gives
                   // (6, 3).
                   new GridCell(i * 3, j * 3);
                }
            }
        }
    }
}
