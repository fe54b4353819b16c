using System;
using System.Collections.Generic;
using System.Windows;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A save slot: where the party is (adventure, map, area or the village), the party itself,
    /// the encyclopedia and tutorial progress. Kept on disk as SaveFileName.
    /// </summary>
    public class CheckpointData
    {
        public string SaveFileName;
        public string AdventureId;
        public XmlData AdventureXml;
        public string MapId;
        public string MapAreaId;
        public int Turn;
        public int MaxTurns;
        public int Gold;
        public int Score;
        public bool IsInVillage;
        /// <summary>
        /// Progress through the game, 0 to 12, shown as the slot's progress bar.
        /// </summary>
        public float ProgressMeter;
        public List<CheckpointHeroData> Heroes = new List<CheckpointHeroData>();
        public List<TutorialEncyclopediaId> EncyclopediaDiscovered = new List<TutorialEncyclopediaId>();
        public List<TutorialEncyclopediaId> EncyclopediaRead = new List<TutorialEncyclopediaId>();

        public bool TutorialHasBreakedTreasure;
        public bool TutorialHasClickedHourglass;
        public bool TutorialHasDisarmedTrap;
        public bool TutorialHasOpenedChest;
        public bool TutorialHasSearch;
        public bool TutorialHasSelectedThief;
        public bool TutorialHasSelectedWizard;
        public bool TutorialHasUsedAttack;
        public bool TutorialHasUsedElixir;
        public bool TutorialHasUsedMoveFirsTime;
        public bool TutorialHasUsedOpenDoor;
        public bool TutorialHasUsedSecretPassage;
        public bool TutorialHasUsedTrigger;
        public bool TutorialScrolled;
        public bool TutorialVillageAcceptedAdvice;
        public bool TutorialVillageAcceptedMission;
        public bool TutorialVillageBuyDetectTraps;
        public bool TutorialVillageBuyDisarmTraps;

        public void SaveToDisk()
        {
            throw new NotImplementedException();
        }

        public void LoadFromDisk()
        {
            throw new NotImplementedException();
        }
    }
}
