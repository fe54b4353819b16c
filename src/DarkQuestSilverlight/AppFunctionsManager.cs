using System.Collections.Generic;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Static front of the custom functions in AppFunctions: each typed call packs its arguments
    /// into a Variables the way the custom function of the same name unpacks them, runs it on the
    /// one AppFunctions instance and hands its result on.
    /// </summary>
    public static class AppFunctionsManager
    {
        delegate void CustomFunction(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput);

        static AppFunctions Functions = new AppFunctions();
        static List<IComponentUpdate> ComponentUpdates = new List<IComponentUpdate>();

        static FunctionResultId Call(CustomFunction function, Variables variablesInput)
        {
            Variables variablesOutput;
            FunctionResultId resultOutput;
            function(variablesInput ?? Variables.Create(), FunctionResultId.Unknown, out variablesOutput, out resultOutput);
            return resultOutput;
        }

        /// <summary>
        /// Runs the in-game state machine, then every registered component update. The updates
        /// run from a copy of the list, so one may remove itself while they run.
        /// </summary>
        public static void Update(float elapsedTime, float elapsedTimeStart)
        {
            Functions.UpdateGameState(elapsedTime, elapsedTimeStart);
            IComponentUpdate[] updates = ComponentUpdates.ToArray();
            for (int i = 0; i < updates.Length; i++)
            {
                updates[i].Update(elapsedTime, elapsedTimeStart);
            }
        }

        public static void AddComponentUpdate(IComponentUpdate component)
        {
            ComponentUpdates.Add(component);
        }

        public static void RemoveComponentUpdate(IComponentUpdate component)
        {
            ComponentUpdates.Remove(component);
        }

        public static void LoadMainMenu()
        {
            Call(Functions.LoadMainMenu, null);
        }

        public static void LoadEditor()
        {
            Call(Functions.LoadEditor, null);
        }

        public static void LoadCutscene(CutsceneId id)
        {
            Call(Functions.LoadCutscene, new Variables { Byte1 = (byte)id });
        }

        /// <summary>
        /// The custom function reads no input: AppData.Checkpoint says what is loaded.
        /// </summary>
        public static void LoadGame(object mapObjects, object heroes, object options, bool isHost, bool isNewGame)
        {
            Call(Functions.LoadGame, null);
        }

        public static void LoadMultiplayerGame(object mapObjects, object heroes, object options, bool isHost, bool isNewGame)
        {
            Call(Functions.LoadMultiplayerGame, null);
        }

        public static void LeaveTavernAndStartAdventure()
        {
            Call(Functions.LeaveTavernAndStartAdventure, null);
        }

        public static void PerformActionOnTile(MapObject character, GridCell cell)
        {
            Call(Functions.PerformActionOnTile, new Variables { ObjectSlot1 = character, GridCellSlot1 = cell });
        }

        public static void TeleporterActivated(MapObject teleporter)
        {
            Call(Functions.TeleporterActivated, new Variables { ObjectSlot1 = teleporter });
        }

        public static void ComputeHeroVisibility(MapArea area)
        {
            Call(Functions.ComputeHeroVisibility, new Variables { ObjectSlot1 = area });
        }

        public static void EndofTurn()
        {
            Call(Functions.EndofTurn, null);
        }

        public static void MoveMonsterInMap(MapObject monster, List<GridCell> path)
        {
            Call(Functions.MoveMonsterInMap, new Variables { ObjectSlot1 = monster, ObjectSlot2 = path });
        }

        public static void CastSpell(MapObject caster, SpecialPowerComponent power, ItemHolder holder)
        {
            CastSpell(caster, power, holder, null);
        }

        /// <summary>
        /// The custom function reads the targets from ObjectSlot3 and the holder from ObjectSlot4.
        /// </summary>
        public static void CastSpell(MapObject caster, SpecialPowerComponent power, ItemHolder holder, GridCell[] targets)
        {
            Call(Functions.CastSpell, new Variables { ObjectSlot1 = caster, ObjectSlot2 = power, ObjectSlot3 = targets, ObjectSlot4 = holder });
        }

        public static void ContinueDialogue()
        {
            Call(Functions.ContinueDialogue, null);
        }

        public static void RollSkull()
        {
            Call(Functions.RollSkull, null);
        }

        public static void DiceRoll(int outcome)
        {
            Call(Functions.DiceRoll, new Variables { Int1 = outcome });
        }

        public static void StopInteracting(MapObject character)
        {
            Call(Functions.StopInteracting, new Variables { ObjectSlot1 = character });
        }

        public static void PurchaseItem(MapObject hero, GameObject item)
        {
            Call(Functions.PurchaseItem, new Variables { ObjectSlot1 = hero, ObjectSlot2 = item });
        }

        public static void SellItem(MapObject hero, ItemHolder item)
        {
            Call(Functions.SellItem, new Variables { ObjectSlot1 = hero, ObjectSlot2 = item });
        }
    }
}
