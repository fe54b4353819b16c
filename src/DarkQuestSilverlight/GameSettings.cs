/*
 * Keeps the player's options as a list of enabled ids and saves them to a small binary file under
 * Unity's persistent data folder. Enable and ToggleSetting never add an id that is already
 * present. SaveToDisk always writes format 2. LoadFromDisk can still read the older format 1,
 * which stores fixed booleans, and it rewrites the file when reading fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DarkQuestSilverlight
{
    public class GameSettings
    {
        List<GameSettingsOptionId> Flags = new List<GameSettingsOptionId>();

        public GameSettings()
        {

        }

        public void Enable(GameSettingsOptionId id)
        {
            if (Flags.Contains(id) == false)
                Flags.Add(id);
        }

        public bool IsEnabled(GameSettingsOptionId id)
        {
            if (Flags.Contains(id))
                return true;
            return false;
        }

        /// <summary>
        /// Removes the id if it is present and adds it otherwise, so two calls in a row restore the
        /// original state.
        /// </summary>
        public void ToggleSetting(GameSettingsOptionId id)
        {
            if (Flags.Contains(id))
                Flags.Remove(id);
            else
                Flags.Add(id);
        }

        private string GetSaveFilePath()
        {
            string path = "settings.bin";
            path = UnityEngine.Application.persistentDataPath + "/" + path;
            return path;
        }

        /// <summary>
        /// File layout: an int32 format number 2, then one byte holding the flag count, then one
        /// byte per flag id. FileMode.Create replaces any existing file.
        /// </summary>
        public void SaveToDisk()
        {
            using (var writer = new BinaryWriter(new FileStream(GetSaveFilePath(), FileMode.Create)))
            {
                writer.Write(2);
                writer.Write((byte)Flags.Count);
                for (int i = 0; i < Flags.Count; i++)
                {
                    writer.Write((byte)Flags[i]);
                }
            }
        }

        public void LoadFromDisk()
        {
            // Clearing first means a missing file or an unknown format number leaves no options
            // enabled from before the load.
            Flags.Clear();
            if (File.Exists(GetSaveFilePath()))
            {
                // Any failure while reading, such as a truncated file, ends up in the catch. The
                // catch writes a new format 2 file holding whatever flags were read before the
                // error.
                try
                {
                    using (var reader = new BinaryReader(new FileStream(GetSaveFilePath(), FileMode.Open)))
                    {
                        int format = reader.ReadInt32();
                        // version 1 is deprecated
                        if (format == 1)
                        {
                            // Format 1 stores five booleans in this fixed order, and each true
                            // value turns on one option id.
                            bool isSkipAnimations = reader.ReadBoolean();
                            bool isAutoSaveEnabled = reader.ReadBoolean();
                            bool isRollAnimationsSkippedEnabled = reader.ReadBoolean();
                            bool isComputerCheatModeEnabled = reader.ReadBoolean();
                            bool isModernInterfaceEnabled = reader.ReadBoolean();
                            if (isSkipAnimations)
                                Flags.Add(GameSettingsOptionId.SkipAnimations);
                            if (isAutoSaveEnabled)
                                Flags.Add(GameSettingsOptionId.Autosave);
                            if (isRollAnimationsSkippedEnabled)
                                Flags.Add(GameSettingsOptionId.SkipRollAnimations);
                            if (isComputerCheatModeEnabled)
                                Flags.Add(GameSettingsOptionId.ComputerCheat);
                            if (isModernInterfaceEnabled)
                                Flags.Add(GameSettingsOptionId.ModernInterface);
                        }
                        else if (format == 2)
                        {
                            // Reads the count byte, then that many id bytes, mirroring the layout
                            // SaveToDisk writes.
                            byte count = reader.ReadByte();
                            for (int i = 0; i < count; i++)
                            {
                                Flags.Add((GameSettingsOptionId)reader.ReadByte());
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // don't throw, just save out a new file
                    SaveToDisk();
                    return;
                }
            }
        }
    }
}
