/*
 * Saves and restores one save slot as a binary file. SaveToDisk first copies the party, gold and
 * score from the running session when this object is the current checkpoint, then writes every
 * field in a fixed order. LoadFromDisk reads the same order back and finally loads the adventure
 * XML named by AdventureId. Both methods use the same helpers for encyclopedia lists and tutorial
 * flags, so any change to what is written must be mirrored in what is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
        /// <summary>
        /// Never written to the file; LoadFromDisk rebuilds it from AdventureId after reading.
        /// </summary>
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

        /// <summary>
        /// Takes the party, its gold and its score from the running session when this is its
        /// checkpoint, then writes everything to SaveFileName. Layout: int32 format 1, then the
        /// fields in declaration order, lists as an int32 count and their elements.
        /// </summary>
        public void SaveToDisk()
        {
            // Only the active checkpoint with a live session takes fresh data; any other slot
            // writes the values it already holds.
            if (AppData.Checkpoint == this && AppData.Session != null)
            {
                Gold = AppData.Session.PartyGold;
                // The stored score is the running total plus the current score, so TotalScore 120
                // and Score 30 give 150.
                Score = AppData.Session.TotalScore + AppData.Session.Score;
                // Cleared before rebuilding so repeated saves do not append the party twice.
                Heroes.Clear();
                for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                {
                    MapObject hero = AppData.Session.HeroRefs[i];
                    CheckpointHeroData heroData = new CheckpointHeroData { Id = hero.Id, IsDead = hero.IsDead, IsHidden = hero.IsHidden, Health = hero.Health };
                    for (int j = 0; j < hero.Items.Count; j++)
                    {
                        // Each equipped item keeps its object id, slot, index within the slot and
                        // stack count.
                        heroData.Items.Add(new CheckpointItemData { Id = hero.Items[j].Object.Id, Slot = hero.Items[j].Slot, SlotIndex = hero.Items[j].Index, Count = hero.Items[j].Stack });
                    }
                    Heroes.Add(heroData);
                }
            }

            // FileMode.Create replaces any earlier file with the same name.
            using (var writer = new BinaryWriter(new FileStream(SaveFileName, FileMode.Create)))
            {
                // Format number, read back and ignored by LoadFromDisk.
                writer.Write(1);
                // Null ids are written as empty strings, so after loading they come back empty,
                // not null.
                writer.Write(AdventureId ?? string.Empty);
                writer.Write(MapId ?? string.Empty);
                writer.Write(MapAreaId ?? string.Empty);
                writer.Write(Turn);
                writer.Write(MaxTurns);
                writer.Write(Gold);
                writer.Write(Score);
                writer.Write(IsInVillage);
                writer.Write(ProgressMeter);
                writer.Write(Heroes.Count);
                for (int i = 0; i < Heroes.Count; i++)
                {
                    writer.Write(Heroes[i].Id);
                    writer.Write(Heroes[i].IsDead);
                    writer.Write(Heroes[i].IsHidden);
                    writer.Write(Heroes[i].Health);
                    writer.Write(Heroes[i].Items.Count);
                    for (int j = 0; j < Heroes[i].Items.Count; j++)
                    {
                        writer.Write(Heroes[i].Items[j].Id);
                        // The slot is narrowed to one byte here and cast back from one byte on
                        // load, so slot values must fit 0 to 255.
                        writer.Write((byte)Heroes[i].Items[j].Slot);
                        writer.Write(Heroes[i].Items[j].SlotIndex);
                        writer.Write(Heroes[i].Items[j].Count);
                    }
                }
                WriteIds(writer, EncyclopediaDiscovered);
                WriteIds(writer, EncyclopediaRead);
                // Each public field whose name starts with "Tutorial" is written as a bool, so
                // every such field must be a bool. Adding, removing or renaming one changes the
                // file layout.
                foreach (var flag in TutorialFlags())
                {
                    writer.Write((bool)flag.GetValue(this));
                }
            }
        }

        /// <summary>
        /// Reads what SaveToDisk wrote and loads the adventure it names.
        /// </summary>
        public void LoadFromDisk()
        {
            using (var reader = new BinaryReader(new FileStream(SaveFileName, FileMode.Open)))
            {
                reader.ReadInt32();
                AdventureId = reader.ReadString();
                MapId = reader.ReadString();
                MapAreaId = reader.ReadString();
                Turn = reader.ReadInt32();
                MaxTurns = reader.ReadInt32();
                Gold = reader.ReadInt32();
                Score = reader.ReadInt32();
                IsInVillage = reader.ReadBoolean();
                ProgressMeter = reader.ReadSingle();
                // Cleared so loading into an object that already holds a party replaces it rather
                // than adding to it.
                Heroes.Clear();
                int heroCount = reader.ReadInt32();
                for (int i = 0; i < heroCount; i++)
                {
                    // Object initializer members run in textual order, which matches the write
                    // order: id, dead, hidden, health.
                    CheckpointHeroData hero = new CheckpointHeroData { Id = reader.ReadString(), IsDead = reader.ReadBoolean(), IsHidden = reader.ReadBoolean(), Health = reader.ReadInt32() };
                    int itemCount = reader.ReadInt32();
                    for (int j = 0; j < itemCount; j++)
                    {
                        hero.Items.Add(new CheckpointItemData { Id = reader.ReadString(), Slot = (EquipedSlot)reader.ReadByte(), SlotIndex = reader.ReadInt32(), Count = reader.ReadInt32() });
                    }
                    Heroes.Add(hero);
                }
                ReadIds(reader, EncyclopediaDiscovered);
                ReadIds(reader, EncyclopediaRead);
                foreach (var flag in TutorialFlags())
                {
                    flag.SetValue(this, reader.ReadBoolean());
                }
            }
            // The XML is loaded from packaged content under Content/Adventures, using the id just
            // read.
            AdventureXml = AppHelpers.LoadXmlFromPackagedContents("Content/Adventures/" + AdventureId);
        }

        /// <summary>
        /// Read and write both enumerate this same sequence, so flags are matched by position, not
        /// by name.
        /// </summary>
        static IEnumerable<FieldInfo> TutorialFlags()
        {
            foreach (FieldInfo field in typeof(CheckpointData).GetFields())
            {
                if (field.Name.StartsWith("Tutorial"))
                {
                    yield return field;
                }
            }
        }

        /// <summary>
        /// Writes an int32 count, then one byte per id; an empty list writes just a zero count.
        /// </summary>
        static void WriteIds(BinaryWriter writer, List<TutorialEncyclopediaId> ids)
        {
            writer.Write(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                writer.Write((byte)ids[i]);
            }
        }

        static void ReadIds(BinaryReader reader, List<TutorialEncyclopediaId> ids)
        {
            // Clears the list first so loaded ids replace existing ones instead of being appended
            // to them.
            ids.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ids.Add((TutorialEncyclopediaId)reader.ReadByte());
            }
        }
    }
}
