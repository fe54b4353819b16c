using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A hero as saved in a checkpoint: its template id, state and items.
    /// </summary>
    public class CheckpointHeroData
    {
        public string Id;
        public bool IsDead;
        public bool IsHidden;
        public int Health;
        public List<CheckpointItemData> Items = new List<CheckpointItemData>();
    }
}
