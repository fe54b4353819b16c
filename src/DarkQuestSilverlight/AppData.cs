/*
 * Global static state shared across the game: app state, the active session, checkpoint data, the
 * monster AI queue, object pools, the dice roller and settings. All of these initialisers run
 * once, when the class is first used. Settings starts as an empty GameSettings until its
 * LoadFromDisk is called.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    public static class AppData
    {
        public static HardwareSettings SettingsId = HardwareSettings.PC;

        public static AppState State = AppState.None;
        public static bool IsViewingMap = false;
        public static GameSession Session;
        public static CutsceneId Cutscene;
        public static TemplateMonster Templates;
        public static CheckpointData Checkpoint = null;
        public static string CheckpointNewSave = null;

        public static List<MapObject> MonstersAIQueue = new List<MapObject>();

        // Memory Pools
        public static MemoryPool<int> IntPool = new MemoryPool<int>(100);
        public static MemoryPool<Spell> SpellPool = new MemoryPool<Spell>(200);
        public static MemoryPool<Variables> VariablesPool = new MemoryPool<Variables>(1000);
        public static MemoryPool<List<Treasure>> TreasureListPool = new MemoryPool<List<Treasure>>(1000);

        public static DiceRoller DiceRoller = new DiceRoller();
        public static GameSettings Settings = new GameSettings();
    }
}
