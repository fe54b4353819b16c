/*
 * Provides a static OnTileDiscovered hook whose body is empty.
 */
namespace DarkQuestSilverlight
{
    public static class AppMessenger
    {
        public static void OnTileDiscovered(MapObject heroDiscovered, GridCell position)
        {

        }
    }
}
