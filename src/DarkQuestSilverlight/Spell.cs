namespace DarkQuestSilverlight
{
    /// <summary>
    /// A spell in effect on a map object.
    /// </summary>
    public class Spell
    {
    }
}
