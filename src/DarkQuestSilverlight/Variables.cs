namespace DarkQuestSilverlight
{
    // This is a dire need for C++. In C# closures capture variables by reference
    // whereas in C++ you actually have to capture variables by reference explicitly.
    // We have a lot of this type of closure as we use them for events alot more often then we do normal functions.
    // With lot of closures creates a lot of garbage per frame, to get the best performance we actually
    // need to move to C++ pooling strategy
    public class Variables
    {
        /// <summary>
        /// Received by delegates used on UI events
        /// for example what delegate receives for a OnFocus based events
        /// </summary>
        public object ObjectSlot1;
        /// <summary>
        /// Received by delegates used on UI events
        /// for example what delegate receives for a OnFocus based events
        /// </summary>
        public object ObjectSlot2;
        public object ObjectSlot3;
        public object ObjectSlot4;
        public string StringSlot1;
        public string StringSlot2;
        public string StringSlot3;
        public int Int1;
        public int Int2;
        public int Int3;
        public float TimeSnapshot;
        public float TimeSnapshotLifespan;
        public byte Byte1;
        public byte Byte2;
        public byte Byte3;
        public byte Byte4;
        public GridCell GridCellSlot1;
        public GridCell GridCellSlot2;
        public GridCell GridCellSlot3;
        public GridCell GridCellSlot4;
        public bool Bool1;
        public bool Bool2;
        /// <summary>
        /// Lets several Variables be chained when one slot set is not enough.
        /// </summary>
        public Variables NextVariables;

        /// <summary>
        /// Always allocates a new instance; no pooling happens here.
        /// </summary>
        public static Variables Create()
        {
            return new Variables();
        }

        /// <summary>
        /// Does nothing, so recycled instances are simply left to the garbage collector.
        /// </summary>
        public static void Recycle(Variables variables)
        {
        }
    }
}
