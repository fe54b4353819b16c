using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// One rectangular area of a map at X,Y with Width x Height cells. Tiles, TilesDiscovered and
    /// TilesVisible are indexed by the area-relative cell, row * Width + column.
    /// </summary>
    public class MapArea
    {
        public string Id;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public Map MapRef;
        public List<MapObject> MapObjects = new List<MapObject>();
        public List<MapObject>[] Tiles;
        public bool[] TilesDiscovered;
        public bool[] TilesVisible;
        public List<MapRegion> Regions = new List<MapRegion>();
    }
}
