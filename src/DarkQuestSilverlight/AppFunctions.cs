/*
 * Carries out the game's script-callable actions and runs the per-frame in-game state machine, all
 * on shared static data in AppData: the session, its checkpoint, the templates and the monster
 * queue. Most public methods take a Variables bag, read their arguments from numbered slots such
 * as ObjectSlot1, Int1 or Byte1, and answer through out parameters that start as null and Unknown.
 * Many of them only set AppData.Session.State and a few session fields. UpdateGameState, called
 * once per frame, then times each state from the call that first saw it, animates, resolves
 * battles, walks paths, drives monster and companion turns and moves on to the next state. Fog of
 * war is rebuilt by ComputeHeroVisibility, reached through AppFunctionsManager after moves,
 * teleports and area loads, and it reuses three static scratch arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DarkQuestSilverlight.Controls;
using System.Windows.Controls;
using System.Collections;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// This file contains the implementation of all custom functions.
	/// </summary>
	public class AppFunctions
	{
        /// <summary>
        /// Per-tile scratch array for ComputeHeroVisibility, indexed row * Width + column. It
        /// records which hero first revealed each tile during one call. Being static, it is shared
        /// by every AppFunctions instance and reused from call to call. It is reallocated only when
        /// an area with a different tile count is processed.
        /// </summary>
        private static MapObject[] computeVisExploredBy;
        /// <summary>
        /// Per-tile flag set during one ComputeHeroVisibility call for a tile that was undiscovered
        /// before the call and is reached by a sight line in it. Only these tiles get the post-pass
        /// that wakes monsters, records encyclopedia entries and raises OnExplored.
        /// </summary>
        private static bool[] computeVisNewTilesVisible;
        /// <summary>
        /// Per-tile flag for ComputeHeroVisibility, true where a sight line must stop: cells
        /// covered by a sight-blocking object and cells whose tile list is empty. A blocked cell is
        /// itself still marked visible before the ray stops.
        /// </summary>
        private static bool[] computeVisTileSightStatus;

        /// <summary>
        /// Value of elapsedTimeStart at the first UpdateGameState call that saw the current state.
        /// Timed states subtract it from elapsedTimeStart to get seconds spent in that state, e.g.
        /// 0.25 s for RollSkullEventCompleted or 2.0 s for the Azkallor results.
        /// </summary>
        private float LastTimeStateChanged;
        /// <summary>
        /// Session state seen by the previous UpdateGameState call. Comparing it with the live
        /// state tells a branch whether this is its first call, so entry code such as resetting a
        /// banner or popping a monster runs once.
        /// </summary>
        private InGameStateId LastState;
        /// <summary>
        /// Seconds accumulated inside FinalBossDefeated. Each time it reaches 0.35 it is reset to 0
        /// and one more monster is killed, so the monsters fall one by one instead of in a single
        /// frame.
        /// </summary>
        private float StateTimerHelper;
        private int phase;

        public AppFunctions()
        {
        }

        /// <summary>
        /// Custom function 0:
        /// Variables to send:
        /// Variables to get:
        /// 	Byte:1:No description provided
        /// </summary>
        public void LoadMultiplayerGame(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 1:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadGame(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // A brand-new GameSession replaces any previous one, so all hero lists, teams and
            // counters below start empty and are filled in by this method.
            AppData.Session = new GameSession();
            // The mask keeps only the low 31 bits of the tick count, so the cast always yields a
            // non-negative int seed. This generator is the one used later for skull rolls,
            // crafting and dice.
            AppData.Session.Random = new Random((int)(DateTime.Now.Ticks & 0x7FFFFFFFL));
            App.Singleton.MainPage.UpdateSoundMusicOnOff();
            bool setDialogueAnimationTimer = true;

            // A checkpoint already present in AppData is resumed as it is. Without one, a fresh
            // checkpoint for the demo adventure is built and written to disk before any code below
            // reads it.
            if (AppData.Checkpoint != null)
            {
                setDialogueAnimationTimer = false;
            }
            else
            {
                AppData.Checkpoint = new CheckpointData();
                AppData.Checkpoint.SaveFileName = AppData.CheckpointNewSave;
                AppData.Checkpoint.AdventureId = "DemoAdventure.xml";

                //overwrite starting turns & max turns
                XmlData xmlAdventure = AppHelpers.LoadXmlFromPackagedContents("Content/Adventures/" + AppData.Checkpoint.AdventureId);
                if (xmlAdventure != null)
                {
                    string maxTurns = xmlAdventure.GetValue("MaxTurns");
                    if (maxTurns != null)
                    {
                        AppData.Session.MaxTurns = int.Parse(maxTurns);
                    }
                }
                
                //give starting items to barbarian
                MapObject barbarianRef = AppSupportFunctions.CreateHeroCharacter("Barbarian");
                // A new game's party is the Barbarian alone, and he gets one spellElixirLife
                // holder. CreateHolderPower is given the hero, so the holder is attached to him.
                AppSupportFunctions.CreateHolderPower("spellElixirLife", barbarianRef);

                AppData.Session.HeroRefs.Add(barbarianRef);

                // The starting map comes from the adventure's StartingMap value. An empty
                // MapAreaId makes the LoadCheckpoint branch of UpdateGameState use the map's first
                // area.
                AppData.Checkpoint.MapId = xmlAdventure.GetValue("StartingMap");
                AppData.Checkpoint.MapAreaId = string.Empty;
                AppData.Checkpoint.AdventureXml = xmlAdventure;
                AppData.Checkpoint.Turn = 0;
                AppData.Checkpoint.MaxTurns = AppData.Session.MaxTurns;
                // The new checkpoint is saved at once, so the save file exists before play starts.
                AppData.Checkpoint.SaveToDisk();
            }

            // A checkpoint marked IsInVillage rebuilds the party and opens the village cutscene.
            // Otherwise the session enters LoadCheckpoint, which UpdateGameState handles once the
            // black screen is fully opaque, and the dungeon music starts.
            if (AppData.Checkpoint.IsInVillage == true)
            {
                // Each saved hero is created again from its template by Id, and the saved death,
                // hidden and health values then overwrite the template values.
                for (int i = 0; i < AppData.Checkpoint.Heroes.Count; ++i)
                {
                    MapObject heroRef = AppSupportFunctions.CreateHeroCharacter(AppData.Checkpoint.Heroes[i].Id);
                    AppData.Session.HeroRefs.Add(heroRef);
                    heroRef.IsDead = AppData.Checkpoint.Heroes[i].IsDead;
                    heroRef.IsHidden = AppData.Checkpoint.Heroes[i].IsHidden;
                    heroRef.Health = AppData.Checkpoint.Heroes[i].Health;
                    // The template's own items are cleared first, so the hero ends up holding only
                    // the items the checkpoint lists.
                    heroRef.Items.Clear();
                    for (int j = 0; j < AppData.Checkpoint.Heroes[i].Items.Count; ++j)
                    {
                        // Each saved item is recreated and attached to the hero, then its slot
                        // kind, index within that slot and stack count are restored from the save.
                        ItemHolder itemHolder = AppSupportFunctions.CreateHolderPower(AppData.Checkpoint.Heroes[i].Items[j].Id, heroRef);
                        itemHolder.Index = AppData.Checkpoint.Heroes[i].Items[j].SlotIndex;
                        itemHolder.Stack = AppData.Checkpoint.Heroes[i].Items[j].Count;
                        itemHolder.Slot = AppData.Checkpoint.Heroes[i].Items[j].Slot;
                    }
                }

                // Gold and total score carry over from the checkpoint only on this village path.
                // The dungeon path restores them later, in the LoadCheckpoint branch of
                // UpdateGameState.
                AppData.Session.PartyGold = AppData.Checkpoint.Gold;
                AppData.Session.TotalScore = AppData.Checkpoint.Score;
                AppFunctionsManager.LoadCutscene(CutsceneId.Village);
            }
            else
            {
                AppData.State = AppState.Game;
                AppData.Session.State = InGameStateId.LoadCheckpoint;
                AppAudio.PlayMusicTrack(AmbientMusicId.RandomDungeonAmbient);
            }
            
            // One Team is built for each template of type Team, in template order, and its fields
            // are filled from that template's XML values.
            List<XmlData> xmlTeams = AppData.Templates.FindAllTypes("Team");
            AppData.Session.Teams = new Team[xmlTeams.Count];
            for (int i = 0; i < xmlTeams.Count; ++i)
            {
                AppData.Session.Teams[i] = new Team();
                AppData.Templates.SetTemplateValuesOnObject(AppData.Session.Teams[i], xmlTeams[i]);
            }

            // The leader is the first hero whose Id is Barbarian. If there is none, LeaderHeroRef
            // stays unset by this method.
            for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
            {
                if (AppData.Session.HeroRefs[i].Id == "Barbarian")
                {
                    AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[i];
                    break;
                }
            }
        }

        /// <summary>
        /// Custom function 2:
        /// Variables to send:
        /// Variables to get:
        /// 	Byte:1:No description provided
        /// </summary>
        public void TavernRest(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // ObjectSlot1 must hold the resting hero as a MapObject.
            MapObject heroRef = (MapObject)variablesInput.ObjectSlot1;
            // Health is set to the hero's Life attribute and Mana to its Mind attribute, so
            // resting fills both pools to the value those attributes give.
            heroRef.Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, heroRef);
            heroRef.Mana = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Mind, heroRef);
		}

		/// <summary>
		/// Custom function 3:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LeaveTavernAndStartAdventure(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 4:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadCutscene(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // Any conversation and the night/day effect still running from an earlier cutscene are
            // stopped before the new one is chosen.
            App.Singleton.MainPage.CutsceneControl.EndConversation();
            App.Singleton.MainPage.CutsceneControl.IsPlayingNightDayEffect = false;
            // Byte1 carries the CutsceneId to play.
            AppData.Cutscene = (CutsceneId)variablesInput.Byte1;
            App.Singleton.MainPage.TurntoWhite(1.0f);
            // Only the three listed cutscenes get extra setup. Every other id still becomes
            // AppData.Cutscene and switches the app to the Cutscene state.
            if (AppData.Cutscene == CutsceneId.Village)
            {
                // The village hides the bottom interface panel, has the old man greet the party
                // and switches to the town music.
                App.Singleton.MainPage.TurntoWhite(0.6f);
                App.Singleton.MainPage.CutsceneControl.BottomInterfacePanel.Visibility = Visibility.Collapsed;
                App.Singleton.MainPage.CutsceneControl.TalkOldMan("Welcome to our humble village my friends!", false);
                AppAudio.PlayMusicTrack(AmbientMusicId.Town);
            }
            else if (AppData.Cutscene == CutsceneId.AfterLongDayInDungeons)
            {
                // This cutscene only types one line of narration through the cutscene's text
                // typer.
                App.Singleton.MainPage.CutsceneControl.TextTyper.Start("After a long day in the dungeons, you return to the village to rest...");
            }
            else if(AppData.Cutscene == CutsceneId.GameCompleted)
            {
                App.Singleton.MainPage.TurntoWhite(0.5f);
                AppAudio.PlayMusicTrack(AmbientMusicId.Theme);
            }
            // The app state switches to Cutscene last, after the cutscene controls have been
            // prepared.
            AppData.State = AppState.Cutscene;
		}

		/// <summary>
		/// Custom function 5:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadEditor(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            AppData.State = AppState.Editor;
		}

		/// <summary>
		/// Custom function 6:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadMainMenu(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // The save slot menu is refreshed on entry, so it shows the current checkpoints.
            AppData.State = AppState.MainMenu;
            App.Singleton.MainPage.MainMenuControl.UpdateSlotMenu();
            AppAudio.PlayMusicTrack(AmbientMusicId.Theme);
        }

        /// <summary>
        /// Custom function 7:
        /// Variables to send:
        /// Variables to get:
        /// 	Byte:1:No description provided
        /// </summary>
        public void ReturnLastCheckpoint(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            // LoadCheckpoint is handled in UpdateGameState, and that branch waits for
            // BlackScreen.Opacity to be at least 1. Making the black screen visible and fully
            // opaque here lets the reload run on the next frame.
            AppData.State = AppState.Game;
            AppData.Session.State = InGameStateId.LoadCheckpoint;
            App.Singleton.MainPage.BlackScreen.Visibility = Visibility.Visible;
            App.Singleton.MainPage.BlackScreen.Opacity = 1.0f;
        }

		/// <summary>
		/// Custom function 8:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadSplash(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            AppData.State = AppState.Splash;
		}

		/// <summary>
		/// Custom function 9:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadMatchmaker(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 10:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void CreateMapObjectFromTemplate(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // StringSlot1 names the template, ObjectSlot2 is the MapArea and GridCellSlot1 the
            // cell. The created object is returned in ObjectSlot1 of a new Variables, with result
            // Succesfull.
            MapObject mapObject = AppSupportFunctions.CreateMapObjectFromTemplate(variablesInput.StringSlot1, (MapArea)variablesInput.ObjectSlot2, variablesInput.GridCellSlot1);
            variablesOutput = Variables.Create();
            variablesOutput.ObjectSlot1 = mapObject;
            resultOutput = FunctionResultId.Succesfull;
		}

		/// <summary>
		/// Custom function 11:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void DialogActivated(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            MapObject heroRef = (MapObject)variablesInput.ObjectSlot1;
            MapObject monsterRef = (MapObject)variablesInput.ObjectSlot2;
		}

		/// <summary>
		/// Custom function 12:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void InteractWithNpc(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            //script action params
            MapObject heroRef = (MapObject)variablesInput.ObjectSlot1;
            MapObject monsterRef = (MapObject)variablesInput.ObjectSlot2;
            NpcInteractionId interactionId = (NpcInteractionId)variablesInput.Byte1;

            // The hero shows a fixed floating line at its own position. The NPC and the
            // interaction id read above do not change it.
            App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("Stay awhile and listen!"), heroRef.Position);

        }

		/// <summary>
		/// Custom function 13:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void PrepareToPlay(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 14:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void CompleteCharacterTurn(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // The as-cast gives null when ObjectSlot1 holds no MapObject, and the method then does
            // nothing.
            MapObject character = variablesInput.ObjectSlot1 as MapObject;

            if (character == null)
            {
                return;
            }

            // Only the character whose turn it currently is can complete its turn. Requests for
            // anyone else are ignored.
            if (character != AppData.Session.HeroTurnRef)
            {
                return;
            }

            // Moves and actions are both zeroed before CharacterHasMadeHisMove is called, so that
            // call sees a character with nothing left to do.
            character.ActionsRemaining = 0;
			character.MovesRemaining = 0;
            AppSupportFunctions.CharacterHasMadeHisMove(character);
        }

		/// <summary>
		/// Custom function 15:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ClearTile(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            GridCell targetCell = variablesInput.GridCellSlot1;
            // ObjectSlot1 must be the MapArea that contains targetCell.
            MapArea currentArea = (MapArea)variablesInput.ObjectSlot1;
            
            //action
            List<MapObject> mapObjects = new List<MapObject>();
            // Matches are collected first and removed afterwards, so the list is not changed while
            // it is scanned. They leave the per-tile Tiles index too, as in DestroyMapObject.
            for (int i = 0; i < currentArea.MapObjects.Count; ++i)
            {
                // Only objects whose anchor Position equals the cell match. A multi-cell object
                // that covers the cell but is anchored elsewhere is left in place.
                if (currentArea.MapObjects[i].Position == targetCell)
                {
                    mapObjects.Add(currentArea.MapObjects[i]);
                }
            }
            for (int i = 0; i < mapObjects.Count; ++i)
            {
                if (currentArea.Tiles != null)
                {
                    // The per-tile index is updated only when the area has a Tiles array.
                    currentArea.Tiles[AppHelpers.GetSingleMapRelativeIndex(mapObjects[i])].Remove(mapObjects[i]);
                }
                currentArea.MapObjects.Remove(mapObjects[i]);
                // Clearing MapAreaRef marks each removed object as belonging to no area.
                mapObjects[i].MapAreaRef = null;
            }
		}

		/// <summary>
		/// Custom function 16:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void TransferHeroFromMapToAnother(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject characterRef = (MapObject)variablesInput.ObjectSlot1;
            // The destination area comes from ObjectSlot2, or from ObjectSlot1 of the chained
            // NextVariables when that slot is null.
            MapArea targetMap = (MapArea)variablesInput.ObjectSlot2;
            if (targetMap == null)
            {
                targetMap = (MapArea)variablesInput.NextVariables.ObjectSlot1;
            }

            //action
            characterRef.MapAreaRef.MapObjects.Remove(characterRef);
            characterRef.MapAreaRef = targetMap;
            targetMap.MapObjects.Add(characterRef);
            for (int i = 0; i < targetMap.MapObjects.Count; ++i)
            {
                // The character is placed on the first Stairs object in the target area whose
                // MapLink equals the target area's own Id. With no such stairs its Position stays
                // as it was in the old area.
                if (targetMap.MapObjects[i].Type == MapObjectType.Stairs && targetMap.MapObjects[i].MapLink == targetMap.Id)
                {
                    characterRef.Position = targetMap.MapObjects[i].Position;
                    characterRef.SetVisualPositionFromGridPosition();
                    break;
                }
            }
            // Fog of war is rebuilt for the destination area, so the arrival cell and what it can
            // see are revealed.
            AppFunctionsManager.ComputeHeroVisibility(targetMap);
		}

		/// <summary>
		/// Custom function 17:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void RollSkull(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            // A Custom intervention is resolved by the script that asked for it:
            // SkullRollCompleted is raised and the script reference is then cleared.
            if (AppData.Session.Azkallor.InterventionId == AzkallorInterventionId.Custom)
            {
                if (AppData.Session.Data.Script != null)
                {
                    AppData.Session.Data.Script.RaiseEvent(AdvancedScriptEventId.SkullRollCompleted);
                    AppData.Session.Data.Script = null;
                }
            }
            else
            {
                if (AppData.Session.Azkallor.IntervetionTable.Count > 0)
                {
                    // Otherwise one entry of the intervention table is picked with equal chance.
                    // Next(0, Count) yields 0 to Count - 1, and duplicate entries raise that
                    // outcome's chance. An empty table gives None.
                    AppData.Session.Azkallor.InterventionId = AppData.Session.Azkallor.IntervetionTable[AppData.Session.Random.Next(0, AppData.Session.Azkallor.IntervetionTable.Count)];
                }
                else
                {
                    AppData.Session.Azkallor.InterventionId = AzkallorInterventionId.None;
                }
            }

           
            // Next(1, 4) returns 1, 2 or 3, so GoldChange is 20, 30 or 40. It is rolled on every
            // call, and the LoseGold result later subtracts it.
            AppData.Session.Azkallor.GoldChange = ((AppData.Session.Random.Next(1, 4)) * 10)+10;
           
            // A roll that belongs to a pickup event goes to RollSkullEventCompleted. Any other
            // roll goes to the Azkallor results state, which UpdateGameState applies after 2
            // seconds.
            if (AppData.Session.State == InGameStateId.RollSkullEvent)
            {
                AppData.Session.State = InGameStateId.RollSkullEventCompleted;
            }
            else
            {
                AppData.Session.State = InGameStateId.AzkallorInterventionRollSkullProccessingResults;
            }
            AppAudio.PlaySfx(SoundId.SkullClick);
        }

		/// <summary>
		/// Custom function 24:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void DeactivateSkill(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

        /// <summary>
		/// Custom function 25:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void CraftItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;

            //find all items necessary for crafting
            List<ItemHolder> craftList = new List<ItemHolder>();
            // Every item in the Blacksmith slot is consumed, whatever its index or kind.
            for (int i = 0; i < character.Items.Count; ++i)
            {
                if (character.Items[i].Slot == EquipedSlot.Blacksmith)
                {
                    craftList.Add(character.Items[i]);
                }
            }

            // The new item needs a free inventory index from 0 to 5; without one nothing is
            // consumed.
            int freeIndex = 0;
            while (freeIndex < AppConstants.MaxInventoryItems && AppSupportFunctions.FindItem(character.Items, EquipedSlot.Inventory, freeIndex) != null)
            {
                ++freeIndex;
            }
            if (freeIndex == AppConstants.MaxInventoryItems)
            {
                return;
            }

            // The positive attribute values of all consumed items are added up into a pool.
            // Negative modifiers are ignored. Example: items with +2 and +3, -1 give a pool of 5.
            int itemBonusValue = 0;
            //remove items used for crafting from character inventory and calculate bonus for new item using the bonus of the disolved items
            for (int i = 0; i < craftList.Count; ++i)
            {
                // Each ingredient leaves the character's list here, after a free inventory index
                // was confirmed above.
                character.Items.Remove(craftList[i]);
                ItemComponent itemComponent = craftList[i].Object.GetComponent<ItemComponent>();
                for (int j = 0; j < itemComponent.Attributes.Length; ++j)
                {
                    ValueModifier modifier = itemComponent.Attributes[j];
                    if (modifier.Value > 0)
                    {
                        itemBonusValue += modifier.Value;
                    }
                }
            }

            //create item with properties based on the bonus
            Random random = AppData.Session.Random;
            GameObject gameObject = new GameObject();
            ItemComponent itemComponentNew = gameObject.AddComponent<ItemComponent>();
            // Durability is 20 to 49 and the ItemSlot value is 1 to 9, both upper bounds of Next
            // being exclusive. The slot's name becomes a provisional item name.
            itemComponentNew.Durability = random.Next(20, 50); //random durability
            itemComponentNew.Slot = (ItemSlot)random.Next(1, 10); //random item slot
            gameObject.Image = "../Content/Icons/gold.png"; //this will be overwritten
            itemComponentNew.Name = itemComponentNew.Slot.ToString();
            itemComponentNew.Id = "CraftedItem";

            // Next(1, 9) allows 1 to 8 bonus entries, and each one fills Attributes[i] in order.
            int bonusAssignments = random.Next(1, 9); //how many different bonus values this item will have

            int boostTotal = 0;
            int boostCount = 0;
            for (int i = 0; i < bonusAssignments; ++i)
            {
                // Each entry takes 1 to 5 points, capped at what is left in the pool. Example:
                // pool 7, rolls 5 then 4: first +5 leaving 2, then +2 leaving 0, loop ends with
                // boostTotal 7 and boostCount 2. An empty pool still writes one +0 entry.
                int newBonus = random.Next(1, 6);
                if (newBonus > itemBonusValue)
                {
                    newBonus = itemBonusValue;
                }
                itemBonusValue -= newBonus;
                boostTotal += newBonus;
                boostCount++;
                itemComponentNew.Attributes[i] = new ValueModifier(newBonus, ValueModifierId.Additive);

                if (itemBonusValue <= 0)
                {
                    break;
                }
            }

            itemComponentNew.Name = "Crafted Item +" + boostTotal.ToString();
            // Price grows with total and entry count together. In the example above it is 100 +
            // 100 * 7 * 2 = 1500, and an item with one +0 entry costs 100.
            itemComponentNew.Gold = 100 + 100 * boostTotal * boostCount;


            // The item goes to the first free inventory index from 0 to 5, which was found free
            // above.
            for (int i = 0; i < AppConstants.MaxInventoryItems; ++i)
            {
                // The index found here is the one checked at the start, because the ingredients
                // removed since then sat in the Blacksmith slot and not in the inventory.
                if (AppSupportFunctions.FindItem(character.Items, EquipedSlot.Inventory, i) == null)
                {
                    ItemHolder itemHolder = new ItemHolder(gameObject, EquipedSlot.Inventory, i);
                    character.Items.Add(itemHolder);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first free index from 0 to 4 in the slot of the item's type: Equipment,
        /// Determination or Willpower. It returns false, with slotIndex 0, for an item of no type
        /// or when all five are taken.
        /// </summary>
        public bool FindEmptySlotForEquipableItem(MapObject character, ItemComponent item, out int slotIndex)
        {
            slotIndex = 0;
            // Determination and Willpower items map to their own slots, and every other type maps
            // to Equipment. An item of type None is then refused by the check below.
            EquipedSlot slot = item.Type == ItemType.Determination ? EquipedSlot.Determination : item.Type == ItemType.Willpower ? EquipedSlot.Willpower : EquipedSlot.Equipment;
            if (item.Type != ItemType.None)
            {
                for (int i = 0; i < AppConstants.MaxEquipedItems; ++i)
                {
                    bool isOccupied = false;
                    // All held items are scanned, and an index counts as taken when any item sits
                    // in the chosen slot at that index. Example: Equipment items at indices 0 and
                    // 2 make the method return index 1.
                    for (int j = 0; j < character.Items.Count; ++j)
                    {
                        if (character.Items[j].Slot == slot && character.Items[j].Index == i)
                        {
                            isOccupied = true;
                        }
                    }
                    if (isOccupied == false)
                    {
                        slotIndex = i;
                        return true;
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// Custom function 29:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void UseBeltItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject characterRef = (MapObject)variablesInput.ObjectSlot1;
            // ObjectSlot2 is the held item to move out of the belt. A null holder leaves
            // everything unchanged.
            ItemHolder itemHolder = (ItemHolder)variablesInput.ObjectSlot2;

            if (itemHolder != null)
            {
                ItemComponent itemComponent = itemHolder.Object.GetComponent<ItemComponent>();

                //check for slot of the item in belt before using it. this value must be saved
                int slotIndex = 0;
                // The item moves only when its type's slot has a free index. Otherwise its slot
                // and index stay as they were.
                if (FindEmptySlotForEquipableItem(characterRef, itemComponent, out slotIndex))
                {
                    if (itemComponent.Type == ItemType.Equipment)
                    {
                        itemHolder.Slot = EquipedSlot.Equipment;
                    }
                    else if (itemComponent.Type == ItemType.Determination)
                    {
                        itemHolder.Slot = EquipedSlot.Determination;
                    }
                    else if (itemComponent.Type == ItemType.Willpower)
                    {
                        itemHolder.Slot = EquipedSlot.Willpower;
                    }
                    // The holder takes the free index found for its slot kind.
                    itemHolder.Index = slotIndex;
                }
            }
        }

		/// <summary>
		/// Custom function 31:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void DiscardEquipment(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
            ItemHolder itemHolder = (ItemHolder)variablesInput.ObjectSlot2;

            // Equipment items are deleted outright. Belt items are dropped on the map. Items in
            // any other slot are left untouched.
            if (itemHolder != null && itemHolder.Slot == EquipedSlot.Equipment)
            {
                character.Items.Remove(itemHolder);
            }
            else if (itemHolder != null && itemHolder.Slot == EquipedSlot.Belt)
            {
                GridCell pos = character.Position;

                // FindEmptyTileAroundPosition writes the chosen free cell into pos. When it
                // returns false the item stays with the character and a message is shown instead.
                if (AppSupportFunctions.FindEmptyTileAroundPosition(character.Position, character.MapAreaRef, ref pos))
                {
                    character.Items.Remove(itemHolder);
                    // The dropped item becomes a PowerDrop map object whose DropId records the
                    // item's object Id.
                    MapObject dropMapObject = AppSupportFunctions.CreateMapObjectFromTemplate("PowerDrop", character.MapAreaRef, pos);
                    dropMapObject.DropId = itemHolder.Object.Id;
                    // The drop takes its picture, display name, size, draw offset and optional
                    // render angle from the item's GameObject template, so it looks like the item.
                    // Without a template it keeps the PowerDrop template's look.
                    XmlData xmlSpell = AppData.Templates.FindTemplate("GameObject", itemHolder.Object.Id);
                    if (xmlSpell != null)
                    {
                        dropMapObject.Image = xmlSpell.GetValue("Image");
                        dropMapObject.DisplayName = xmlSpell.GetValue("DisplayName");
                        for (int i = 0; i < xmlSpell.Children.Count; ++i)
                        {
                            if (xmlSpell.Children[i].Type == "VisualComponent")
                            {
                                // Only the VisualComponent children of the template supply size
                                // and drawing data. RenderAngle is parsed only when present.
                                dropMapObject.Size = new GridCell(xmlSpell.Children[i].GetValue("Size"));
                                dropMapObject.DrawOffset = new Vector2(xmlSpell.Children[i].GetValue("DrawOffset"));
                                string renderAngle = xmlSpell.Children[i].GetValue("RenderAngle");
                                if (renderAngle != null)
                                {
                                    dropMapObject.RenderAngle = int.Parse(renderAngle);
                                }
                            }
                        }
                    }
                }
                else
                {
                    App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("There is no space to drop this!"), character.Position);
                }
            }
        }

		/// <summary>
		/// Custom function 32:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void CastSpell(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
            // ObjectSlot2 is the spell component, ObjectSlot3 the array of target cells and
            // ObjectSlot4 the holder the spell comes from.
            SpecialPowerComponent spell = (SpecialPowerComponent)variablesInput.ObjectSlot2;
            GridCell[] targets = (GridCell[])variablesInput.ObjectSlot3;
            ItemHolder holder = (ItemHolder)variablesInput.ObjectSlot4;

            // Casting needs both the ability to cast spells and at least one action left.
            // Otherwise the character only shows a refusal.
            if (AppSupportFunctions.IsAbleToCastSpells(character) && character.ActionsRemaining > 0)
            {
                // The last argument is the inverse of MustBeInRange, so spells that must be in
                // range are passed false here.
                AppSupportFunctions.CastSpell(character, targets, spell, holder, !spell.MustBeInRange);

                // The turn ends only if the cast used up the last action. A character with actions
                // left keeps playing.
                if (character.ActionsRemaining <= 0)
                {
                    AppSupportFunctions.CharacterHasMadeHisMove(character);
                }
            }
            else
            {
                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("Not right now!"), character.Position);
            }
        }


        /// <summary>
		/// Custom function 33:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void UseItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
        }

		/// <summary>
		/// Custom function 34:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ActivateSkill(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            //script action params
            MapObject character              =  (MapObject)variablesInput.ObjectSlot1;
            SpecialPowerComponent skill      = (SpecialPowerComponent)variablesInput.ObjectSlot2;
            GridCell[] targets               = (GridCell[])variablesInput.ObjectSlot3;
        }

		/// <summary>
		/// Custom function 36:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ManipulateInventoryItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
            // Int1 and Byte1 give the item's current index and slot, and Int2 and Byte2 the
            // destination index and slot.
            int itemIndex1      = variablesInput.Int1;
            int itemIndex2      = variablesInput.Int2;
            EquipedSlot slot1   = (EquipedSlot)variablesInput.Byte1;
            EquipedSlot slot2   = (EquipedSlot)variablesInput.Byte2;

            ItemHolder item1 = AppSupportFunctions.FindItem(character.Items, slot1, itemIndex1);
            ItemHolder item2 = AppSupportFunctions.FindItem(character.Items, slot2, itemIndex2);
            // item1 must exist at the source slot and index. item2 may be null, in which case the
            // destination is empty and the call is a plain move.
            ItemComponent component1 = item1.Object.GetComponent<ItemComponent>();
            ItemComponent component2 = item2 != null ? item2.Object.GetComponent<ItemComponent>() : null;

            // The destination slot is checked against item1's kind, and both hands need a OneHand
            // item; item1's slot is checked against item2's kind. A rejection leaves both items
            // untouched.
            if (slot2 == EquipedSlot.Head && component1.Slot != ItemSlot.Head)
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                return;
            }
            if (slot2 == EquipedSlot.Feet && component1.Slot != ItemSlot.Feet)
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                return;
            }
            if (slot2 == EquipedSlot.LeftFinger || slot2 == EquipedSlot.RightFinger)
            {
                if (component1.Slot != ItemSlot.Finger)
                {
                    resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                    return;
                }
            }
            if (slot2 == EquipedSlot.LeftHand || slot2 == EquipedSlot.RightHand)
            {
                if (component1.Slot != ItemSlot.OneHand)
                {
                    resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                    return;
                }
            }
            if (slot2 == EquipedSlot.Legs && component1.Slot != ItemSlot.Legs)
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                return;
            }
            if (slot2 == EquipedSlot.Neck && component1.Slot != ItemSlot.Neck)
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                return;
            }
            if (slot2 == EquipedSlot.Torso && component1.Slot != ItemSlot.Torso)
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                return;
            }
            // item2 goes to item1's slot. Each body slot, Head to RightFinger, takes one kind of
            // item, the kind of item1 that is there, so item2 must be of that kind too.
            if (component2 != null && slot1 >= EquipedSlot.Head && slot1 <= EquipedSlot.RightFinger && component2.Slot != component1.Slot)
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
                return;
            }
             
           

            // Both checks passed: item1 takes the destination and item2, if any, takes item1's old
            // place, so the two swap. Example: a helmet moved from Inventory 2 onto Head 0 that
            // holds another helmet ends at Head 0, and the old helmet at Inventory 2.
            item1.Slot = slot2;
            item1.Index = itemIndex2;

            if (item2 != null)
            {
                item2.Index = itemIndex1;
                item2.Slot  = slot1;
            }
        }

		/// <summary>
		/// Custom function 38:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ChangeMap(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
        }

		/// <summary>
		/// Custom function 39:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void CreateRandomMap(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            resultOutput = FunctionResultId.Succesfull;
            variablesOutput = null;
		}

		/// <summary>
		/// Custom function 40:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void BeginCharacterMovement(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            //script action params
            PathMovementData pmd = new PathMovementData();
            pmd.Unit = (MapObject)variablesInput.ObjectSlot1;
            pmd.Path = (List<GridCell>)variablesInput.ObjectSlot2;
		}

		/// <summary>
		/// Custom function 41:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ComputeMonsterAI(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 47:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void EndofTurn(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            // The end-of-turn request is honoured only while no other in-game state is running.
            if (AppData.Session.State == InGameStateId.None)
            {
                // In multiplayer only the hero whose turn it is gives up its remaining moves and
                // actions.
                if (AppData.Session.IsMultiplayer)
                {
                    if (AppData.Session.HeroTurnRef != null)
                    {
                        AppData.Session.HeroTurnRef.ActionsRemaining = 0;
                        AppData.Session.HeroTurnRef.MovesRemaining = 0;
                        AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.HeroTurnRef, 2, false);
                    }
                }
                else
                {
                    // Without autofollow every hero is emptied and handed to
                    // CharacterHasMadeHisMove. With autofollow only the leader is, with a
                    // different second argument.
                    if (!AppData.Settings.IsEnabled(GameSettingsOptionId.AutofollowEnabled))
                    {
                        for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
                        {
                            AppData.Session.HeroRefs[i].ActionsRemaining = 0;
                            AppData.Session.HeroRefs[i].MovesRemaining = 0;
                            AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.HeroRefs[i], 1, false);
                        }
                    }
                    else
                    {
                        if (AppData.Session.LeaderHeroRef != null)
                        {
                            AppData.Session.LeaderHeroRef.ActionsRemaining = 0;
                            AppData.Session.LeaderHeroRef.MovesRemaining = 0;
                            AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.LeaderHeroRef, 2, false);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Custom function 48:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ContinueDialogue(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            bool azkallorSpeaking = false;
			// A tick sound plays on every advance, including the recursive calls that skip absent
			// speakers.
			AppAudio.PlaySfx(SoundId.Tick);
			// The line just finished is cleared. Azkallor's text is reset when the speaker name is
			// null, empty or Azkallor; otherwise the speaker is looked up across the whole map and
			// its bubble emptied.
			string mapObjectName = AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName;
            if (mapObjectName == null || mapObjectName == string.Empty || mapObjectName == "Azkallor")
            {
                azkallorSpeaking = true;
                AppData.Session.Azkallor.Speech(null);
            }
            else
            {
                // The lookup result is kept as LastSpeaker, which SkipDialogue handling in
                // UpdateGameState uses to clear the bubble.
                AppData.Session.Data.LastSpeaker = AppHelpers.FindGlobalMapObjectWithName(AppData.Session.Map, mapObjectName);
                if (AppData.Session.Data.LastSpeaker != null)
                {
                    AppData.Session.Data.LastSpeaker.DialogueText = null;
                }
            }

            AppData.Session.Data.DialogueSpeechIndex++;
            // Past the last speech the dialogue closes: the state returns to None and the next
            // player is chosen.
            if (AppData.Session.Data.DialogueSpeechIndex >= AppData.Session.Data.DialogueSpeeches.Count)
            {
                AppData.Session.State = InGameStateId.None;
                AppSupportFunctions.FindOutWhosPlayingNextAfterDialogue();
                if (AppData.Session.Data.Script != null)
                {
                    // The script reference is cleared before OnEndDialogue is raised, so a handler
                    // that starts a new dialogue can store its own script without it being wiped.
                    ScriptComponent script = AppData.Session.Data.Script;
                    AppData.Session.Data.Script = null;
                    script.RaiseEvent(AdvancedScriptEventId.OnEndDialogue);
                }
            }
            else
            {
                // The next line is typed when its speaker is Azkallor or an unnamed narrator, or a
                // living map object, which also gets the camera centred on it.
                mapObjectName =  AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName;
                MapObject mapObject = AppHelpers.FindGlobalMapObjectWithName(AppData.Session.Map, AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName);
                if (mapObjectName == null || mapObjectName == string.Empty || mapObjectName == "Azkallor")
                {
                    AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text);
                }
                else if (mapObject != null &&  !mapObject.IsDead)
                {
                    mapObject.DialogueCompleted = false;
                    App.Singleton.MainPage.GameControl.MapControl.CenterToObject(mapObject.Position, CenterAnimationId.Default);
                    AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text);
                }
                else
                {
                    // A line whose speaker is missing or dead is skipped by calling this method
                    // again, which advances the index once more. The recursion stops at the first
                    // speakable line or the end of the list.
                    ContinueDialogue(variablesInput, resultInput, out variablesOutput, out resultOutput);
                }
            }
        }

		/// <summary>
		/// Custom function 51:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void PlayerLeftGame(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            // Byte1 is the index in HeroRefs of the hero whose player left.
            byte index = variablesInput.Byte1;

            // A hero already dead, out of the dungeon or hidden is left alone.
            if (AppData.Session.HeroRefs[index].IsDead ||
                   AppData.Session.HeroRefs[index].IsExitedDungeon||
                   AppData.Session.HeroRefs[index].IsHidden)
            {
                return;
            }

            // The hero is killed. If the turn was theirs, the turn is also ended, so play does not
            // wait on a player who is gone.
            AppSupportFunctions.KillCharacter(AppData.Session.HeroRefs[index]);
            if (AppData.Session.HeroTurnRef == AppData.Session.HeroRefs[index])
            {
                AppData.Session.HeroTurnRef.ActionsRemaining = 0;
                AppData.Session.HeroTurnRef.MovesRemaining = 0;
                AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.HeroTurnRef, 1, false);
            }
        }

		/// <summary>
		/// Custom function 52:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void PlayerTurnCompleted(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
            // ObjectSlot1 must hold the character whose turn is reported finished.
            AppSupportFunctions.CharacterHasMadeHisMove(character);
		}

		/// <summary>
		/// Custom function 54:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void MoveCharacterInMap(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 55:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void MoveMonsterInMap(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 59:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void GainPartyExperience(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            int experienceAmount = variablesInput.Int1;
		}

		/// <summary>
		/// Custom function 60:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void DiceRoll(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            // The roll is marked finished and the rolling hero is charged an action point before
            // the outcome is applied.
            AppData.DiceRoller.IsRolling = false;
            AppSupportFunctions.ReduceActionPoint(AppData.DiceRoller.Hero);
            
            DiceRollId id = AppData.DiceRoller.RollId;
            switch(id)
            {
                case DiceRollId.Jumb:
                    // For the Jumb roll, Int1 holds the outcome code: 0 moves the hero onto
                    // PointOfInterest and updates the sprite, 1 calls ReceiveDamage with
                    // DamageType.Lethal and an amount of 0, and 2 changes nothing. Other roll ids
                    // have no case here.
                    if (variablesInput.Int1 == 0)
                    {
                        AppData.DiceRoller.Hero.Position = AppData.DiceRoller.PointOfInterest;
                        AppData.DiceRoller.Hero.SetVisualPositionFromGridPosition();
                    }
                    else if (variablesInput.Int1 == 1)
                    {
                        AppSupportFunctions.ReceiveDamage(null, AppData.DiceRoller.Hero, 0, DamageType.Lethal);
                    }
                    else if (variablesInput.Int1 == 2)
                    {
                        //nothing
                    }
                    break;
            }
            
		}

		/// <summary>
		/// Custom function 61:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ConnectOnline(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
		}

		/// <summary>
		/// Custom function 62:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ChangeCharacter(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
		}

		/// <summary>
		/// Custom function 63:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void StopInteracting(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;

			// Clearing InteractableObject ends the character's current interaction.
			character.InteractableObject = null;
		}

		/// <summary>
		/// Custom function 64:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void PerformActionOnTile(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
            // character carries out this click on target. The interaction type
            // decides which branch runs, and only the first matching branch does anything.
            GridCell target      = variablesInput.GridCellSlot1;
            MapObject character  = (MapObject)variablesInput.ObjectSlot1;
            // Byte1 is read into setMyIndex but the branches below do not consult it.
            byte    setMyIndex  = variablesInput.Byte1;

            // The clicked tiles get a scale signal before any branch runs, so every click gives
            // feedback.
            App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles(target, character);
			// A player click marks the hero as not AI-controlled. BeginCompanions sets this flag
			// to true when it moves a hero itself.
			AppData.Session.Data.IsHeroAIControlled = false;

			//found action type
			MapObject destinationObject = null;
            // destinationObject is filled in by the interaction lookup. The ChangeCharacter branch
            // relies on it being the hero to select.
            TileInteractionId interaction = AppSupportFunctions.DetermineInteractionTypeWithTile(character, target, ref destinationObject);
            // disarmTrapHolder is the character's spellDisarmTrap item, if it has one. Whether it
            // is present decides if DisarmTrap can run or only produces a complaint.
            ItemHolder disarmTrapHolder = null;
            // Only the first held item with Id spellDisarmTrap is kept, and it is the spell later
            // cast on the trap.
            for (int i = 0; i < character.Items.Count; ++i)
            {
                if (character.Items[i].Object.Id == "spellDisarmTrap")
                {
                    disarmTrapHolder = character.Items[i];
                    break;
                }
            }

            // A character with Attack 0 clicking a tile that holds an enemy only speaks a refusal
            // chosen by its Id. This test comes before the interaction type, so such a click never
            // reaches the Attack branch.
            if (character.Attack == 0 && AppSupportFunctions.TileHasEnemyUnit(character, target))
            {
                if (character.Id == "Wizard")
                {
                    ScriptComponent.CharacterTalk(character, "You should use my spells instead!");
                }
                else if (character.Id == "DwarfHero")
                {
                    ScriptComponent.CharacterTalk(character, "Call somebody else for that, will ya?");
                }
                else
                {
                    App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("I can't attack", character.Position);
                }
            }
            else if (interaction == TileInteractionId.ChangeCharacter)
            {
                // Selecting another hero resets the wrong-hero counter and makes that hero both
                // the turn owner and the active object. Wizard and DwarfHero selections also set
                // tutorial flags on the checkpoint when one exists.
                AppData.Session.WrongHeroTryToActCounter = 0;
                AppData.Session.HeroTurnRef = destinationObject;
                AppData.Session.Data.ActiveMapObject = destinationObject;
                if (destinationObject.Id == "Wizard" && AppData.Checkpoint != null)
                {
                    AppData.Checkpoint.TutorialHasSelectedWizard = true;
                }
                if (destinationObject.Id == "DwarfHero" && AppData.Checkpoint != null)
                {
                    AppData.Checkpoint.TutorialHasSelectedThief = true;
                }
            }
            else if (interaction == TileInteractionId.ActivateTeleporter)
            {
                // The teleporter is used, fog is rebuilt for the character's area, and then an
                // action point is charged and the move ends. Score gains 15 only when the acting
                // character is not the leader.
                AppSupportFunctions.PerformActionOnTile(character, target, destinationObject, interaction);
                AppFunctionsManager.ComputeHeroVisibility(character.MapAreaRef);
                AppSupportFunctions.ReduceActionPoint(character);
                AppSupportFunctions.CharacterHasMadeHisMove(character);
                if (AppData.Session.LeaderHeroRef != character)
                {
                    AppData.Session.Score += 15;
                }
            }
            else if (interaction == TileInteractionId.ReturnVillage  ||
                    interaction == TileInteractionId.Pickup          ||
                    interaction == TileInteractionId.OpenDoor        ||
                    interaction == TileInteractionId.Search          ||
                    interaction == TileInteractionId.OpenChest       ||
                    interaction == TileInteractionId.ActivatePickup  ||
                    interaction == TileInteractionId.BreakTreasure   ||
                    interaction == TileInteractionId.InteractWithInventory)
            {
                // These object interactions are carried out and fog is rebuilt, but no action
                // point is charged and the turn is not ended here.
                AppSupportFunctions.PerformActionOnTile(character, target, destinationObject, interaction);
                AppFunctionsManager.ComputeHeroVisibility(character.MapAreaRef);
                if (AppData.Session.LeaderHeroRef != character)
                {
                    AppData.Session.Score += 15;
                }
            }
	        else if(interaction == TileInteractionId.Attack)
            {
                // With no action left the attack is refused, the wrong-hero counter grows, and one
                // of four lines is chosen by Next(0, 4), which yields 0 to 3.
                if (character.ActionsRemaining <= 0)
                {
                    AppData.Session.WrongHeroTryToActCounter++;
                    int random = AppData.Session.Random.Next(0, 4);
                    if (random == 0)
                    {
                        ScriptComponent.CharacterTalk(character, "I am done for this turn!");
                    }
                    else if (random == 1)
                    {
                        ScriptComponent.CharacterTalk(character, "I can do only 1 action per turn!");
                    }
                    else if (random == 2)
                    {
                        ScriptComponent.CharacterTalk(character, "I used my action for this turn!");
                    }
                    else if (random == 3)
                    {
                        ScriptComponent.CharacterTalk(character, "Choose another character to play!");
                    }
                }
                else
                {
                    // An attack with an action left is passed to PerformActionOnTile, which
                    // receives the enemy found by the interaction lookup.
                    AppSupportFunctions.PerformActionOnTile(character, target, destinationObject, interaction);
                    if (AppData.Session.LeaderHeroRef != character)
                    {
                        AppData.Session.Score += 15;
                    }
                }
            }
			else if(!(character.Position == target && interaction == TileInteractionId.DoNothing)) //not cast healing spell
			{
                // A DisarmTrap click without the spellDisarmTrap item gives one of three refusals,
                // Next(0, 3) returning 0 to 2.
                if (interaction == TileInteractionId.DisarmTrap && disarmTrapHolder == null)
                {
                    int random = AppData.Session.Random.Next(0, 3);
                    if (random == 0)
                    {
                        ScriptComponent.CharacterTalk(character, "I can't disarm traps!");
                    }
                    else if (random == 1)
                    {
                        ScriptComponent.CharacterTalk(character, "I don't have the skills for that!");
                    }
                    else if (random == 2)
                    {
                        ScriptComponent.CharacterTalk(character, "I don't know anything about disarming traps!");
                    }
                }
                else if (interaction == TileInteractionId.DisarmTrap)
                {
                    // Disarming casts the held spell on the clicked cell only. The last argument
                    // is true, the same value CastSpell receives for spells that need not be in
                    // range.
                    AppSupportFunctions.CastSpell(character, new GridCell[]{target}, disarmTrapHolder.Object.GetComponent<SpecialPowerComponent>(), disarmTrapHolder, true);
                    if (AppData.Session.LeaderHeroRef != character)
                    {
                        AppData.Session.Score += 15;
                    }
                }
				//move action 
				//then destination tile action for aligned tiles
				else if(AppSupportFunctions.IsAbleToMove(character))	
				{
					//if desination tile is set and on same tle perform action on tile if it is not cast healing spell
					if(character.Position == target)
					{
						// A click on the character's own cell, when it is not a healing cast, does
						// nothing further.
						return;
					}
					else
					{
						// A character with no actions and no moves left gets one of four refusals.
						// This branch draws from AppHelpers.Random, not from the session
						// generator.
						if(character.ActionsRemaining <= 0 && character.MovesRemaining <= 0)
						{
							AppData.Session.WrongHeroTryToActCounter++;
							int random = AppHelpers.Random.Next(0, 4);
							if (random == 0)
							{
								ScriptComponent.CharacterTalk(character, "I am done for this turn!");
							}
							else if (random == 1)
							{
								ScriptComponent.CharacterTalk(character, "I can do only 1 action per turn!");
							}
							else if (random == 2)
							{
								ScriptComponent.CharacterTalk(character, "I used my action for this turn!");
							}
							else if (random == 3)
							{
								ScriptComponent.CharacterTalk(character, "Choose another character to play!");
							}
						}
						else
						{
							//walkin in obstacle? no i cant
							List<MapObject> tilesInArea = AppSupportFunctions.TilesAt(target, character.MapAreaRef);
							if (tilesInArea == null || (tilesInArea.Count == 0 && AppSupportFunctions.AreCellsWithinMaxRange(target, character.Position, 1, false)))
							{
								App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("You can't walk there!"), character.Position);
							}
							else
							{
                                // Score gains 15 for any accepted move by a non-leader, before the
                                // path search, so the score rises even if no path is then found.
                                if (AppData.Session.LeaderHeroRef != character)
                                {
                                    AppData.Session.Score += 15;
                                }
                                //find path
                                MapObject enemyOnTarget = AppSupportFunctions.FindEnemyInTile(character, target);
                                List<GridCell> cellList = new List<GridCell>();
								if(enemyOnTarget != null)
								{
									if(!AppSupportFunctions.IsTilePathBlocked(character.MapAreaRef, target + new GridCell(-1, 0) ))
									{
										cellList.Add(target + new GridCell(-1, 0));
									}

									if(!AppSupportFunctions.IsTilePathBlocked(character.MapAreaRef, target + new GridCell(1, 0) ))
									{
										cellList.Add(target + new GridCell(1, 0));
									}

									if(!AppSupportFunctions.IsTilePathBlocked(character.MapAreaRef, target + new GridCell(0, 1) ))
									{
										cellList.Add(target + new GridCell(0, 1));
									}

									if(!AppSupportFunctions.IsTilePathBlocked(character.MapAreaRef, target + new GridCell(0, -1) ))
									{
										cellList.Add(target + new GridCell(0, -1));
									}
								}
								else
								{
									cellList.Add(target);
								}

								List<GridCell> cellListClosest = new List<GridCell>();
								// The candidates are reordered by distance to the character,
								// nearest first, by repeatedly taking the closest one. Ties keep
								// the earlier entry. Example: character at (5,5), enemy at (8,5):
								// (7,5) at 2, then (8,6) and (8,4) at about 3.16, then (9,5) at 4.
								while(cellList.Count > 0)
								{
									float distance = float.MaxValue;
									GridCell closestGridCell = new GridCell(0, 0);
									for(int i = 0; i < cellList.Count; ++i)
									{
										float distanceNew = GridCell.Distance(cellList[i], character.Position);
										if(distanceNew < distance)
										{
											closestGridCell = cellList[i];
											distance = distanceNew;
										}
									}
									cellList.Remove(closestGridCell);
									cellListClosest.Add(closestGridCell);
								}
								//in case the destination is not an enemt we will add it at the end
								//if there is a trail left then put the enemy unit at the end of it for aligning the hero movement
								//with the monster
								cellListClosest.Add(target);

								// The first candidate, in nearest-first order, that A* can reach
								// ends the search. The target itself is tried last, after all
								// neighbours.
								bool foundPath = false;
								List<PathFinderNode> pathNodes = null;
								//find any path to cells first
								for(int i = 0; i < cellListClosest.Count; ++i)
								{
									FunctionResultId aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(character.MapAreaRef,
											character, cellListClosest[i], character.Position, false, 
                                            character.MovesRemaining, false, true, ref pathNodes, false);
									if(aStarResult == FunctionResultId.Succesfull)
									{
                                        foundPath = true;
										break;
									}
								}

                                //if no path found try aligning to target and get a path to a cell near target
                                if (foundPath == false)
                                {
                                    // With no reachable candidate, A* is run again with a
                                    // different flag set, and its result counts only if the first
                                    // step, node 1 in map coordinates, is not blocked for this
                                    // character.
                                    FunctionResultId aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(character.MapAreaRef,
                                               character, target, character.Position, false, character.MovesRemaining,
                                               true, ref pathNodes, false);

                                    GridCell pathEnd = new GridCell(0, 0);
                                    if (aStarResult == FunctionResultId.Succesfull)
                                    {
                                        // Path nodes are relative to the area, so the area's X and
                                        // Y are added to get map coordinates.
                                        pathEnd = new GridCell(character.MapAreaRef.X + pathNodes[1].X, character.MapAreaRef.Y + pathNodes[1].Y);
                                    }
                                    if (aStarResult == FunctionResultId.Succesfull && !AppSupportFunctions.IsTilePathBlocked(character.MapAreaRef, pathEnd, false, true, character))
                                    {
                                        foundPath = true;
                                    }
                                }

                                //but if none found - allow aligning with the target
                                if(foundPath == false)
								{
									List<MapObject> tiles = AppSupportFunctions.TilesAt(target, character.MapAreaRef);
									if(tiles != null)
									{
										for(int i = 0; i < tiles.Count; ++i)
										{
                                            // As a last resort, each cell covered by a multi-cell
                                            // object on the target is tried as a goal in row
                                            // order. The first reachable cell replaces target.
                                            // Example: a 2x2 object at (4,4) tries (4,4), (5,4),
                                            // (4,5), (5,5).
                                            if (tiles[i].Size.X > 1 || tiles[i].Size.Y > 1)
                                            {
                                                for (int y = 0; y < tiles[i].Size.Y; ++y)
                                                {
                                                    for (int x = 0; x < tiles[i].Size.X; ++x)
                                                    {
                                                        FunctionResultId aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(character.MapAreaRef,
                                                            character, tiles[i].Position + new GridCell(x, y), character.Position, false,
                                                            character.MovesRemaining, false, true, ref pathNodes, false);
                                                        if (aStarResult == FunctionResultId.Succesfull)
                                                        {
                                                            target = tiles[i].Position + new GridCell(x, y);
                                                            foundPath = true;
                                                            break;
                                                        }
                                                    }
                                                    if (foundPath)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            if (foundPath)
                                            {
                                                break;
                                            }
                                        }
									}
								}
								if(foundPath)
								{
                                    // pathEnd is the map cell of the last node, where the found
                                    // path ends.
                                    GridCell pathEnd = new GridCell(pathNodes[pathNodes.Count - 1].X + character.MapAreaRef.X, pathNodes[pathNodes.Count - 1].Y + character.MapAreaRef.Y);

                                     //additional check - found good path, but is more moves than needed, can we avoid unnecessary additional move?
                                     if (pathNodes.Count - 1 > character.MovesRemaining)
                                     {
                                         List<PathFinderNode> pathNodesNew = new List<PathFinderNode>();
                                         FunctionResultId aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(character.MapAreaRef,
                                                         character, target, character.Position, false, character.MovesRemaining,
                                                         true, true, ref pathNodesNew, false);

                                         if (aStarResult == FunctionResultId.Succesfull)
                                         {
                                             GridCell pathEndNew = new GridCell(pathNodesNew[pathNodesNew.Count - 1].X + character.MapAreaRef.X, pathNodesNew[pathNodesNew.Count - 1].Y + character.MapAreaRef.Y);
                                             float distOldToTarget = GridCell.Distance(pathEnd, target);
                                             float distNewToTarget = GridCell.Distance(pathEndNew, target);

                                             //accept offset path from target only if the final result would be a move shorter than a move
                                             if (pathNodesNew.Count < character.MovesRemaining || distNewToTarget < distOldToTarget)
                                             {
                                                 pathNodes = pathNodesNew;
                                             }
                                         }

                                     }

                                    //convert path finders to dark quest path
                                    List<GridCell> path = new List<GridCell>(pathNodes.Count);
									// Node 0 is skipped, so the walk list holds only the cells to
									// step onto, in map coordinates.
									for(int i = 1; i < pathNodes.Count; ++i)
									{
                                        path.Add(new GridCell(pathNodes[i].X + character.MapAreaRef.X, pathNodes[i].Y + character.MapAreaRef.Y));
									}
									// The clicked target is appended when the path stops short of
									// it, so the last waypoint is always the clicked cell.
									// MoveHero reads that last waypoint to decide the final
									// interaction.
									if(path[path.Count-1] != target)
									{
										path.Add(target);
									}

									// LastPathHeroMoved keeps the start cell followed by every
									// waypoint.
									AppData.Session.Data.LastPathHeroMoved.Clear();
									AppData.Session.Data.LastPathHeroMoved.Add(new GridCell(character.MapAreaRef.X + pathNodes[0].X, character.MapAreaRef.Y + pathNodes[0].Y));
									AppData.Session.Data.LastPathHeroMoved.AddRange(path);
									// MoveHero in UpdateGameState then walks
									// ActiveMapObjectMovementPath from waypoint 0, one cell per
									// animation.
									AppData.Session.State                        = InGameStateId.MoveHero;
									AppData.Session.Data.ActiveMapObjectMovementPath = path;
									AppData.Session.Data.MovementWaypointIndex = 0;

                                    if (AppData.Checkpoint != null)
                                    {
                                        AppData.Checkpoint.TutorialHasUsedMoveFirsTime = true;
                                    }
                                    
                                    // The group-movement list is emptied, so this single-hero move
                                    // is not mixed with a group move.
                                    AppData.Session.Data.HeroesMovingThisTurn.Clear();
                                }
                                else
								{
									ScriptComponent.CharacterTalk(character, "Can't move there, my path is blocked!");
								}
							}
						}
					}
				}
			}
        }
        
		/// <summary>
		/// Custom function 66:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void LoadTemplates(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown; //TemplateMonster has error checking
			Stream templateStream = null;
			Stream templateStream2 = null;
			TemplateMonster templates = new TemplateMonster();
            // Each template stream is loaded only when it is non-null, and is closed after
            // loading.
            if (templateStream != null)
			{
				templates.Load(templateStream);
				templateStream.Close();
			}
			if (templateStream2 != null)
			{
				templates.Load(templateStream2);
				templateStream2.Close();
			}

            // AppData.Templates is replaced by the newly built TemplateMonster whether or not any
            // stream was loaded.
            AppData.Templates = templates;
		}

		/// <summary>
		/// Custom function 70:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void ComputeHeroVisibility(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput	= null;
            resultOutput	= FunctionResultId.Unknown;
			// ObjectSlot1 must be the MapArea whose fog is recomputed. Its Tiles, TilesVisible and
			// TilesDiscovered arrays all use the index row * Width + column.
			MapArea mapArea = (MapArea)variablesInput.ObjectSlot1;

            // With fog disabled on the area's map, no tile is marked and no OnExplored event is
            // raised.
            if (mapArea.MapRef.FogofWarDisabled)
            {
                return;
            }

            // Vision comes only from Character objects in teams HeroesA to HeroesD; characters of
            // any other team give no sight. The list heroes holds all of them.
            List<MapObject> heroesA = AppHelpers.FindMapbojectInTeamAndType(mapArea, "HeroesA", MapObjectType.Character);
            List<MapObject> heroesB = AppHelpers.FindMapbojectInTeamAndType(mapArea, "HeroesB", MapObjectType.Character);
            List<MapObject> heroesC = AppHelpers.FindMapbojectInTeamAndType(mapArea, "HeroesC", MapObjectType.Character);
            List<MapObject> heroesD = AppHelpers.FindMapbojectInTeamAndType(mapArea, "HeroesD", MapObjectType.Character);

            List<MapObject> heroes = new List<MapObject>();
            heroes.AddRange(heroesA);
            heroes.AddRange(heroesB);
            heroes.AddRange(heroesC);
            heroes.AddRange(heroesD);

            // The scratch arrays are resized only when the area has a different tile count from
            // the previous call. All three are cleared on every call, so nothing carries over
            // between calls.
            if (computeVisExploredBy == null || computeVisExploredBy.Length != mapArea.Tiles.Length)
            {
                computeVisExploredBy = new MapObject[mapArea.Tiles.Length];
                computeVisNewTilesVisible = new bool[mapArea.Tiles.Length];
                computeVisTileSightStatus = new bool[mapArea.Tiles.Length];
            }
            Array.Clear(computeVisExploredBy, 0, computeVisExploredBy.Length);
            Array.Clear(computeVisNewTilesVisible, 0, computeVisNewTilesVisible.Length);
            Array.Clear(computeVisTileSightStatus, 0, computeVisTileSightStatus.Length);
            // Each cell of a sight-blocking object's Size rectangle is marked as blocked. Example:
            // a 2 x 1 blocker at relative (3,4) marks (3,4) and (4,4).
            for(int i = 0; i < mapArea.MapObjects.Count; ++i)
            {
                MapObject mapObject = mapArea.MapObjects[i];
		        for(int y=0; y < mapObject.Size.Y; ++ y)
		        {
			        for(int x=0; x < mapObject.Size.X; ++ x)
			        {
    			        if(AppSupportFunctions.IsSightBlocker(mapObject) == true)
                        {
			                computeVisTileSightStatus[AppHelpers.GetSingleMapRelativeIndex(mapObject.Position + new GridCell(x,y), mapArea)] = true;
                        }
                    }
                }        
            }
                
            //make edges sight blockers
            for(int i = 0; i < mapArea.Tiles.Length; ++i)
            {
                // A tile with no objects at all also blocks sight, as the edge rule above it says.
                if(mapArea.Tiles[i].Count == 0)
                {
                    computeVisTileSightStatus[i] = true;
                }
            }

            //from all heroes, try to deduce what is visible
            for(int i = 0; i < heroes.Count; ++i)
            {
		        // The hero's own cell is marked discovered and visible directly, because the line
		        // walk below starts one step away from the hero.
		        GridCell rPos = AppHelpers.GetRelativePosition(heroes[i]);
		        // This method only ever sets TilesDiscovered and TilesVisible entries to true.
		        mapArea.TilesDiscovered[rPos.Y * mapArea.Width + rPos.X] = true;
		        mapArea.TilesVisible[rPos.Y * mapArea.Width + rPos.X] = true;

                // Every cell of the area is tested as a line end. Cells farther than 8.0 in
                // straight-line distance are skipped. Example: an offset of (6,5) is about 7.81
                // and kept, while (6,6) is about 8.49 and skipped.
                for(int y=0; y < mapArea.Height; ++ y)
                { 
                    for(int x=0; x < mapArea.Width; ++ x)
                    { 
				        GridCell p1 = rPos;
				        GridCell p2 = new GridCell(x, y);

				        if(Vector2.Distance(new Vector2(p1.X, p1.Y), 
								        new Vector2(p2.X, p2.Y)) > 8.0f)	continue;

                        //Bresenham's line algorithm
                        bool steep = Math.Abs(p2.Y - p1.Y) > Math.Abs(p2.X - p1.X);
                        if(steep)
                        {
					        GridCell t = new GridCell(p1.X, p1.Y);
                            p1 = new GridCell(t.Y, t.X); 
					        t = p2;
					        p2 = new GridCell(t.Y, t.X); 
                        }
                
                        int deltax = Math.Abs(p2.X - p1.X);
                        int deltay = Math.Abs(p2.Y - p1.Y);
                        // error accumulates deltay on each X step, and Y advances once twice the
                        // error exceeds deltax. Example: from (0,0) to (3,1) the cells visited are
                        // (1,0), (2,1) and (3,1).
                        int error = 0;
                        int deltaerr = deltay;
                        int ystep;
                        int y2 = p1.Y;
                        int x1 = p1.X;
                
                        if(p1.Y < p2.Y) ystep = 1; else ystep = -1;
                        int xstep;
                        if(p1.X < p2.X) xstep = 1; else xstep = -1;
                        int column, row;
                        // The walk ends on the end cell, so that cell is visited. A line whose end
                        // is the hero's own cell visits nothing.
                        while(x1 != p2.X) //For each pixel or 'rotated' pixel, X1 to X2
                        { 
                            x1 += xstep;
                            error += deltaerr;
                            if(2 * error > deltax)
                            {
				                y2 += ystep; 
				                error -= deltax;
                            }
                            if(steep)
                            { 
					            column = y2;
					            row = x1;
                            }
                            else
                            { 
					            column = x1;
					            row = y2;
                            }
						            
                            // At this point row * Width + column is the same layout used when the
                            // hero's own cell is marked, and it undoes the diagonal mirror applied
                            // to steep lines.
                            int mapTilesIndex = (row * mapArea.Width + column);
                            // Only the first hero whose line reaches an undiscovered tile is
                            // credited in computeVisExploredBy. Afterwards the tile is discovered,
                            // so later heroes, taken in team order A to D, do not overwrite it.
                            if(mapArea.TilesDiscovered[mapTilesIndex] == false)
				            {
					            computeVisNewTilesVisible[mapTilesIndex] = true;
					            computeVisExploredBy[mapTilesIndex] = heroes[i];
				            }

                            mapArea.TilesVisible[mapTilesIndex] = true;
						    mapArea.TilesDiscovered[mapTilesIndex] = true;

                            // A blocking cell is marked visible before the walk stops, so walls
                            // are seen but cells behind them along this line are not.
                            if(computeVisTileSightStatus[mapTilesIndex] == true) 
                                break;

                        }
                    }
                }

            } 
            
            //by this point we know which tiles are visible and which are not
            //check script object
            for(int i = 0; i < computeVisNewTilesVisible.Length; ++i)
            {
                // After all lines are walked, the objects on each newly discovered tile are
                // processed once.
                if(computeVisNewTilesVisible[i] == true)
                {
                    List<MapObject> tilesList = mapArea.Tiles[i];
                    for(int j = 0; j < tilesList.Count; ++j)
                    {
		                GridCell p1 = AppHelpers.GetRelativePosition(tilesList[j]);

                        //achievement discovery
                        if (tilesList[j].EncyclopediaId != TutorialEncyclopediaId.None)
                        {
                            // An object's encyclopedia entry is recorded only when a checkpoint
                            // exists and the entry is new, and the encyclopedia panel is told to
                            // animate towards it.
                            if (AppData.Checkpoint != null && !AppData.Checkpoint.EncyclopediaDiscovered.Contains(tilesList[j].EncyclopediaId))
                            {
                                AppData.Checkpoint.EncyclopediaDiscovered.Add(tilesList[j].EncyclopediaId);
                                App.Singleton.MainPage.GameControl.IsEncyclopediaAnimating = true;
                                App.Singleton.MainPage.GameControl.NextSelectedExpanedItem = tilesList[j].EncyclopediaId;
                            }
                        }
                        
                        // Visible, non-trigger monster characters on newly seen tiles wake up.
                        // Hidden monsters stay asleep.
                        if (tilesList[j].Type == MapObjectType.Character && tilesList[j].CharacterType == CharacterTypeId.Monster && tilesList[j].IsTrigger == false)
                        {
                           
                            if (tilesList[j].IsHidden == false)
                            {
                                tilesList[j].IsMonsterAwake = true; 
                            }
                        }
                        ScriptComponent script = tilesList[j].GetComponent<ScriptComponent>();
                        // An object with a script receives OnExplored after ClearValues sets the
                        // revealing hero and the object's area. The explorer entry is filled
                        // whenever the tile is marked new, as both are set together.
                        if (script != null && computeVisExploredBy[i] != null)
				        {
					        script.ClearValues(computeVisExploredBy[i], tilesList[j].MapAreaRef);
					        script.RaiseEvent(AdvancedScriptEventId.OnExplored);	
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Custom function 72:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void DestroyMapObject(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject mapObject = (MapObject)variablesInput.ObjectSlot1;

			// The object leaves the per-tile index, when the area has one, and the area's object
			// list, and then belongs to no area.
			if(mapObject.MapAreaRef.Tiles != null)
			{
				mapObject.MapAreaRef.Tiles[AppHelpers.GetSingleMapRelativeIndex(mapObject)].Remove(mapObject);
			}
			mapObject.MapAreaRef.MapObjects.Remove(mapObject);
			mapObject.MapAreaRef = null;
		}

		/// <summary>
		/// Custom function 77:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void TeleporterActivated(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            MapObject teleporter = (MapObject)variablesInput.ObjectSlot1;
			// The linked object is searched for by name across the whole map, so the destination
			// may be in another area.
			MapObject linkedObject = AppHelpers.FindGlobalMapObjectWithName(teleporter.MapAreaRef.MapRef, teleporter.LinkToObject);
			if (linkedObject != null)
			{
				// Activation makes the linked object visible even when no hero is moved.
				linkedObject.IsHidden = false;

				// Only objects on the teleporter's anchor cell are considered.
				List<MapObject> mapobjects = AppHelpers.FindMapbojectsOnTile(teleporter.MapAreaRef, teleporter.Position.X, teleporter.Position.Y);
				for (int i = 0; i < mapobjects.Count; ++i)
				{
					// Only Character objects of team "HeroesA" standing on the teleporter's cell
					// are moved.
					if (mapobjects[i].Team != "HeroesA")
					{
						continue;
					}

					if (mapobjects[i].Type != MapObjectType.Character)
					{
						continue;
					}
					// AlterPosition receives the linked object's position and area, then the
					// sprite follows and fog is rebuilt for the area the hero ends up in.
					AppSupportFunctions.AlterPosition(mapobjects[i], linkedObject.Position, linkedObject.MapAreaRef);
					mapobjects[i].SetVisualPositionFromGridPosition();
					AppFunctionsManager.ComputeHeroVisibility(mapobjects[i].MapAreaRef);
				}
			}
		}

        /// <summary>
		/// Custom function 78:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void RepairItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
            // Int1 indexes the character's Items list directly, not an index within an equipment
            // slot.
            int itemIndex = variablesInput.Int1;
            ItemComponent component = character.Items[itemIndex].Object.GetComponent<ItemComponent>();
            int gold = AppHelpers.GetGoldFromHeroOrPary(character);
            // The repair charges 2 gold per missing point. Example: Durability 40 with 25
            // remaining is 15 missing, costing 30 gold. With only 20 gold the result is
            // NotEnoughGold and nothing changes.
            int missingDurability = (component.Durability - component.DurabilityRemaining);

            int totalGoldPrice = missingDurability * 2; //2 gold for 1 durability
            if (totalGoldPrice > gold)
            {
                resultOutput = FunctionResultId.NotEnoughGold;
                return;
            }

            gold -= totalGoldPrice;
            // The reduced gold goes back to the same store it was read from, through the SetGold
            // helper matching GetGoldFromHeroOrPary.
            AppHelpers.SetGoldFromHeroOrPary(character, gold);
            component.DurabilityRemaining = component.Durability;
        }

		/// <summary>
		/// Custom function 79:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void SellItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject character = (MapObject)variablesInput.ObjectSlot1;
            ItemHolder itemHolder = (ItemHolder)variablesInput.ObjectSlot2;

            // The item's full Gold value goes to party gold, from its SpecialPowerComponent or,
            // for a crafted item, its ItemComponent.
            SpecialPowerComponent power = itemHolder.Object.GetComponent<SpecialPowerComponent>();
            AppData.Session.PartyGold += power != null ? power.Gold : itemHolder.Object.GetComponent<ItemComponent>().Gold;
            // The holder is removed after the gold is added, so its components are still readable
            // during the calculation.
            character.Items.Remove(itemHolder);
        }

		/// <summary>
		/// Custom function 80:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void PurchaseItem(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            GameObject gameObjectSpell  = (GameObject)variablesInput.ObjectSlot2;
            MapObject character      = (MapObject)variablesInput.ObjectSlot1;
            // The price is the Gold of the object's SpecialPowerComponent. ObjectSlot2 must hold a
            // GameObject that has one.
            int cost = gameObjectSpell.GetComponent<SpecialPowerComponent>().Gold;
            
            // The purchase is refused, with no change, when party gold is lower than the price.
            // Equal gold is enough and leaves 0.
            if (cost > AppData.Session.PartyGold)
            {
                resultOutput = FunctionResultId.NotEnoughGold;
                return;
            }
    
            AppData.Session.PartyGold -= cost;
            // A new holder for the object's Id is created and attached to the character. Buying
            // either trap spell also sets a village tutorial flag.
            AppSupportFunctions.CreateHolderPower(gameObjectSpell.Id, character);
            if (gameObjectSpell.Id == "spellDetectTraps" && AppData.Checkpoint != null)
            {
                AppData.Checkpoint.TutorialVillageBuyDetectTraps = true;
            }
            else if (gameObjectSpell.Id == "spellDisarmTrap" && AppData.Checkpoint != null)
            {
                AppData.Checkpoint.TutorialVillageBuyDisarmTraps = true;
            }
        }

        /// <summary>
		/// Custom function 87:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void AttackCharacter(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;

            //script action params
            MapObject attacker =  (MapObject)variablesInput.ObjectSlot1;
            MapObject defender =  (MapObject)variablesInput.ObjectSlot2;
            // Int1 and Int2 are the blue and red dice results, passed on unchanged to the support
            // function.
            int blueRolled     =  variablesInput.Int1;
            int redRolled      =  variablesInput.Int2;

            AppSupportFunctions.AttackCharacter(attacker, defender, blueRolled, redRolled);
		}

		/// <summary>
		/// Custom function 88:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void SkipDialogue(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput		= null;
            resultOutput		= FunctionResultId.Unknown;
			// The skip is only flagged here. The Dialogue branch of UpdateGameState reads the flag
			// on its next call and closes the dialogue there.
			if (AppData.Session.State == InGameStateId.Dialogue)
            {
                AppData.Session.Data.SkipDialogue = true;
            }
		}

		/// <summary>
		/// Custom function 92:
		/// Variables to send:
		/// Variables to get:
		/// 	Byte:1:No description provided
		/// </summary>
		public void CreateMonsterMovementFromAStarResult(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            //script action params
            MapObject mapObject = (MapObject)variablesInput.ObjectSlot1;

            // On success the node list is expected in ObjectSlot1 of the chained NextVariables,
            // the slot FindAStarPathBetweenTiles fills. A failed search only sends the monster
            // turn on to the next monster.
            if (resultInput == FunctionResultId.Succesfull)
            {
                List<PathFinderNode> pathResult = (List<PathFinderNode>)variablesInput.NextVariables.ObjectSlot1;

                List<GridCell> path = new List<GridCell>(pathResult.Count);
                // The first and last nodes are both dropped, so the monster stops one node short
                // of the goal. Example: 5 nodes give 3 waypoints.
                for (int i = 1; i < pathResult.Count - 1; ++i)
                {
                    path.Add(new GridCell(pathResult[i].X + mapObject.MapAreaRef.X, pathResult[i].Y + mapObject.MapAreaRef.Y));
                }

                AppFunctionsManager.MoveMonsterInMap(mapObject, path);
            }
            else
            {
                AppData.Session.State = InGameStateId.BeginMonstersTurn;
            }
        }

        /// <summary>
        /// Custom function 93:
        /// Variables to send:
        /// Variables to get:
        /// 	Byte:1:No description provided
        /// </summary>
        public void FindAStarPathBetweenTiles(Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput)
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
			List<PathFinderNode> pathNodes = null;

            //script action params
            MapArea mapArea = (MapArea)variablesInput.ObjectSlot1;
            // ObjectSlot2 is the moving unit, whose MovesRemaining limits the search.
            // GridCellSlot1 is the goal and GridCellSlot2 the start.
            MapObject ClosestHeroA = (MapObject)variablesInput.ObjectSlot2;
            GridCell pos1 = variablesInput.GridCellSlot1;
            GridCell attackerPos = variablesInput.GridCellSlot2;
            bool dontIgnoreUnits = variablesInput.Bool1;
            resultOutput = AppSupportFunctions.FindAStarPathBetweenTiles(mapArea, ClosestHeroA, pos1, attackerPos, dontIgnoreUnits, ClosestHeroA.MovesRemaining, false, ref pathNodes, false);

            // Only a successful search returns Variables, carrying the node list in ObjectSlot1. A
            // failure returns null variables with the failing result.
            if (resultOutput == FunctionResultId.Succesfull)
            {
                variablesOutput = Variables.Create();
                variablesOutput.ObjectSlot1 = pathNodes;
            }
            else
            {
                //we are not interested of what was not found
            }
        }

        /// <summary>
        /// Advances the in-game state machine once per frame. elapsedTime is the frame's duration
        /// and elapsedTimeStart a running clock used to time states. Most branches check a
        /// condition and set AppData.Session.State, and the next call handles the new state. The
        /// hourglass rotation is advanced after the switch on every call.
        /// </summary>
        public void UpdateGameState(float elapsedTime, float elapsedTimeStart)
        {
            // Nothing runs before a session exists.
            if(AppData.Session == null)
            {
                return;
            }

            // The party counts as alive when any hero is neither dead nor out of the dungeon.
            bool heroesNotDead = false;
            for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
            {
                if (!AppData.Session.HeroRefs[i].IsDead && !AppData.Session.HeroRefs[i].IsExitedDungeon)
                {
                    heroesNotDead = true;
                    break;
                }
            }
            // With no such hero the game moves to BeginDeathGameOver, unless it is already in a
            // death state, loading, on the victory screen or in a dialogue. An empty hero list
            // never triggers it.
            if (AppData.Session.HeroRefs.Count > 0 && AppData.Session.State != InGameStateId.DeathGameOver && heroesNotDead == false &&
                AppData.Session.State != InGameStateId.BeginDeathGameOver && AppData.Session.State != InGameStateId.LoadCheckpoint &&
                AppData.Session.State != InGameStateId.VictoryScreen && AppData.Session.State != InGameStateId.Dialogue)
            {
                AppData.Session.State = InGameStateId.BeginDeathGameOver;
            }
            
            // oldState keeps the state of the previous call. When the state has changed, the
            // change time is set to this call's clock, so a state set inside the switch is timed
            // from the next call, not from the call that set it.
            InGameStateId oldState = this.LastState; //for time state changed
            if (this.LastState != AppData.Session.State)
			{
                LastTimeStateChanged = elapsedTimeStart;
                this.LastState = AppData.Session.State;
            }

            switch(AppData.Session.State)
            {
                case InGameStateId.None:
                                            break;
                case InGameStateId.FadingIn:
                    // Fade-in ends when the black screen has been collapsed. The map's script then
                    // receives OnStart once, and play returns to None.
                    if (App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Collapsed)
                    {
                        AppData.Session.State = InGameStateId.None;

                        AppData.Session.Map.Script.RaiseEvent(AdvancedScriptEventId.OnStart);
                    }
                    break;

                case InGameStateId.RollSkullEvent:
                    //Do nothing, wait until event finishes
                    break;

                case InGameStateId.RollSkullEventCompleted:
                    // After 0.25 s the pickup roll is settled: the pickup object is hidden and the
                    // roller and number lists are cut down to the pickup's character and number.
                    if (elapsedTimeStart - LastTimeStateChanged >= 0.25f)
                    {
                        AppData.Session.Data.RollPickupObject.IsHidden = true;
                        AppData.Session.Data.RollNumbers.Clear();
                        AppData.Session.Data.Rollers.Clear();
                        AppData.Session.Data.Rollers.Add(AppData.Session.Data.RollPickupCharacter);
                        AppData.Session.Data.RollNumbers.Add(AppData.Session.Data.RollPickupNumber);

                        // The pickup's script receives OnRollCompleted with the character's
                        // position as its only added target location.
                        ScriptComponent script = AppData.Session.Data.RollPickupObject.GetComponent<ScriptComponent>();
                        if (script != null)
                        {
                            script.ClearValues(AppData.Session.Data.RollPickupCharacter, AppData.Session.Data.RollPickupCharacter.MapAreaRef);
                            script.TargetLocations.Add(AppData.Session.Data.RollPickupCharacter.Position);
                            script.RaiseEvent(AdvancedScriptEventId.OnRollCompleted);
                        }
                        // The state returns to None before the action point is charged and the
                        // move is ended, so any state set by those calls remains.
                        AppData.Session.State = InGameStateId.None;
                        AppSupportFunctions.ReduceActionPoint(AppData.Session.Data.RollPickupCharacter);
                        AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.RollPickupCharacter);
                    }
                    break;

                case InGameStateId.AzkallorInterventionRollSkullProccessingResults:
                    // Azkallor's result is applied 2 seconds after it was rolled, and his speech
                    // bubble is cleared first.
                    if (elapsedTimeStart - LastTimeStateChanged >= 2.0f)
                    {
                        AppData.Session.Azkallor.Speech(null);

						// The state is set to None before the effects run, so a state set by the
						// calls below, such as CharacterHasMadeHisMove, is not overwritten.
						AppData.Session.State = InGameStateId.None;
                        if (AppData.Session.Azkallor.InterventionId != AzkallorInterventionId.None)
                        {
                            switch (AppData.Session.Azkallor.InterventionId)
                            {
                                case AzkallorInterventionId.None:
                                    break;
                                // Every hero in the party, not only the rollers, has
                                // ReduceActionPoint called once. The current hero's turn is ended,
                                // and the rollers play an unhappy animation for 1.2 s.
                                case AzkallorInterventionId.LoseTurn:
                                    for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
                                    {
                                        AppSupportFunctions.ReduceActionPoint(AppData.Session.HeroRefs[i]);
                                    }
                                    AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.HeroTurnRef, 2, false);

                                    for (int i = 0; i < AppData.Session.Data.Rollers.Count; ++i)
                                    {
                                        AppData.Session.Data.Rollers[i].UnhappyTimer = 1.2f;
                                    }
                                    break;
                                case AzkallorInterventionId.LoseGold:
                                    // The loss is clamped at zero. Example: 25 gold and a
                                    // GoldChange of 30 gives -5, stored as 0. The floating text
                                    // uses Rollers[0], so at least one roller is needed for this
                                    // case.
                                    AppData.Session.PartyGold -= AppData.Session.Azkallor.GoldChange;
                                    if (AppData.Session.PartyGold <= 0)
                                    {
                                        AppData.Session.PartyGold = 0;
                                    }
                                    App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("-"+AppData.Session.Azkallor.GoldChange+" gold", AppData.Session.Data.Rollers[0].Position);

                                    for (int i = 0; i < AppData.Session.Data.Rollers.Count; ++i)
                                    {
                                        AppData.Session.Data.Rollers[i].UnhappyTimer = 1.2f;
                                    }
                                    break;
                                case AzkallorInterventionId.Lose1Health:
                                case AzkallorInterventionId.Lose2Health:
                                    // Lose1Health deals 1 and Lose2Health deals 2 Chaotic damage
                                    // to each roller. A roller who dies while being the leader
                                    // causes a new leader to be searched for.
                                    int damage = 1;
                                    if (AppData.Session.Azkallor.InterventionId == AzkallorInterventionId.Lose2Health)
                                    {   
                                        damage = 2;
                                    }

                                    for (int i = 0; i < AppData.Session.Data.Rollers.Count; ++i)
                                    {
                                        AppSupportFunctions.ReceiveDamage(null, AppData.Session.Data.Rollers[i], damage, DamageType.Chaotic);
                                        App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("-" + damage + " Health", AppData.Session.Data.Rollers[i].Position);
                                        AppData.Session.Data.Rollers[i].HurtTimer = 1.2f;
                                        if (AppData.Session.Data.Rollers[i].IsDead && AppData.Session.Data.Rollers[i] == AppData.Session.LeaderHeroRef)
                                        {
                                            AppSupportFunctions.SearchForNewLeader();
                                        }
                                    }
                                    break;
                                case AzkallorInterventionId.Gain1HealthPoint:
                                    for (int i = 0; i < AppData.Session.Data.Rollers.Count; ++i)
                                    {
                                        AppData.Session.Data.Rollers[i].Health += 1;
                                        // The heal is capped at the Life attribute. Example: Life
                                        // 6 and Health 6 stays 6, and Health 4 becomes 5.
                                        if (AppData.Session.Data.Rollers[i].Health > AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, AppData.Session.Data.Rollers[i]))
                                        {
                                            AppData.Session.Data.Rollers[i].Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, AppData.Session.Data.Rollers[i]);
                                        }
                                        App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("+1 Health!", AppData.Session.Data.Rollers[i].Position);
                                        AppData.Session.Data.Rollers[i].HappyTimer = 1.2f;
                                    }
                                    break;
                                case AzkallorInterventionId.Custom:
                                    break;

                            }
                        }

                        // The intervention is cleared after it is applied, so it cannot be applied
                        // twice.
                        AppData.Session.Azkallor.InterventionId = AzkallorInterventionId.None;

                        if (AppData.Session.HeroTurnRef != null)
                        {
                            // The current hero's move ends when it has no moves left, or when it
                            // died and the ruleset selects the next character automatically.
                            if (AppData.Session.HeroTurnRef.MovesRemaining <= 0 || (AppData.Session.Ruleset.AutoselectNextCharacter && AppData.Session.HeroTurnRef.IsDead))
                            {
                                AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.HeroTurnRef);
                            }
                        }
                    }
                    break;

                case InGameStateId.AzkallorInterventionRollSkull:
                    //no implementation for now, update is handled at app.cs to search for input
                    break;

                case InGameStateId.AzkallorInterventionFadeIn:
                    // The intervention begins once the black screen is fully opaque.
                    // TurntoWhite(2.0f) is then called and the speeches start.
                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                    {
                        App.Singleton.MainPage.TurntoWhite(2.0f);
                        AppData.Session.State = InGameStateId.AzkallorIntervention;
                    }
                    break;
                
                case InGameStateId.AzkallorIntervention:
                    // The first call starts typing the current speech. Later calls advance the
                    // typer and show the partial text in Azkallor's bubble.
                    if (!AppData.Session.Data.SpeechStarted)
                    {
                        AppData.Session.Data.SpeechStarted = true;
                        AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text, true);
                    }
                    else
                    {
                        AppData.Session.Data.TextTyper.Update(elapsedTime, elapsedTimeStart);
                        string mapObjectName = AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName;
                        if (AppData.Session.Data.TextTyper.IsCompleted)
                        {
                            // When a speech is fully typed the next one starts. After the last one
                            // the rollers become the heroes Azkallor chose, and the state moves on
                            // to the skull roll.
                            AppData.Session.Data.DialogueSpeechIndex++;
                            if (AppData.Session.Data.DialogueSpeechIndex >= AppData.Session.Data.DialogueSpeeches.Count)
                            {
                                AppData.Session.Data.Rollers.Clear();
                                AppData.Session.Data.Rollers.AddRange(AppData.Session.Azkallor.InterventionHeroes);

                                AppData.Session.State = InGameStateId.AzkallorInterventionRollSkull;
                            }
                            else
                            {
                                AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text, false);
                            }
                        }
                        else
                        {
                            AppData.Session.Azkallor.Speech(AppData.Session.Data.TextTyper.TextTyped);
                        }
                    }
                    break;

                case InGameStateId.Dialogue:
					// DialogueIsApproved is set to true on every call while the dialogue runs.
					AppData.Session.Data.DialogueIsApproved = true;
					// A pending skip ends the dialogue at once and clears both bubbles. Unlike the
					// end of ContinueDialogue, the stored script receives no OnEndDialogue here.
					if(AppData.Session.Data.SkipDialogue == true)
                    {
                        AppData.Session.Data.SkipDialogue = false;
						AppData.Session.State = InGameStateId.None;
						AppData.Session.Azkallor.Speech(null);
                        if(AppData.Session.Data.LastSpeaker != null)
                        {
                            AppData.Session.Data.LastSpeaker.DialogueText = null;
                        }
                        AppSupportFunctions.FindOutWhosPlayingNextAfterDialogue();
                    }
                    else if (AppData.Session.Data.SpeechStarted == false)
                    {
						AppData.Session.Data.SpeechStarted = true;
						AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text);
						string mapObjectName = AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName;
                        if (mapObjectName == null || mapObjectName == string.Empty || mapObjectName == "Azkallor")
						{

                        }
                        else
                        {
                            MapObject mapObject = AppHelpers.FindGlobalMapObjectWithName(AppData.Session.Map, AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName);
                            if (mapObject != null)
                            {
                                mapObject.DialogueCompleted = false;
                            }
                            // A living speaker gets the camera. A missing or dead one is skipped
                            // through ContinueDialogue, which moves to the next speech.
                            if (mapObject != null && !mapObject.IsDead)
                            {
                                App.Singleton.MainPage.GameControl.MapControl.CenterToObject(mapObject.Position, CenterAnimationId.Default);
                            }
                            else
                            {
                                AppFunctionsManager.ContinueDialogue();
                            }
                        }
                    }
                    else
                    {
                        // Later calls feed the partially typed text into Azkallor's bubble, or
                        // into the named speaker's bubble. The speaker is marked finished once the
                        // typed text equals the full text.
                        AppData.Session.Data.TextTyper.Update(elapsedTime, elapsedTimeStart);
                        string mapObjectName = AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].MapObjectName;
                        if (mapObjectName == null || mapObjectName == string.Empty || mapObjectName == "Azkallor")
						{
							AppData.Session.Azkallor.Speech(AppData.Session.Data.TextTyper.TextTyped);
						}
                        else
                        {
                            AppData.Session.Data.LastSpeaker = AppHelpers.FindGlobalMapObjectWithName(AppData.Session.Map, mapObjectName);

                            if (AppData.Session.Data.LastSpeaker != null)
                            {
                                AppData.Session.Data.LastSpeaker.DialogueText = AppData.Session.Data.TextTyper.TextTyped;
                                if (AppData.Session.Data.TextTyper.TextTyped == AppData.Session.Data.TextTyper.TextToType)
                                {
                                    AppData.Session.Data.LastSpeaker.DialogueCompleted = true;
                                }
                            }
                        }
						
                        // A finished line waits for the player. Advancing happens only when
                        // ContinueDialogue is called.
                        if (AppData.Session.Data.TextTyper.IsCompleted) 
						{
							AppData.Session.Data.IsWaitingUserInputForNextDialogue = true;
						}
						
					}
                    break;
                
                case InGameStateId.DeathGameOver:
                    // The defeat screen fades in at 1.25 per second, about 0.8 s from 0 to 1.
                    App.Singleton.MainPage.GameControl.VictoryScreen.Opacity += elapsedTime * 1.25f;

                    if (App.Singleton.MainPage.GameControl.VictoryScreen.Opacity >= 1.0f)
                    {
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 1.0f;
                        // Once fully opaque, the panel slides from a top margin of 720 to 0 as its
                        // animator plays towards its maximum.
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMax();

                        float offset = AppHelpers.Lerp(720, 0, App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue);
                        
                        App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness(0, offset, 0, 0);

                        // When the panel is in place, the two button rows slide down to top
                        // margins of 312 and 573 as the second animator plays.
                        if (App.Singleton.MainPage.GameControl.VictoryCanvas.Margin.Top == 0.0f)
                        {
                            App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Visible;
                            App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Visibility = Visibility.Visible;
                            App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMax();
                            float button1 = AppHelpers.Lerp(0, 312, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue);
                            float button2 = AppHelpers.Lerp(0, 573, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue);

                            Thickness thickness1 = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin;
                            ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin = new Thickness(thickness1.Left, button1, thickness1.Right, 0);

                            Thickness thickness2 = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin;
                            ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin = new Thickness(thickness2.Left, button2, thickness2.Right, 0);
                        }
                    }
                    break;
                
                case InGameStateId.TimeIsUp:
                    // On the first call the camera centres on the leader, if there is one, and the
                    // first time-up speech starts typing.
                    if (!AppData.Session.Data.SpeechStarted)
					{
						if (AppData.Session.LeaderHeroRef != null)
						{
							App.Singleton.MainPage.GameControl.MapControl.CenterToObject(AppData.Session.LeaderHeroRef, CenterAnimationId.Default);
						}
						AppData.Session.Data.SpeechStarted = true;
                        AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text);
                    }
                    else
					{
						AppData.Session.Data.TextTyper.Update(elapsedTime, elapsedTimeStart);
						AppData.Session.Azkallor.Speech(AppData.Session.Data.TextTyper.TextTyped);
						// Each finished speech starts the next one. After the last, every hero is
						// killed and forced to zero health, Azkallor's bubble is cleared, and the
						// defeat sequence begins.
						if (AppData.Session.Data.TextTyper.IsCompleted)
						{
							AppData.Session.Data.DialogueSpeechIndex++;
							if (AppData.Session.Data.DialogueSpeechIndex >= AppData.Session.Data.DialogueSpeeches.Count)
							{
                                for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
                                {
                                    MapObject mapObjectRef = AppData.Session.HeroRefs[i];
                                    AppSupportFunctions.KillCharacter(mapObjectRef);
                                    mapObjectRef.IsDead = true;
                                    mapObjectRef.Health = 0;
                                }
                                AppData.Session.Azkallor.Speech(null);
								AppData.Session.State = InGameStateId.BeginDeathGameOver;
							}
							else
							{
								AppData.Session.Data.TextTyper.Start(AppData.Session.Data.DialogueSpeeches[AppData.Session.Data.DialogueSpeechIndex].Text);
							}
						}
					}
                    break;

                case InGameStateId.BeginDeathGameOver:
                    // One second after entry, the defeat layout is prepared: defeat image, quit
                    // and replay buttons shown, and victory image, village and play-again buttons
                    // hidden.
                    if (elapsedTimeStart - LastTimeStateChanged >= 1.0f)
                    {
                        App.Singleton.MainPage.GameControl.DefeatImage.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.QuitToMenuButton.Parent.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.ReplayLevelButton.Parent.Visibility = Visibility.Visible;

                        App.Singleton.MainPage.GameControl.VictoryImage.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.TravelVillageTextButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.PlayAgainButton.Parent.Visibility = Visibility.Collapsed;

                        // The state moves to DeathGameOver, which fades in the screen set up by
                        // the rest of this block.
                        AppData.Session.State = InGameStateId.DeathGameOver;
                        AppAudio.PlaySfx(SoundId.Defeat);
                        
                        App.Singleton.MainPage.GameControl.VictoryScreen.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 0.0f;

                        // The panel starts 720 below its place, the button rows start at top
                        // margin 0 and hidden, and both animators are reset to 0, so the slide in
                        // DeathGameOver starts from scratch.
                        App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness(0, 720, 0, 0);

                        Thickness thicknessA = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin;
                        ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin = new Thickness(thicknessA.Left, 0, thicknessA.Right, thicknessA.Bottom);
                        Thickness thicknessB = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin;
                        ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin = new Thickness(thicknessB.Left, 0, thicknessB.Right, thicknessB.Bottom);

                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Visibility = Visibility.Collapsed;

                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue = 0.0f;

                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue = 0.0f;

                        // All three stars are hidden on defeat.
                        App.Singleton.MainPage.GameControl.Star1Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star2Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star3Full.Visibility = Visibility.Collapsed;
                    }
                    break;
                
                case InGameStateId.LoadCheckpoint:
                    // Loading waits until the black screen is fully opaque, so the map is rebuilt
                    // out of view.
                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f)
                    {
                        string advPath = string.Empty;
                        string mapPath = string.Empty;
                        string mapAreaId = string.Empty;
                        if (AppData.Session.IsMultiplayer)
                        {
                             // Multiplayer always loads the fixed orc fortress adventure and map,
                             // starting from its first area. Single player takes all three values
                             // from the checkpoint.
                             advPath = "OrcFortressAdventure.xml";
                             mapPath = "orcfortress";
                             mapAreaId = string.Empty;
                        }
                        else
                        {
                             advPath = AppData.Checkpoint.AdventureId;
                             mapPath = AppData.Checkpoint.MapId;
                             mapAreaId = AppData.Checkpoint.MapAreaId;
                        }

                        XmlData xmlAdventure = AppHelpers.LoadXmlFromPackagedContents("Content/Adventures/" + advPath);
                        if (!AppData.Session.IsMultiplayer)
                        {
                            // In single player the loaded adventure XML replaces the checkpoint's
                            // copy.
                            AppData.Checkpoint.AdventureXml = xmlAdventure;
                        }

                        // Objects of the previous map are removed from the map control before the
                        // new map is built.
                        App.Singleton.MainPage.GameControl.MapControl.ClearMapObjects();

                        XmlData xmlMap = AppHelpers.LoadMapFromPackagedContents(mapPath);
                        Map map = AppSupportFunctions.CreateMap(xmlMap);
                        map.XmlHeader = xmlMap;
                        map.Id = mapPath;
                        // The quest text comes from the adventure's Objective value.
                        App.Singleton.MainPage.GameControl.QuestSpeech.Text = xmlAdventure.GetValue("Objective");


                        List<MapObject> heroRefs = new List<MapObject>();
                        if (!AppData.Session.IsMultiplayer)
                        {
                            // Heroes are rebuilt from the checkpoint as in LoadGame: template
                            // first, then saved status, and saved items replacing the template's
                            // items.
                            for (int i = 0; i < AppData.Checkpoint.Heroes.Count; ++i)
                            {
                                MapObject heroRef = AppSupportFunctions.CreateHeroCharacter(AppData.Checkpoint.Heroes[i].Id);
                                heroRefs.Add(heroRef);
                                heroRef.IsDead = AppData.Checkpoint.Heroes[i].IsDead;
                                heroRef.IsHidden = AppData.Checkpoint.Heroes[i].IsHidden;
                                heroRef.Health = AppData.Checkpoint.Heroes[i].Health;
                                heroRef.Items.Clear();
                                for (int j = 0; j < AppData.Checkpoint.Heroes[i].Items.Count; ++j)
                                {
                                    ItemHolder itemHolder = AppSupportFunctions.CreateHolderPower(AppData.Checkpoint.Heroes[i].Items[j].Id, heroRef);
                                    itemHolder.Index = AppData.Checkpoint.Heroes[i].Items[j].SlotIndex;
                                    itemHolder.Stack = AppData.Checkpoint.Heroes[i].Items[j].Count;
                                    itemHolder.Slot = AppData.Checkpoint.Heroes[i].Items[j].Slot;
                                }
                            }
                        }
                        else
                        {
                            // Multiplayer keeps the hero objects already in the session instead of
                            // creating new ones.
                            heroRefs.AddRange(AppData.Session.HeroRefs.ToArray());
                        }

                        // The first hero is the provisional leader, so the list must hold at least
                        // one hero. A Barbarian placed below replaces it.
                        AppData.Session.LeaderHeroRef = heroRefs[0];
                        AppData.Session.HeroTurnRef = null;
                        // The turn owner, selected object, pending spell and monster queue from
                        // before the reload are all cleared.
                        AppData.Session.Data.ActiveMapObject = null;
                        AppData.Session.Data.SpellHolderToCast = null;
                        AppData.Session.Data.SpellTargets = null;
                        AppData.Session.Data.SpellToCast = null;
                        AppData.MonstersAIQueue.Clear();
                        AppData.Session.HeroRefs.Clear();
                        AppData.Session.HeroRefs.AddRange(heroRefs);

                        // The first area is the default. An empty area id picks the first area's
                        // id, and an id with no matching area also leaves the first area.
                        MapArea areaRef = map.Areas[0];
                        if (mapAreaId == string.Empty)
                        {
                            mapAreaId = map.Areas[0].Id;
                        }
                        int heroIndex = 0;

                        for (int i = 0; i < map.Areas.Count; ++i)
                        {
                            if (mapAreaId != null && map.Areas[i].Id == mapAreaId)
                            {
                                areaRef = map.Areas[i];
                                break;
                            }
                        }

                        for (int i = 0; i < areaRef.MapObjects.Count; ++i)
                        {
                            // Heroes are placed in list order on StartLocation objects in the
                            // area's order, joining team HeroesA, which ComputeHeroVisibility uses
                            // for sight. Heroes beyond the number of start locations are not
                            // placed.
                            if (areaRef.MapObjects[i].Id == "StartLocation")
                            {
                                areaRef.MapObjects.Add(AppData.Session.HeroRefs[heroIndex]);
                                AppData.Session.HeroRefs[heroIndex].Position = areaRef.MapObjects[i].Position;
                                AppData.Session.HeroRefs[heroIndex].Team = "HeroesA";
                                AppData.Session.HeroRefs[heroIndex].MapAreaRef = areaRef;
                                AppData.Session.HeroRefs[heroIndex].SetVisualPositionFromGridPosition();
                                if(AppData.Session.HeroRefs[heroIndex].Id == "Barbarian")
                                {
                                    AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[heroIndex];
                                }
                                ++heroIndex;
                                if (heroIndex >= AppData.Session.HeroRefs.Count)
                                {
                                    break;
                                }
                            }
                        }
                        AppData.Session.Azkallor.Speech(null);
                        // Per-level score and found stars start at 0. Single player restores total
                        // score and gold from the checkpoint, and multiplayer starts both at 0.
                        AppData.Session.Score = 0;
                        AppData.Session.LuckyStarsFound = 0;
                        if (!AppData.Session.IsMultiplayer)
						{
							AppData.Session.TotalScore = AppData.Checkpoint.Score;
                            AppData.Session.PartyGold = AppData.Checkpoint.Gold;
                        }
						else
						{
							AppData.Session.TotalScore = 0;
                            AppData.Session.PartyGold = 0;
						}
                        AppData.Session.Turn = 0;
                        // MaxTurns is taken from the adventure when present. Otherwise the session
                        // keeps its current value.
                        string maxTurns = xmlAdventure.GetValue("MaxTurns");
                        if (maxTurns != null )
						{
							AppData.Session.MaxTurns = int.Parse(maxTurns);
						}
						AppData.Session.Map = map;
                        App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated = areaRef;
                        App.Singleton.MainPage.GameControl.MapControl.CenterToObject(AppData.Session.HeroRefs[0], CenterAnimationId.None);
                        // The new level starts with the first hero as both turn owner and active
                        // object, and one party move counted this turn.
                        AppData.Session.Data.PartyMovesMadeThisTurn = 1;

                        AppData.Session.HeroTurnRef = AppData.Session.HeroRefs[0];
                        AppData.Session.Data.ActiveMapObject = AppData.Session.HeroTurnRef;

                        App.Singleton.MainPage.GameControl.Reset();

                        
                        // Starting in the first area fades in, and FadingIn raises the map
                        // script's OnStart once the black screen is gone. Resuming in a later area
                        // skips OnStart, calls TurntoWhite(1.6f) and begins in None.
                        if (areaRef == map.Areas[0])
                        {
                            AppData.Session.Map.Script.MapAreaRef = areaRef;
                            AppData.Session.State = InGameStateId.FadingIn;
                        }
                        else
                        {
                            App.Singleton.MainPage.TurntoWhite(1.6f);
                            AppData.Session.State = InGameStateId.None;
                        }
                        App.Singleton.MainPage.GameControl.MapControl.OnMapAreaActivated(areaRef);
                        // Fog is rebuilt for the area the first hero stands in, before the first
                        // frame of play.
                        AppFunctionsManager.ComputeHeroVisibility(AppData.Session.HeroRefs[0].MapAreaRef);

                        // A full garbage collection is forced once the new map is in place.
                        GC.Collect();
                    }
                    break;
                
                case InGameStateId.BeginMinions:
                    // On the first call the enemy-turn banner is reset to invisible, placed its
                    // own width off the left edge, and its lerp restarted.
                    if (oldState != InGameStateId.BeginMinions)
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBackground.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin = new Thickness(-App.Singleton.MainPage.GameControl.EnemyTurnBorder.Width, 
                                                                                                App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin.Top, 0, 0);
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 0.0f;
                                                                            
                    }
                    // The banner lerp grows by 2.55 per second, so it reaches 1 after about 0.39
                    // s. It then stops at 1 and the monsters' turn starts.
                    App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp += elapsedTime * 2.55f;
                    if (App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp >= 1.0f)
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 1;
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }

                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Opacity = App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp;
                    // The banner's opacity follows the lerp while its left margin slides from -500
                    // to 0.
                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin = new Thickness(AppHelpers.Lerp(-500, 0, App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp), 
                                                                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin.Top, 0, 0);
                    break;
                case InGameStateId.EndMinions:
                    // Leaving the enemy turn runs the same lerp again, fading the banner out while
                    // it slides from 0 to 500.
                    if (oldState != InGameStateId.EndMinions)
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 0.0f;
                    }
                    App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp += elapsedTime * 2.55f;
                    if (App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp >= 1.0f)
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 1;
                        // When the exit slide ends, no object is active, the banner and background
                        // are hidden, and the hourglass turn change begins.
                        AppData.Session.Data.ActiveMapObject = null;
                        AppData.Session.State = InGameStateId.RotateHourglassAndBeginNewTurn;

                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.EnemyTurnBackground.Visibility = Visibility.Collapsed;
                    }

                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Opacity = 1.0f - App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp;
                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin = new Thickness(AppHelpers.Lerp(0, 500, App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp), 
                                                                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin.Top, 0, 0);
                    break;

                case InGameStateId.ShowNewArea:
                    // The screen goes black at once, and the area swap happens on the next call,
                    // in ShowNewAreaCompleted.
                    App.Singleton.MainPage.InstantBlack();
                    AppData.Session.State = InGameStateId.ShowNewAreaCompleted;
                    break;

                case InGameStateId.ShowNewAreaCompleted:
                    App.Singleton.MainPage.GameControl.MapControl.ClearMapObjects();
                    int heroCount = 0;
                    MapArea mapAreaToChangeTo = null;
                    // Heroes are moved, in list order, onto the StartLocation objects of the area
                    // named by NextArea, and marked as back in the dungeon. If no area matches,
                    // mapAreaToChangeTo stays null.
                    for (int i = 0; i < AppData.Session.Map.Areas.Count; ++i)
                    {
                        MapArea mapAreaRef = AppData.Session.Map.Areas[i];
                        if (AppData.Session.Map.Areas[i].Id == AppData.Session.Data.NextArea)
                        {
							mapAreaToChangeTo = AppData.Session.Map.Areas[i];
                            for (int j = 0; j < mapAreaRef.MapObjects.Count; ++j)
                            {
                                if (mapAreaRef.MapObjects[j].Id == "StartLocation")
                                {
                                    AppSupportFunctions.AlterPosition(AppData.Session.HeroRefs[heroCount], mapAreaRef.MapObjects[j].Position, mapAreaRef);
                                    AppData.Session.HeroRefs[heroCount].SetVisualPositionFromGridPosition();
                                    AppData.Session.HeroRefs[heroCount].IsExitedDungeon = false;
                                    ++heroCount;
                                    if (heroCount >= AppData.Session.HeroRefs.Count)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The leader is chosen again: a living Barbarian if there is one, otherwise
                    // the first hero still in play. That hero also becomes the turn owner and
                    // active object.
                    AppData.Session.LeaderHeroRef = null;
                    for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
                    {
                        if (AppData.Session.HeroRefs[i].Id == "Barbarian" && !AppData.Session.HeroRefs[i].IsDead)
                        {
                            AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[i];
                            break;
                        }
                    }

                    for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
                    {
                        if (!AppData.Session.HeroRefs[i].IsDead && !AppData.Session.HeroRefs[i].IsExitedDungeon)
                        {
                            AppData.Session.HeroTurnRef = AppData.Session.HeroRefs[i];
                            AppData.Session.Data.ActiveMapObject = AppData.Session.HeroRefs[i];
                            if (AppData.Session.LeaderHeroRef == null)
                            {
                                AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[i];
                            }
                            break;
                        }
                    }
					
                    App.Singleton.MainPage.GameControl.MapControl.OnMapAreaActivated(mapAreaToChangeTo);
                    
                    App.Singleton.MainPage.TurntoWhite(0.5f);

                    // A new turn begins, and fog is rebuilt and the camera centred around the
                    // first hero in the list.
                    AppData.Session.State = InGameStateId.RotateHourglassAndBeginNewTurn;
                    AppFunctionsManager.ComputeHeroVisibility(AppData.Session.HeroRefs[0].MapAreaRef);
                    App.Singleton.MainPage.GameControl.MapControl.CenterToObject(AppData.Session.HeroRefs[0], CenterAnimationId.None);

					//save game status on area change
					AppData.Checkpoint.MapAreaId = AppData.Session.Data.NextArea;
					AppData.Checkpoint.SaveToDisk();

					break;

                case InGameStateId.UseWeapon:
                    {
                        // The attack sprite replaces the weapon sprite and is oriented towards the
                        // first defender. The same orientation code runs on entry to BattleAttack.
                        AppAudio.PlaySfx(AppData.Session.Data.Attacker.AttackSound);
                        AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Visible = true;
                        AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Visible = false;
                        AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;

                        int xOffset = 0;
                        int yOffset = 0;
                        // A defender wholly to the left flips the sprite and puts it one step
                        // left. One wholly to the right puts it one step right. Any overlap in X
                        // keeps it centred and unflipped.
                        if (AppData.Session.Data.Defenders[0].Position.X + AppData.Session.Data.Defenders[0].Size.X <= AppData.Session.Data.Attacker.Position.X)
                        {
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = true;
                            xOffset = -1;
                        }
                        else if (AppData.Session.Data.Defenders[0].Position.X >= AppData.Session.Data.Attacker.Position.X + AppData.Session.Data.Attacker.Size.X)
                        {
                            xOffset++;
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = false;
                        }
                        else
                        {
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = false;
                        }

                        // A defender wholly above rotates the sprite to -90 and puts it one step
                        // up. One wholly below rotates to 90 and one step down. An overlap keeps
                        // 0.
                        if (AppData.Session.Data.Defenders[0].Position.Y + AppData.Session.Data.Defenders[0].Size.Y <= AppData.Session.Data.Attacker.Position.Y)
                        {
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = -90;
                            yOffset = -1;
                        }
                        else if (AppData.Session.Data.Defenders[0].Position.Y >= AppData.Session.Data.Attacker.Position.Y + AppData.Session.Data.Attacker.Size.Y)
                        {
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = 90;
                            yOffset = 1;
                        }
                        else
                        {
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = 0;
                        }

                        MapobjectPresentator defenderPresentatorRef = AppData.Session.Data.Defenders[0].Presentator;
                        // Half of xLength equals Size.X * GridWidth, so each offset step is the
                        // attacker's width. Example: a 1 x 1 attacker to the right of its target
                        // moves the sprite by one GridWidth.
                        float xLength = AppData.Session.Data.Attacker.Size.X * AppConstants.GridWidth * 2;
                        float yLength = AppData.Session.Data.Attacker.Size.Y * AppConstants.GridHeight * 2;
                        AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.X = AppData.Session.Data.Attacker.PrimaryWeaponPresentator.X + xOffset*(xLength / 2);
                        AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Y = AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Y + yOffset * (yLength / 2);

                        // Every defender's weapon sprite is hidden while the attack is shown.
                        for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                        {
                            AppData.Session.Data.Defenders[i].PrimaryWeaponPresentator.Visible = false;
                        }
                    }
                    break;
                case InGameStateId.Projectiles:
                    // A projectile whose TimeCreated plus TimeLength has passed counts as finished
                    // and is handed to DestroyProjectile.
                    int deadShots = 0;
                    for (int i = 0; i < AppData.Session.Data.Projectiles.Count; ++i)
                    {
                        Projectile projectile = AppData.Session.Data.Projectiles[i];
                        if (elapsedTimeStart >= projectile.TimeLength + projectile.TimeCreated)
                        {
                            deadShots++;
                            App.Singleton.MainPage.GameControl.MapControl.DestroyProjectile(projectile);
                        } 
                    }

                    //is projectile session finished?
                    if (deadShots == AppData.Session.Data.Projectiles.Count)
                    {
                        // When all shots are finished, a default attack goes on to BattleAttack to
                        // resolve its dice, and a spell goes to EndSpellSession after raising
                        // OnImpact on the session script.
                        if (AppData.Session.Data.IsDefaultAttack)
                        {
                            AppData.Session.State = InGameStateId.BattleAttack;
                        }
                        else if (AppData.Session.Data.IsSpellSession)
                        {
                            AppData.Session.State = InGameStateId.EndSpellSession;
                            AppData.Session.Data.Script.RaiseEvent(AdvancedScriptEventId.OnImpact);
                        }

                        //do we have a semi-random bounce?
                        if (AppData.Session.State == InGameStateId.Projectiles  || AppData.Session.State == InGameStateId.EndSpellSession)
                        {
                            Projectile[] allProjectiles = AppData.Session.Data.Projectiles.ToArray();
                            AppData.Session.Data.Projectiles.Clear();

                            for (int i = 0; i < allProjectiles.Length; ++i)
                            {
                                Projectile oldProjectile = allProjectiles[i];
                                // A shot can bounce while Bounces is below MaxBounces. Candidates
                                // are enemies of its creator on the four cells beside its target
                                // that it has not already hit.
                                if (oldProjectile.Bounces < oldProjectile.MaxBounces)
                                {
                                    //find monster near it to bounce on
                                    List<MapObject> objectsToBounceOn = new List<MapObject>();
                                    MapObject unit1 = AppSupportFunctions.FindEnemyInTile(oldProjectile.Creator, oldProjectile.Target.Position + new GridCell(-1, 0));
                                    MapObject unit2 = AppSupportFunctions.FindEnemyInTile(oldProjectile.Creator, oldProjectile.Target.Position + new GridCell(1, 0));
                                    MapObject unit3 = AppSupportFunctions.FindEnemyInTile(oldProjectile.Creator, oldProjectile.Target.Position + new GridCell(0, 1));
                                    MapObject unit4 = AppSupportFunctions.FindEnemyInTile(oldProjectile.Creator, oldProjectile.Target.Position + new GridCell(0, -1));
                                    // The candidates are added once for every entry in
                                    // BouncedTargets, so a target can appear several times. With
                                    // an empty BouncedTargets list nothing is added.
                                    for (int j = 0; j < oldProjectile.BouncedTargets.Count; ++j)
                                    {
                                        if(unit1 != null && !oldProjectile.BouncedTargets.Contains(unit1))
                                        {
                                            objectsToBounceOn.Add(unit1);
                                        }
                                        if (unit2 != null && !oldProjectile.BouncedTargets.Contains(unit2))
                                        {
                                            objectsToBounceOn.Add(unit2);
                                        }
                                        if (unit3 != null && !oldProjectile.BouncedTargets.Contains(unit3))
                                        {
                                            objectsToBounceOn.Add(unit3);
                                        }
                                        if (unit4 != null && !oldProjectile.BouncedTargets.Contains(unit4))
                                        {
                                            objectsToBounceOn.Add(unit4);
                                        }
                                    }

                                    //launch new projectile
                                    if (objectsToBounceOn.Count > 0)
                                    {
                                        // The new shot starts from the last bounced target and
                                        // flies to a random candidate, which becomes the only
                                        // defender. The hit list object is shared with the new
                                        // shot, and the bounce count increases by 1.
                                        MapObject newTarget = objectsToBounceOn[AppData.Session.Random.Next(0, objectsToBounceOn.Count)];
                                        Projectile newProjectile = AppSupportFunctions.LaunchProjectile(oldProjectile.BouncedTargets[oldProjectile.BouncedTargets.Count-1].Position, newTarget.Position, 
                                                                        oldProjectile.Creator, newTarget, oldProjectile.MapAreaRef);
                                        AppData.Session.Data.Defenders.Clear();
                                        AppData.Session.Data.Defenders.Add(newTarget);
                                        oldProjectile.BouncedTargets.Add(newTarget);

                                        newProjectile.Bounces = oldProjectile.Bounces + 1;
                                        newProjectile.MaxBounces = oldProjectile.MaxBounces;
                                        newProjectile.AllowDiagonalBounce = oldProjectile.AllowDiagonalBounce;
                                        newProjectile.BouncedTargets = oldProjectile.BouncedTargets;
                                        // A launched bounce keeps the state in Projectiles, so
                                        // this branch waits for the new shot on later calls.
                                        AppData.Session.State = InGameStateId.Projectiles;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case InGameStateId.EndSpellSession:
                    AppData.Session.State = InGameStateId.None;
                    // A hero caster's move ends and the state stays None. A monster caster returns
                    // to the monster queue.
                    if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Hero)
                    {
                        SpecialPowerComponent spellRef = AppData.Session.Data.SpellHolderToCast.Object.GetComponent<SpecialPowerComponent>();
                        AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.ActiveMapObject, 1, false);
                    }
                    else if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Monster)
                    {
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }
                    // The pending spell, its holder and its targets are cleared in both cases.
                    AppData.Session.Data.SpellToCast = null;
                    AppData.Session.Data.SpellHolderToCast = null;
                    AppData.Session.Data.SpellTargets = null;
                    break;

                case InGameStateId.Roll:
                    // 1.5 s after a roll, the session script, if any, receives OnRollCompleted.
                    // Every hero among the rollers then has ReduceActionPoint and
                    // CharacterHasMadeHisMove called. Monster rollers are not touched.
                    if (elapsedTimeStart - LastTimeStateChanged >= 1.5f)
                    {
                        AppData.Session.State = InGameStateId.None;
                        if (AppData.Session.Data.Script != null)
                        {
                            AppData.Session.Data.Script.RaiseEvent(AdvancedScriptEventId.OnRollCompleted);
                        }
                        for (int i = 0; i < AppData.Session.Data.Rollers.Count; ++i)
                        {
                            if (AppData.Session.Data.Rollers[i].CharacterType == CharacterTypeId.Hero)
                            {
                                AppSupportFunctions.ReduceActionPoint(AppData.Session.Data.Rollers[i]);
                                AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.Rollers[i]);
                            }
                        }       
                    }
                    break;
                
                case InGameStateId.BattleAttack:
                    //special handle this state, calculate attack and defence before
                    //the battle result is hit, because there are too many events in a battle result
                    //that will be damaged. who would damage the defender too many times would win
                    if (AppData.Session.State != oldState)
                    {
                        // Ranged attackers skip the swing sprite on entry, because their attack
                        // was already shown by a projectile.
                        if (AppData.Session.Data.Attacker.AttackType != AttackType.Ranged)
                        {
                            AppAudio.PlaySfx(AppData.Session.Data.Attacker.AttackSound);
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Visible = true;
                            AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Visible = false;
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;

                            int xOffset = 0;
                            int yOffset = 0;
                            if (AppData.Session.Data.Defenders[0].Position.X + AppData.Session.Data.Defenders[0].Size.X <= AppData.Session.Data.Attacker.Position.X)
                            {
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = true;
                                xOffset = -1;
                            }
                            else if (AppData.Session.Data.Defenders[0].Position.X >= AppData.Session.Data.Attacker.Position.X + AppData.Session.Data.Attacker.Size.X)
                            {
                                xOffset++;
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = false;
                            }
                            else
                            {
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = false;
                            }

                            if (AppData.Session.Data.Defenders[0].Position.Y + AppData.Session.Data.Defenders[0].Size.Y <= AppData.Session.Data.Attacker.Position.Y)
                            {
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = -90;
                                yOffset = -1;
                            }
                            else if (AppData.Session.Data.Defenders[0].Position.Y >= AppData.Session.Data.Attacker.Position.Y + AppData.Session.Data.Attacker.Size.Y)
                            {
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = 90;
                                yOffset = 1;
                            }
                            else
                            {
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = 0;
                            }

                            MapobjectPresentator defenderPresentatorRef = AppData.Session.Data.Defenders[0].Presentator;
                            float xLength = AppData.Session.Data.Attacker.Size.X * AppConstants.GridWidth * 2;
                            float yLength = AppData.Session.Data.Attacker.Size.Y * AppConstants.GridHeight * 2;
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.X = AppData.Session.Data.Attacker.PrimaryWeaponPresentator.X + xOffset * (xLength / 2);
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Y = AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Y + yOffset * (yLength / 2);

                            for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                            {
                                AppData.Session.Data.Defenders[i].PrimaryWeaponPresentator.Visible = false;
                            }
                        }


                        // Magical damage is applied to every defender at once, without dice. A
                        // powered-up attacker deals each defender's full current health as Chaotic
                        // damage.
                        if (AppData.Session.Data.AttackDamageType == DamageType.Magical)
                        {
                            bool isHurting = false;
                            for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                            {
                                int healthBefore = AppData.Session.Data.Defenders[i].Health;

                                if (AppData.Session.Data.Attacker.IsPowerUp)
                                {
                                    ScriptComponent.CharacterTalk(AppData.Session.Data.Attacker, "Slaughter!");
                                    ScriptComponent.Damage(AppData.Session.Data.Defenders[i].Health, DamageType.Chaotic, AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[i], false);
                                }
                                else
                                {
                                    ScriptComponent.Damage(AppData.Session.Data.Attacker.Attack, DamageType.Magical, AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[i], false);
                                }

                                // A defender whose health dropped gets a 0.75 s hurt animation.
                                if (healthBefore > AppData.Session.Data.Defenders[i].Health)
                                {
                                    isHurting = true;
                                    AppData.Session.Data.Defenders[i].HurtTimer = 0.75f;
                                }
                            }
							// The power-up is used up by one attack, and the attacker is charged
							// an action point.
							AppData.Session.Data.Attacker.IsPowerUp = false;
                            AppSupportFunctions.ReduceActionPoint(AppData.Session.Data.Attacker);

                            //magic always success
                            if (AppData.Session.State == InGameStateId.BattleAttack)
                            {
                                AppData.Session.State = InGameStateId.None;
                                if (AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Hero)
                                {
                                    AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.Attacker);
                                }
                                else if (AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Monster)
                                {
                                    AppData.Session.State = InGameStateId.BeginMonstersTurn;
                                }
                            }
                        }
                        else
                        {
                            // Non-magical attacks roll skulls. A powered-up attacker always counts
                            // 10 skulls.
                            AppData.Session.Data.AttackSkulls = AppSupportFunctions.RollAttackDice(AppData.Session.Data.Attacker);
                            if (AppData.Session.Data.Attacker.IsPowerUp)
                            {
                                AppData.Session.Data.AttackSkulls = 10;
                                ScriptComponent.CharacterTalk(AppData.Session.Data.Attacker, "Slaughter!");
                            }
                            // Shields are rolled only when at least one skull hit, with one entry
                            // per defender in Defenders order. Against a power-up, every defender
                            // rolls against Chaotic damage.
                            if (AppData.Session.Data.AttackSkulls > 0)
                            {
                                AppData.Session.Data.DefenseShields.Clear();
                                for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                                {
                                    if (AppData.Session.Data.Attacker.IsPowerUp)
                                    {
                                        AppData.Session.Data.DefenseShields.Add(AppSupportFunctions.RollDefenceShields(AppData.Session.Data.Defenders[i], DamageType.Chaotic));
                                    }
                                    else
                                    {
                                        AppData.Session.Data.DefenseShields.Add(AppSupportFunctions.RollDefenceShields(AppData.Session.Data.Defenders[i], AppData.Session.Data.AttackDamageType));
                                        // A defender blocking this turn gets shields equal to the
                                        // skulls, and BattleResult treats skulls not above shields
                                        // as blocked.
                                        if (AppData.Session.Data.Defenders[i].IsBlockingAttacksThisTurn)
                                        {
                                            AppData.Session.Data.DefenseShields[i] = AppData.Session.Data.AttackSkulls;
                                        }
                                        // A defender that will block shows its shield sprite,
                                        // placed half a defender size up and left from its
                                        // presentator.
                                        if (AppData.Session.Data.DefenseShields[i] >= AppData.Session.Data.AttackSkulls)
                                        {
                                            MapobjectPresentator defenderPresentatorRef = AppData.Session.Data.Defenders[i].Presentator;
                                            AppData.Session.Data.Defenders[i].PrimaryShieldPresentator.X = defenderPresentatorRef.X - AppData.Session.Data.Defenders[i].Size.X * AppConstants.GridWidth / 2;
                                            AppData.Session.Data.Defenders[i].PrimaryShieldPresentator.Y = defenderPresentatorRef.Y - AppData.Session.Data.Defenders[i].Size.Y * AppConstants.GridWidth / 2;
                                            AppData.Session.Data.Defenders[i].PrimaryShieldPresentator.Visible = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // On later calls the 1.1 s swing is split evenly among the defenders, and
                        // the sprite is turned to the one whose time slice is current. Example: 2
                        // defenders get 0.55 s each.
                        float attackCycleTime = 1.1f; //it needs this time to be able to finish attack animation
                        float attackCycleTimePerDefender = attackCycleTime / AppData.Session.Data.Defenders.Count;
                        float elapsedInAttack = elapsedTimeStart - LastTimeStateChanged;
                        int xOffset = 0;
                        int yOffset = 0;
                        for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                        {
                            if (elapsedInAttack >= i * attackCycleTimePerDefender && elapsedInAttack < (i + 1) * attackCycleTimePerDefender)
                            {
                                //switch attack target
                                
                                if (AppData.Session.Data.Defenders[i].Position.X + AppData.Session.Data.Defenders[i].Size.X <= AppData.Session.Data.Attacker.Position.X)
                                {
                                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = true;
                                    xOffset = -1;
                                }
                                else if (AppData.Session.Data.Defenders[i].Position.X >= AppData.Session.Data.Attacker.Position.X + AppData.Session.Data.Attacker.Size.X)
                                {
                                    xOffset++;
                                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = false;
                                }
                                else
                                {
                                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.FlipX = false;
                                }

                                if (AppData.Session.Data.Defenders[i].Position.Y + AppData.Session.Data.Defenders[i].Size.Y <= AppData.Session.Data.Attacker.Position.Y)
                                {
                                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = -90;
                                    yOffset = -1;
                                }
                                else if (AppData.Session.Data.Defenders[i].Position.Y >= AppData.Session.Data.Attacker.Position.Y + AppData.Session.Data.Attacker.Size.Y)
                                {
                                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = 90;
                                    yOffset = 1;
                                }
                                else
                                {
                                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RotationAngle = 0;
                                }

                                MapobjectPresentator defenderPresentatorRef = AppData.Session.Data.Defenders[i].Presentator;
                                float xLength = AppData.Session.Data.Attacker.Size.X * AppConstants.GridWidth*2;
                                float yLength = AppData.Session.Data.Attacker.Size.Y * AppConstants.GridHeight*2;
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.X = AppData.Session.Data.Attacker.PrimaryWeaponPresentator.X + xOffset * (xLength / 2);
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Y = AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Y + yOffset * (yLength / 2);
                                AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
                            }
                        }
                        // After 1.1 s the attack resolves in BattleResult.
                        if (elapsedTimeStart - LastTimeStateChanged >= attackCycleTime)
                        {
                            AppData.Session.State = InGameStateId.BattleResult;
                        }
                    }
                    break;

                case InGameStateId.BattleDefend:
                    // BattleDefend waits 0.9 s before resolving in BattleResult.
                    if (elapsedTimeStart - LastTimeStateChanged >= 0.9f)
                    {
                        AppData.Session.State = InGameStateId.BattleResult;
                    }
                    break;
                
                case InGameStateId.BattleResult:
                    // The attack sprite is hidden and the normal weapon shown again.
                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Visible = false;
                    AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Visible = true;
                    int surviveCount = 0;
                    // Zero skulls is a miss, shown at the attacker, and no defender is hurt.
                    if (AppData.Session.Data.AttackSkulls == 0)
                    {
                        AppAudio.PlaySfx(SoundId.Miss);
                        App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("Miss!"), AppData.Session.Data.Attacker.Position);
                    }
                    else
                    {
                        bool isHurting = false;
                        bool isBlocking = false;
                        for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                        { 
                            // Shields equal to or above the skulls block. Example: 3 skulls
                            // against 3 shields is blocked, while 4 skulls against 2 shields is
                            // passed to ProccessAttackResults.
                            if (AppData.Session.Data.AttackSkulls <= AppData.Session.Data.DefenseShields[i])
                            {
                                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("Blocked!"), AppData.Session.Data.Defenders[i].Position);
                                isBlocking = true;
                            }
                            else
                            {
                                int attSkulls = AppData.Session.Data.AttackSkulls;
                                // A powered-up attack passes the defender's current health as the
                                // skull count.
                                if (AppData.Session.Data.Attacker.IsPowerUp)
                                {
                                    attSkulls = AppData.Session.Data.Defenders[i].Health;
                                }
                                AppSupportFunctions.ProccessAttackResults(AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[i], attSkulls, AppData.Session.Data.DefenseShields[i]);
                                // Defenders that survive a hit are counted and given a 0.75 s hurt
                                // animation.
                                if (!AppData.Session.Data.Defenders[i].IsDead)
                                {
                                    surviveCount++;
                                    isHurting = true;
                                    AppData.Session.Data.Defenders[i].HurtTimer = 0.75f;
                                }
                            }
                        }
                        AppData.Session.Data.Attacker.IsPowerUp = false;
                        // The shield sound plays once if any defender blocked.
                        if (isBlocking)
                        { 
                            AppAudio.PlaySfx(SoundId.HitShield);
                        }
                    }
                    
                    // Living defenders show their weapon again. Dead ones show neither shield nor
                    // weapon.
                    for (int i = 0; i < AppData.Session.Data.Defenders.Count; ++i)
                    {
                        if (!AppData.Session.Data.Defenders[i].IsDead)
                        {
                            AppData.Session.Data.Defenders[i].PrimaryShieldPresentator.Visible = false;
                            AppData.Session.Data.Defenders[i].PrimaryWeaponPresentator.Visible = true;
                        }
                        else
                        {
                            AppData.Session.Data.Defenders[i].PrimaryShieldPresentator.Visible = false;
                            AppData.Session.Data.Defenders[i].PrimaryWeaponPresentator.Visible = false;
                        }
                    }

                    // The attacker is charged an action point whatever the outcome.
                    AppSupportFunctions.ReduceActionPoint(AppData.Session.Data.Attacker);

                    // The turn is handed on only if resolving the attack left the state at
                    // BattleResult.
                    if (AppData.Session.State == InGameStateId.BattleResult)
                    {
                        AppData.Session.State = InGameStateId.None;
                        if (AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Hero)
                        {
                            AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.Attacker);
                        }
                        else if (AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Monster)
                        {
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
                    }
                    break;

                case InGameStateId.BattleShowHurt:
                    // After 0.75 s of hurt animation, a hero attacker's move ends and a monster
                    // attacker returns to the queue.
                    if (elapsedTimeStart - LastTimeStateChanged >= 0.75f)
                    {
                        AppData.Session.State = InGameStateId.None;
                        if (AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Hero)
                        {
                            AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.Attacker);
                        }
                        else if (AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Monster)
                        {
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
                    }
                    break;
                
                case InGameStateId.ChangeCharacterTurn:
                    // After 0.25 s, NextCharacterTurn becomes both the active object and the turn
                    // owner.
                    if (elapsedTimeStart - LastTimeStateChanged >= 0.25f)
                    {
                        AppData.Session.State = InGameStateId.None;

                        AppData.Session.Data.ActiveMapObject = AppData.Session.Data.NextCharacterTurn;
                        AppData.Session.HeroTurnRef = AppData.Session.Data.NextCharacterTurn;
                    }
                    break;
                
                case InGameStateId.RotateHourglassAndBeginNewTurn:
                    // Entry plays the end-of-turn sound and resets the hourglass to 0. The
                    // rotation at the end of this method turns it 720 degrees per second, reaching
                    // 180 after exactly 0.25 s.
                    if (oldState != InGameStateId.RotateHourglassAndBeginNewTurn)
                    {
						AppAudio.PlaySfx(SoundId.EndofTurn);
						AppData.Session.Data.HourglassRotation = 0.0f;
                    }
					
                    // After those 0.25 s the state returns to None and AdvanceTurn is called.
                    if (elapsedTimeStart - LastTimeStateChanged >= 0.25f)
                    {
                        AppData.Session.State = InGameStateId.None;
                        AppSupportFunctions.AdvanceTurn();
                    }
                    break;
                
                case InGameStateId.GameEvent:
				    break;
                
                case InGameStateId.MoveObjectAnimation:
                    {
					    // The step animation blends at 10.5 per second, or 6 when another hero is
					    // being swapped.
					    float blendSpeed = 10.5f;
                        if (AppData.Session.Data.SwapCharacter != null)
					    {
						     blendSpeed = 6.0f;
					    }
                        AppData.Session.Data.MovementAnimationBlend += elapsedTime * blendSpeed;

				        //animate the character from point A to P
                        float blendAmount = AppData.Session.Data.MovementAnimationBlend;
				        // The position blend is capped at 1, so the sprite stays on the end cell
				        // while the raw blend keeps growing.
				        if(blendAmount >= 1.0f)
                        {
                            blendAmount = 1.0f;
                        }
                        float posX = AppHelpers.Lerp(AppData.Session.Data.MovementAnimationStartPoint.X, 
                                                            AppData.Session.Data.MovementAnimationEndPoint.X,
                                                            blendAmount); 
                        float posY = AppHelpers.Lerp(AppData.Session.Data.MovementAnimationStartPoint.Y, 
                                                            AppData.Session.Data.MovementAnimationEndPoint.Y,
                                                            blendAmount);
				        AppData.Session.Data.ActiveMapObject.SetVisualPositionFromGridPosition(posX, posY);
                        // A swapped hero is drawn moving from SwapPosition to its new grid
                        // position with the same blend.
                        if (AppData.Session.Data.SwapCharacter != null)
					    {
						    float swapPosX = AppHelpers.Lerp(AppData.Session.Data.SwapPosition.X,
												    AppData.Session.Data.SwapCharacter.Position.X,
												    blendAmount);
						    float swapPosY = AppHelpers.Lerp(AppData.Session.Data.SwapPosition.Y,
												    AppData.Session.Data.SwapCharacter.Position.Y,
												    blendAmount);
						    AppData.Session.Data.SwapCharacter.SetVisualPositionFromGridPosition(swapPosX, swapPosY);
					    }

				        //check if transition finished  
                        if(AppData.Session.Data.MovementAnimationBlend >= 1.8f)
                        {
						    AppData.Session.Data.SwapCharacter = null;
						
                            // After a hero's step, fog is rebuilt and traps on the new cell are
                            // checked. A sprung trap stops this code from choosing the next state.
                            if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Hero)
                            {
                                AppFunctionsManager.ComputeHeroVisibility(AppData.Session.Data.ActiveMapObject.MapAreaRef);
                                if (AppSupportFunctions.TriggerTrapsOnMapObjectPosition(AppData.Session.Data.ActiveMapObject))
                                {
                                }
                                else if (AppData.Session.Data.MovementAnimationIsEndAction)
				                {
                                    MapObject heroRef = AppData.Session.Data.ActiveMapObject;
                                    AppData.Session.State = InGameStateId.None;
                                    AppSupportFunctions.CharacterHasMadeHisMove(heroRef);
				                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.MoveHero;
                                }
                            }
                            else if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Monster)
                            {
                                // A monster's final step returns it to the queue, but first
                                // attacks the chosen hero when CanAttack allows. Melee goes to
                                // BattleAttack, and ranged launches a projectile and goes to
                                // Projectiles.
                                if (AppData.Session.Data.MovementAnimationIsEndAction)
                                {
                                    MapObject monsterRef = AppData.Session.Data.ActiveMapObject;
                                    AppData.Session.State = InGameStateId.BeginMonstersTurn;

                                    if (AppData.Session.Data.HeroToBeAttackedByMonster != null && 
                                        AppSupportFunctions.CanAttack(monsterRef, AppData.Session.Data.HeroToBeAttackedByMonster))
                                    {
                                        AppData.Session.Data.Attacker = monsterRef;
                                        AppData.Session.Data.AttackDamageType = monsterRef.DamageTypeFinal;
                                        AppData.Session.Data.IsDefaultAttack = true;
                                        AppData.Session.Data.Defenders.Clear();
                                        AppData.Session.Data.Defenders.Add(AppData.Session.Data.HeroToBeAttackedByMonster);
                                        if (monsterRef.AttackType == AttackType.Melee)
                                        {
                                            AppData.Session.State = InGameStateId.BattleAttack;
                                        }
                                        else
                                        {
                                            AppAudio.PlaySfx(monsterRef.AttackSound);
                                            AppData.Session.State = InGameStateId.Projectiles;
                                            AppData.Session.Data.Projectiles.Clear();
                                            AppSupportFunctions.LaunchProjectile(monsterRef.Position, AppData.Session.Data.HeroToBeAttackedByMonster.Position, monsterRef, AppData.Session.Data.HeroToBeAttackedByMonster, monsterRef.MapAreaRef);
                                        }

                                    }
                                }
                                else
                                {
                                    // A monster with waypoints left returns to MoveMonster for the
                                    // next step.
                                    AppData.Session.State = InGameStateId.MoveMonster;
                                }
                            }
                        }
                    }
                    break;
                
                case InGameStateId.MoveObjectAnimationBacktrack:
					// Backtracking animates with the same blend rule but no swapped sprite.
					float blendSpeed2 = 10.5f;
					if (AppData.Session.Data.SwapCharacter != null)
					{
						blendSpeed2 = 6.0f;
					}
					AppData.Session.Data.MovementAnimationBlend += elapsedTime * blendSpeed2;

				    //animate the character from point A to P
                    float blendAmount2 = AppData.Session.Data.MovementAnimationBlend;
				    if(blendAmount2 >= 1.0f)
                    {
                        blendAmount2 = 1.0f;
                    }
                    float posX2 = AppHelpers.Lerp(AppData.Session.Data.MovementAnimationStartPoint.X, 
                                                        AppData.Session.Data.MovementAnimationEndPoint.X,
                                                        blendAmount2); 
                    float posY2 = AppHelpers.Lerp(AppData.Session.Data.MovementAnimationStartPoint.Y, 
                                                        AppData.Session.Data.MovementAnimationEndPoint.Y,
                                                        blendAmount2);
				    AppData.Session.Data.ActiveMapObject.SetVisualPositionFromGridPosition(posX2, posY2);

				    //check if transition finished
                    if(AppData.Session.Data.MovementAnimationBlend >= 1.8f)
                    {
						AppData.Session.Data.SwapCharacter = null;
                        // After a backtrack step a hero goes back to MoveHeroBacktrack unless a
                        // trap is sprung.
                        if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Hero)
                        {
                            if (AppSupportFunctions.TriggerTrapsOnMapObjectPosition(AppData.Session.Data.ActiveMapObject))
                            {
                            }
                            else
                            {
                                AppData.Session.State = InGameStateId.MoveHeroBacktrack;
                            }
                        }
                    }
                    break;
                
                case InGameStateId.MoveHeroBacktrackBegin:
                    // Backtracking starts 0.1 s after it is requested.
                    if (elapsedTimeStart - LastTimeStateChanged >= 0.1f)
                    {
                        AppData.Session.State = InGameStateId.MoveHeroBacktrack;
                    }
                    break;

                case InGameStateId.MoveHeroBacktrack:
                    {
                        MapObject activeMapObjectRef = AppData.Session.Data.ActiveMapObject;
                        List<GridCell> movementPath = AppData.Session.Data.ActiveMapObjectMovementPath;
                        // Each call takes the next waypoint, moves the hero there with
                        // AlterPosition and starts its animation.
                        if (AppData.Session.Data.MovementWaypointIndex < movementPath.Count)
                        {
                            AppData.Session.Data.MovementAnimationStartPoint = activeMapObjectRef.Position;
                            AppData.Session.Data.MovementAnimationEndPoint = movementPath[AppData.Session.Data.MovementWaypointIndex];
                            AppData.Session.Data.MovementAnimationIsEndAction = true;
                            AppData.Session.Data.MovementAnimationBlend = 0.0f;
                            AppData.Session.State = InGameStateId.MoveObjectAnimationBacktrack;
                            AppSupportFunctions.AlterPosition(activeMapObjectRef, movementPath[AppData.Session.Data.MovementWaypointIndex++]);

                            AppAudio.PlaySfx(SoundId.CharacterMovement);
                        }
                        else
                        {
                            AppData.Session.State = InGameStateId.None;
                            AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.ActiveMapObject, 0, true);
                        }
                    }
                    break;

                case InGameStateId.MoveHeroAsGroupAnimation:
                    {
                        float blendSpeed = 10.5f;
                        if (AppData.Session.Data.SwapCharacter != null)
                        {
                            blendSpeed = 6.0f;
                        }
                        bool isOneAnimationCompleted = false;
                        // All heroes in the group are blended at once. The step ends as soon as
                        // any one of them has a raw blend of 1.8 or more.
                        for (int j = 0; j < AppData.Session.Data.HeroesMovingThisTurn.Count; ++j)
                        {
                            MapObject activeMapObjectRef = AppData.Session.Data.HeroesMovingThisTurn[j].Hero;
                            List<GridCell> movementPath = AppData.Session.Data.HeroesMovingThisTurn[j].Path;
                            int waypointIndex = AppData.Session.Data.HeroesMovingThisTurn[j].WaypointIndex;


                            AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationBlend += elapsedTime * blendSpeed;

                            //animate the character from point A to P
                            float blendAmount = AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationBlend;
                            if (blendAmount >= 1.0f)
                            {
                                blendAmount = 1.0f;
                            }
                            float posX = AppHelpers.Lerp(AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationStartPoint.X,
                                                                AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationEndPoint.X,
                                                                blendAmount);
                            float posY = AppHelpers.Lerp(AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationStartPoint.Y,
                                                                AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationEndPoint.Y,
                                                                blendAmount);
                            activeMapObjectRef.SetVisualPositionFromGridPosition(posX, posY);

                            //check if transition finished
                            if (AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationBlend >= 1.8f)
                            {
                                isOneAnimationCompleted = true;
                            }
                        }
                        if (isOneAnimationCompleted)
                        {
                            AppData.Session.State = InGameStateId.MoveHeroAsGroup;
                        }
                    }
                    break;

                case InGameStateId.MoveHeroAsGroup:
                    {
                        bool oneHeroMoved = false;
                        for (int j = 0; j < AppData.Session.Data.HeroesMovingThisTurn.Count; ++j)
                        {
                            MapObject activeMapObjectRef = AppData.Session.Data.HeroesMovingThisTurn[j].Hero;
                            List<GridCell> movementPath = AppData.Session.Data.HeroesMovingThisTurn[j].Path;
                            int waypointIndex = AppData.Session.Data.HeroesMovingThisTurn[j].WaypointIndex;

                            // Heroes out of moves or actions are skipped, and their animation
                            // points are left as they were.
                            if (activeMapObjectRef.MovesRemaining <= 0 || activeMapObjectRef.ActionsRemaining <= 0)
                            {
                                continue;
                            }

                            oneHeroMoved = true;

                            AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationStartPoint = activeMapObjectRef.Position;
                            AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationEndPoint = movementPath[waypointIndex];
                            AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationBlend = 0.0f;
                            // The hero is charged a movement point and moved. A failed move, no
                            // moves left or the end of its path ends its action and charges an
                            // action point.
                            waypointIndex++;
                            AppSupportFunctions.ReduceMovementPoint(activeMapObjectRef, activeMapObjectRef);
                            if (!AppSupportFunctions.AlterPosition(activeMapObjectRef, movementPath[waypointIndex - 1])
                               || activeMapObjectRef.MovesRemaining <= 0 || waypointIndex >= movementPath.Count)
                            {
                                AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationIsEndAction = true;
                            }
                            else
                            {
                                AppData.Session.Data.HeroesMovingThisTurn[j].MovementAnimationIsEndAction = false;
                            }
                            AppData.Session.Data.HeroesMovingThisTurn[j].WaypointIndex = waypointIndex;
                            AppData.Session.Data.TimeMovementOccured = elapsedTimeStart;
                        }
                        if (oneHeroMoved)
                        {
                            AppData.Session.State = InGameStateId.MoveHeroAsGroupAnimation;
                            AppAudio.PlaySfx(SoundId.CharacterMovement);

                        }
                        else
                        {
                            AppData.Session.State = InGameStateId.None;
                            for (int i = 0; i < AppData.Session.Data.HeroesMovingThisTurn.Count; ++i)
                            {
                                AppSupportFunctions.CharacterHasMadeHisMove(AppData.Session.Data.HeroesMovingThisTurn[i].Hero, 100, true);
                            }
                        }
                    }
                    break;

                case InGameStateId.MoveHero:
                    {
                        MapObject activeMapObjectRef = AppData.Session.Data.ActiveMapObject;
                        List<GridCell> movementPath = AppData.Session.Data.ActiveMapObjectMovementPath;
                        int waypointIndex = AppData.Session.Data.MovementWaypointIndex;
                        bool okToContinueMovement = true;

                        //is result of path-finding we can reach the wanted destination in less than one movement
                        //and we have some attack itamathing in one move or some mixed combination.
                        if (activeMapObjectRef.MovesRemaining <= 0)
                        {
                            okToContinueMovement = false;
                            if (waypointIndex < movementPath.Count)
                            {
                                MapObject destinationObject = null;
                                bool isTargetInRange = false;
                                bool isTargetVisible = false;
                                TileInteractionId interactionId = AppSupportFunctions.DetermineInteractionTypeWithTile(activeMapObjectRef, movementPath[movementPath.Count - 1], ref destinationObject, ref isTargetVisible, ref isTargetInRange);
                                if (interactionId != TileInteractionId.DoNothing)
                                {
                                    okToContinueMovement = true;
                                }
                                else
                                {
                                    if (AppData.Session.Data.SpellToCast != null ||
                                        (AppSupportFunctions.TileHasEnemyUnit(activeMapObjectRef, movementPath[movementPath.Count - 1]) && activeMapObjectRef.AttackType == AttackType.Ranged))
                                    {
                                        if (!isTargetVisible)
                                        {
                                            ScriptComponent.CharacterTalk(activeMapObjectRef, "I can't see from here!");
                                        }
                                        else if (!isTargetInRange)
                                        {
                                            ScriptComponent.CharacterTalk(activeMapObjectRef, "The taget is too far away!");
                                        }
                                        
                                    }
                                }
                            }
                        }

                        if (okToContinueMovement == true)
                        {
                            // As in PerformActionOnTile, the first spellDisarmTrap item found is
                            // the one a disarm uses.
                            ItemHolder disarmTrapHolder = null;
                            for (int i = 0; i < activeMapObjectRef.Items.Count; ++i)
                            {
                                if (activeMapObjectRef.Items[i].Object.Id == "spellDisarmTrap")
                                {
                                    disarmTrapHolder = activeMapObjectRef.Items[i];
                                    break;
                                }
                            }

                            MapObject destinationObject = null;
                            // The interaction is judged on the path's last cell, whichever
                            // waypoint the hero is on.
                            TileInteractionId interactionId = AppSupportFunctions.DetermineInteractionTypeWithTile(activeMapObjectRef, movementPath[movementPath.Count - 1], ref destinationObject);
                            // A ranged attack on the last cell is carried out at once, before any
                            // step is walked.
                            if (interactionId == TileInteractionId.Attack && activeMapObjectRef.AttackType == AttackType.Ranged)
                            {
                                AppSupportFunctions.PerformActionOnTile(activeMapObjectRef, movementPath[waypointIndex++], destinationObject, interactionId);
                            }
                            else if (interactionId == TileInteractionId.CastSpell)
                            {
                                AppData.Session.State = InGameStateId.None;
                                bool spellSuccess = AppSupportFunctions.CastSpell(activeMapObjectRef, AppData.Session.Data.SpellTargets, AppData.Session.Data.SpellToCast, AppData.Session.Data.SpellHolderToCast, false);
                                if (spellSuccess)
                                {
                                    AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                    AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                                } 
                            }
                            else if (interactionId == TileInteractionId.DisarmTrap && disarmTrapHolder == null)
                            {
                                int random = AppData.Session.Random.Next(0, 3);
                                if (random == 0)
                                {
                                    ScriptComponent.CharacterTalk(activeMapObjectRef, "I can't disarm traps!");
                                }
                                else if (random == 1)
                                {
                                    ScriptComponent.CharacterTalk(activeMapObjectRef, "I don't have the skills for that!");
                                }
                                else if (random == 2)
                                {
                                    ScriptComponent.CharacterTalk(activeMapObjectRef, "I don't know anything about disarming traps!.");
                                }

                                AppData.Session.State = InGameStateId.None;
                                AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                            }
                            else if (waypointIndex >= movementPath.Count - 1)
                            {
                                if (interactionId == TileInteractionId.CastSpell)
                                {
                                    AppData.Session.State = InGameStateId.None;
                                    bool spellSuccess = AppSupportFunctions.CastSpell(activeMapObjectRef, AppData.Session.Data.SpellTargets, AppData.Session.Data.SpellToCast, AppData.Session.Data.SpellHolderToCast, false);
                                    if (spellSuccess)
                                    {
                                        AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                        AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                                    }
                                    else
                                    {
                                        AppSupportFunctions.ReduceMovementPoint(activeMapObjectRef, activeMapObjectRef);
                                    }
                                }
                                else if (interactionId == TileInteractionId.DisarmTrap)
                                {
                                    for (int i = 0; i < activeMapObjectRef.Items.Count; ++i)
                                    {
                                        if (activeMapObjectRef.Items[i].Object.Id == "spellDisarmTrap")
                                        {
                                            AppSupportFunctions.CastSpell(activeMapObjectRef, new GridCell[] { movementPath[movementPath.Count - 1] }, activeMapObjectRef.Items[i].Object.GetComponent<SpecialPowerComponent>(), activeMapObjectRef.Items[i], false);
                                            break;
                                        }
                                    }
                                }
                                //if last waypoint is an enemy - perform attack action
                                else if (interactionId == TileInteractionId.Attack)
                                {
                                    // An attack on the last cell is made from here, without
                                    // stepping onto the enemy's cell.
                                    AppSupportFunctions.PerformActionOnTile(activeMapObjectRef, movementPath[waypointIndex++], destinationObject, interactionId);
                                }
                                else if (interactionId == TileInteractionId.EnterStairs)
                                {
                                    // Stairs zero the actions, call ReduceActionPoint and hand the
                                    // hero to HeroEnterStairs with the stairs object.
                                    AppData.Session.State = InGameStateId.None;
                                    activeMapObjectRef.ActionsRemaining = 0;
                                    AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                    AppSupportFunctions.HeroEnterStairs(activeMapObjectRef, destinationObject);
                                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.None;
                                    // Any other interaction costs an action point, is performed on
                                    // the last cell, rebuilds fog and ends the move.
                                    if (interactionId != TileInteractionId.DoNothing && interactionId != TileInteractionId.EnterStairs)
                                    {
                                        AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                        AppSupportFunctions.PerformActionOnTile(activeMapObjectRef, movementPath[waypointIndex++], destinationObject, interactionId);
                                        AppFunctionsManager.ComputeHeroVisibility(AppData.Session.Data.ActiveMapObject.MapAreaRef);
                                        AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                                    }
                                    else
                                    {
                                        //if tile we step is friendly do not stop there and look for possible interaction
                                        bool isFriendlyChar = AppSupportFunctions.IsFriendlyCharacterOnTile(activeMapObjectRef.MapAreaRef, movementPath[movementPath.Count - 1],
                                                                    activeMapObjectRef);

                                        // A plain step onto the last cell stops when that cell is
                                        // blocked by something other than a friendly character.
                                        if (AppSupportFunctions.IsTilePathBlocked(activeMapObjectRef.MapAreaRef, movementPath[movementPath.Count - 1]) && !isFriendlyChar)
                                        {
                                            AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                            AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                                        }
                                        else
                                        {
                                            AppData.Session.Data.MovementAnimationStartPoint = activeMapObjectRef.Position;
                                            AppData.Session.Data.MovementAnimationEndPoint = movementPath[waypointIndex];
                                            AppData.Session.Data.MovementAnimationIsEndAction = true;
                                            AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                            AppData.Session.State = InGameStateId.MoveObjectAnimation;

                                            //find if there is a character on the target tile and swap it with us
                                            List<MapObject> tileList = AppSupportFunctions.TilesAt(movementPath[waypointIndex], activeMapObjectRef.MapAreaRef);
                                            for (int i = 0; i < tileList.Count; ++i)
                                            {
                                                if (tileList[i].CharacterType == CharacterTypeId.Hero && !tileList[i].IsDead)
                                                {
                                                    AppData.Session.Data.SwapCharacter = tileList[i];
                                                    AppData.Session.Data.SwapPosition = tileList[i].Position;
                                                    AppSupportFunctions.AlterPosition(tileList[i], activeMapObjectRef.Position);
                                                    break;
                                                }
                                            }
                                            // The final step charges both a movement point and an
                                            // action point.
                                            AppSupportFunctions.ReduceMovementPoint(activeMapObjectRef, activeMapObjectRef);
                                            AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                            AppSupportFunctions.AlterPosition(activeMapObjectRef, movementPath[waypointIndex++]);
                                            AppAudio.PlaySfx(SoundId.CharacterMovement);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A middle step stops the walk when the next cell is blocked by
                                // something other than a friendly character. The move ends with a
                                // message.
                                bool isFriendlyChar = AppSupportFunctions.IsFriendlyCharacterOnTile(activeMapObjectRef.MapAreaRef, movementPath[waypointIndex], activeMapObjectRef);
                                if (AppSupportFunctions.IsTilePathBlocked(activeMapObjectRef.MapAreaRef, movementPath[waypointIndex]) && !isFriendlyChar)
                                {
                                    AppData.Session.State = InGameStateId.None;
                                    AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                    AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                                    ScriptComponent.CharacterTalk(activeMapObjectRef, "My path is blocked, i can't walk any further!");
                                }
                                else
                                {
                                    AppData.Session.Data.MovementAnimationStartPoint = activeMapObjectRef.Position;
                                    AppData.Session.Data.MovementAnimationEndPoint = movementPath[waypointIndex];
                                    AppSupportFunctions.ReduceMovementPoint(activeMapObjectRef, activeMapObjectRef);
                                    // A failed position change ends the action after the
                                    // animation. A successful one lets MoveObjectAnimation come
                                    // back here for the next waypoint.
                                    if (!AppSupportFunctions.AlterPosition(activeMapObjectRef, movementPath[waypointIndex++]))
                                    {
                                        AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                        AppData.Session.Data.MovementAnimationIsEndAction = true;
                                    }
                                    else
                                    {
                                        AppData.Session.Data.MovementAnimationIsEndAction = false;
                                    }
                                    AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                    AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                    AppData.Session.Data.MovementWaypointIndex = waypointIndex;
                                    AppData.Session.Data.TimeMovementOccured = elapsedTimeStart;
                                    AppAudio.PlaySfx(SoundId.CharacterMovement);
                                }
                            }
                        }
                        else
                        {
                            // A hero that cannot continue is charged an action point and its move
                            // ends.
                            bool needAdditionalError = false;
                            if (!needAdditionalError)
                            {
                                AppData.Session.State = InGameStateId.None;
                                AppSupportFunctions.ReduceActionPoint(activeMapObjectRef);
                                AppSupportFunctions.CharacterHasMadeHisMove(activeMapObjectRef);
                            }
                        }
                    }
				    break;
                case InGameStateId.ScrollToPointofIntrest:
                    break;

                case InGameStateId.MoveMonster:
                    {
                        MapObject activeMapObjectRef = AppData.Session.Data.ActiveMapObject;
                        List<GridCell> movementPath = AppData.Session.Data.ActiveMapObjectMovementPath;
                        int waypointIndex = AppData.Session.Data.MovementWaypointIndex;
                        bool doAbort = false;

                        // A monster that died during its move hands the turn to the next monster.
                        if (activeMapObjectRef.IsDead)
                        {
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
                        else
                        {
                            // Each call charges one movement point. With none left the walk
                            // aborts.
                            if (activeMapObjectRef.MovesRemaining > 0)
                            {
                                AppSupportFunctions.ReduceMovementPoint(activeMapObjectRef, activeMapObjectRef);

                                //is there any hero to attack?
                                if (AppData.Session.Data.HeroToBeAttackedByMonster != null && activeMapObjectRef.Attack > 0 &&
                                    AppSupportFunctions.CanAttack(activeMapObjectRef, AppData.Session.Data.HeroToBeAttackedByMonster)
                                    && activeMapObjectRef.ActionsRemaining > 0)
                                {
                                    AppData.Session.Data.Attacker = activeMapObjectRef;
                                    AppData.Session.Data.AttackDamageType = activeMapObjectRef.DamageTypeFinal;
                                    AppData.Session.Data.IsDefaultAttack = true;
                                    AppData.Session.Data.Defenders.Clear();
                                    AppData.Session.Data.Defenders.Add(AppData.Session.Data.HeroToBeAttackedByMonster);
                                    if (activeMapObjectRef.AttackType == AttackType.Melee)
                                    {
                                        AppData.Session.State = InGameStateId.BattleAttack;
                                    }
                                    else
                                    {
                                        AppAudio.PlaySfx(activeMapObjectRef.AttackSound);
                                        AppData.Session.State = InGameStateId.Projectiles;
                                        AppData.Session.Data.Projectiles.Clear();
                                        AppSupportFunctions.LaunchProjectile(activeMapObjectRef.Position, AppData.Session.Data.HeroToBeAttackedByMonster.Position, activeMapObjectRef, AppData.Session.Data.HeroToBeAttackedByMonster, activeMapObjectRef.MapAreaRef);
                                    }
                                }
                                else
                                {
                                    //target is on the path but next target is out of sight - abort
                                    if (AppSupportFunctions.IsTilePathBlockedForUnit(activeMapObjectRef.MapAreaRef, movementPath[waypointIndex], activeMapObjectRef))
                                    {
                                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                                        doAbort = true;
                                    }
                                    else
                                    {
                                        AppData.Session.Data.MovementAnimationStartPoint = activeMapObjectRef.Position;
                                        AppData.Session.Data.MovementAnimationEndPoint = movementPath[waypointIndex];
                                        // A failed position change also aborts. Reaching the last
                                        // waypoint plays a final step that may end in an attack.
                                        if (!AppSupportFunctions.AlterPosition(activeMapObjectRef, movementPath[waypointIndex++]))
                                        {
                                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                                            doAbort = true;
                                        }
                                        //if there is no more motion points play attack action
                                        else if (waypointIndex >= movementPath.Count)
                                        {
                                            AppData.Session.Data.MovementAnimationIsEndAction = true;
                                            AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                            AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                            AppAudio.PlaySfx(SoundId.CharacterMovement);
                                            App.Singleton.MainPage.GameControl.MapControl.CenterToObject(activeMapObjectRef, CenterAnimationId.Slow);
                                        }
                                        //if no end game action then just move
                                        else if (AppData.Session.State == InGameStateId.MoveMonster)
                                        {
                                            App.Singleton.MainPage.GameControl.MapControl.CenterToObject(activeMapObjectRef, CenterAnimationId.Slow);
                                            AppAudio.PlaySfx(SoundId.CharacterMovement);
                                            AppData.Session.Data.MovementAnimationIsEndAction = false;
                                            AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                            AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                            AppData.Session.Data.MovementWaypointIndex = waypointIndex;
                                            AppData.Session.Data.TimeMovementOccured = elapsedTimeStart;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                doAbort = true;
                                AppData.Session.State = InGameStateId.BeginMonstersTurn;
                            }
                            // An aborted walk drops any pending spell, its holder and its targets.
                            if (doAbort)
                            {
                                AppData.Session.Data.SpellToCast = null;
                                AppData.Session.Data.SpellHolderToCast = null;
                                AppData.Session.Data.SpellTargets = null;
                            }
                            break;
                        }
                    }
                    break;

                case InGameStateId.BeginMonstersTurn:
                    // On entry the last monster in AppData.MonstersAIQueue is removed and becomes
                    // active, and the camera turns to it with a signal. An empty queue ends the
                    // enemy turn through EndMinions.
                    if (oldState != AppData.Session.State)
                    {
                        if (AppData.MonstersAIQueue.Count > 0)
                        {
                            MapObject mapObject = AppData.MonstersAIQueue[AppData.MonstersAIQueue.Count - 1];
                            AppData.MonstersAIQueue.RemoveAt(AppData.MonstersAIQueue.Count - 1);
                            AppData.Session.Data.ActiveMapObject = mapObject;

                            App.Singleton.MainPage.GameControl.MapControl.CenterToObject(mapObject, CenterAnimationId.Default);
                            App.Singleton.MainPage.GameControl.MapControl.SignalAlpha(mapObject);
                        }
                        else
                        {
                            AppData.Session.State = InGameStateId.EndMinions;
                        }
                    }
                    else if (elapsedTimeStart - LastTimeStateChanged >= 0.8f)
                    {
                        //after a minion has built an "intent animation" on scene, then we calculate his actions
                        AppData.Session.State = InGameStateId.CalculateNextMonsterAI;
                    }
                    break;
                case InGameStateId.BeginCompanions:
                    {
                        MapObject heroLeader = AppData.Session.LeaderHeroRef;
                        MapObject activeHero = null;
                        // The companion acting is the first hero that is not blocking, not the
                        // leader, has an action left and is alive in the dungeon. Finding none, or
                        // having no leader, throws.
                        for (int i = 0; i < AppData.Session.HeroRefs.Count; ++i)
                        {
                            if (AppData.Session.HeroRefs[i].IsBlockingAttacksThisTurn)
                            {
                                continue;
                            }
                            if (AppData.Session.HeroRefs[i] == AppData.Session.LeaderHeroRef)
                            {
                                continue;
                            }
                            if (AppData.Session.HeroRefs[i].ActionsRemaining > 0
                                && !AppData.Session.HeroRefs[i].IsExitedDungeon && !AppData.Session.HeroRefs[i].IsDead)
                            {
                                activeHero = AppData.Session.HeroRefs[i];
                                break;
                            }
                        }
                        if (activeHero == null || heroLeader == null)
                        {
                            throw new Exception("must never come here, check at charactermadehismove if we are allowed to come to this state"); //should never come here
                        }

                        AppData.Session.Data.ActiveMapObject = activeHero;
                        // The first call only selects the companion. It acts 0.1 s later.
                        if (AppData.Session.State != oldState)
                        {
                        }
                        else if (elapsedTimeStart - LastTimeStateChanged >= 0.1f)
                        {
                            // A companion that can attack its nearest monster does so. Melee goes
                            // to BattleAttack, and ranged launches a projectile.
                            MapObject closestMonster = AppSupportFunctions.HeroFindNearestMonsterToAttack(activeHero);
                            if (closestMonster != null && AppSupportFunctions.CanAttack(activeHero, closestMonster))
                            {
                                AppData.Session.Data.Attacker = activeHero;
                                AppData.Session.Data.AttackDamageType = activeHero.DamageType;
                                AppData.Session.Data.IsDefaultAttack = true;
                                AppData.Session.Data.Defenders.Clear();
                                AppData.Session.Data.Defenders.Add(closestMonster);
                                if (activeHero.AttackType == AttackType.Melee)
                                {
                                    AppData.Session.State = InGameStateId.BattleAttack;
                                }
                                else
                                {
                                    AppAudio.PlaySfx(activeHero.AttackSound);
                                    AppData.Session.State = InGameStateId.Projectiles;
                                    AppData.Session.Data.Projectiles.Clear();
                                    AppSupportFunctions.LaunchProjectile(activeHero.Position, closestMonster.Position, activeHero, closestMonster, activeHero.MapAreaRef);
                                }
                            }
                            else if (activeHero.Position + new GridCell(1, 0) == heroLeader.Position || 
                                    activeHero.Position + new GridCell(-1, 0) == heroLeader.Position || 
                                    activeHero.Position + new GridCell(0, 1) == heroLeader.Position || 
                                    activeHero.Position + new GridCell(0, -1) == heroLeader.Position ||
                                    activeHero.Position == heroLeader.Position)
                            {
                                AppData.Session.State = InGameStateId.None;
                                AppSupportFunctions.ReduceActionPoint(activeHero);
                                AppSupportFunctions.CharacterHasMadeHisMove(activeHero);
                            }
                            else
                            {
                                List<PathFinderNode> pathNodes = new List<PathFinderNode>();
                                //next try to find aligned to obstacle or other monster position
                                FunctionResultId aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(activeHero.MapAreaRef,
                                    activeHero, heroLeader.Position, activeHero.Position, false, 
                                    activeHero.MovesRemaining, false, ref pathNodes, false);
                                bool foundPathToTarget = false;
                                if (aStarResult == FunctionResultId.Succesfull)
                                {
                                    foundPathToTarget = true;
                                }
                                else
                                {
                                    //if fail to find unaligned path find something that ignores object blocks at the goal
                                    aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(activeHero.MapAreaRef,
                                        activeHero, heroLeader.Position, activeHero.Position, false,
                                        activeHero.MovesRemaining, true, ref pathNodes, false);
                                    if (aStarResult == FunctionResultId.Succesfull)
                                    {
                                        foundPathToTarget = true;
                                    }
                                }
                                if (foundPathToTarget)
                                {
                                    List<GridCell> path = new List<GridCell>(pathNodes.Count);
                                    for (int i = 1; i < pathNodes.Count - 1; ++i)
                                    {
                                        path.Add(new GridCell(pathNodes[i].X + activeHero.MapAreaRef.X, pathNodes[i].Y + activeHero.MapAreaRef.Y));
                                    }

                                    AppData.Session.Data.LastPathHeroMoved.Clear();
                                    AppData.Session.Data.LastPathHeroMoved.Add(new GridCell(activeHero.MapAreaRef.X + pathNodes[0].X, activeHero.MapAreaRef.Y + pathNodes[0].Y));
                                    AppData.Session.Data.LastPathHeroMoved.AddRange(path);
                                    AppData.Session.Data.ActiveMapObject = activeHero;
                                    AppData.Session.Data.ActiveMapObjectMovementPath = path;
                                    AppData.Session.Data.MovementWaypointIndex = 0;
                                    // The move is marked AI-controlled and walked by MoveHero.
                                    // With no path the companion is charged an action point and
                                    // its move ends.
                                    AppData.Session.Data.IsHeroAIControlled = true;
                                    AppData.Session.State = InGameStateId.MoveHero;
                                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.None;
                                    AppSupportFunctions.ReduceActionPoint(activeHero);
                                    AppSupportFunctions.CharacterHasMadeHisMove(activeHero);
                                }
                            }
                        }

                    }
                    break;
                case InGameStateId.CalculateNextMonsterAI:
                    if (AppData.Session.Data.ActiveMapObject != null)
                    {
					    MapObject monsterRef = AppData.Session.Data.ActiveMapObject;

                        // The active monster picks a hero with MonsterFindNearestHeroToAttack.
                        // With none, the turn goes to the next monster.
                        AppData.Session.Data.HeroToBeAttackedByMonster = AppSupportFunctions.MonsterFindNearestHeroToAttack(monsterRef);

                        if (AppData.Session.Data.HeroToBeAttackedByMonster == null)
                        {
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
				        else if(AppSupportFunctions.CanAttack(monsterRef, AppData.Session.Data.HeroToBeAttackedByMonster) &&
                                monsterRef.ActionsRemaining > 0)
                        {
                            AppData.Session.Data.Attacker = monsterRef;
                            AppData.Session.Data.AttackDamageType = monsterRef.DamageTypeFinal;
                            AppData.Session.Data.IsDefaultAttack = true;
                            AppData.Session.Data.Defenders.Clear();
                            AppData.Session.Data.Defenders.Add(AppData.Session.Data.HeroToBeAttackedByMonster);
                            if (monsterRef.AttackType == AttackType.Melee)
                            {
						    AppData.Session.State = InGameStateId.BattleAttack;
                            }
                            else
					        {
                                AppAudio.PlaySfx(SoundId.MonsterAttack);
						        AppData.Session.State = InGameStateId.Projectiles;
						        AppData.Session.Data.Projectiles.Clear();
						        AppSupportFunctions.LaunchProjectile(monsterRef.Position, AppData.Session.Data.HeroToBeAttackedByMonster.Position, monsterRef, AppData.Session.Data.HeroToBeAttackedByMonster, monsterRef.MapAreaRef);
					        }
                        }
                        else
                        {
					        //find closest path
                            List<GridCell> cellList = new List<GridCell>();
							List<MapObject> heroes = new List<MapObject>();
							// FindBestSpotToAttackAHero fills two parallel lists: cellList[i] is
							// an attack spot for heroes[i]. The target changes to the hero
							// whose spot is reached first.
							AppSupportFunctions.FindBestSpotToAttackAHero(monsterRef, cellList, heroes);

                            FunctionResultId aStarResult;
					        List<GridCell> path = null;
							List<PathFinderNode> pathNodes = new List<PathFinderNode>();
							bool foundFinalPath = false;
							// Attack spots are tried in list order. The first reachable spot sets
							// the path, keeping the spot as the last waypoint, and its hero
							// becomes the target.
							for(int i = 0; i < cellList.Count; ++i)
							{
								aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(monsterRef.MapAreaRef,
										monsterRef, cellList[i], monsterRef.Position, false, 
                                        monsterRef.MovesRemaining, false, false, ref pathNodes, false);
								if(aStarResult == FunctionResultId.Succesfull)
								{
                                    path = new List<GridCell>(pathNodes.Count);
                                    for (int j = 1; j < pathNodes.Count; ++j)
                                    {
                                        path.Add(new GridCell(pathNodes[j].X + monsterRef.MapAreaRef.X, pathNodes[j].Y + monsterRef.MapAreaRef.Y));
                                    }
									AppData.Session.Data.HeroToBeAttackedByMonster = heroes[i];
									foundFinalPath = true;
									break;
								}
							}

                            if(foundFinalPath == false)
							{
                                // Without a reachable spot, a path towards the hero's own cell is
                                // searched with a different flag set, and its last node, the
                                // hero's cell, is dropped.
                                aStarResult = AppSupportFunctions.FindAStarPathBetweenTiles(monsterRef.MapAreaRef,
                                        monsterRef, AppData.Session.Data.HeroToBeAttackedByMonster.Position, monsterRef.Position, false, 
                                        monsterRef.MovesRemaining, true, ref pathNodes, false);
                                if(aStarResult == FunctionResultId.Succesfull)
								{
                                    path = new List<GridCell>(pathNodes.Count);
                                    for (int j = 1; j < pathNodes.Count - 1; ++j)
                                    {
                                        path.Add(new GridCell(pathNodes[j].X + monsterRef.MapAreaRef.X, pathNodes[j].Y + monsterRef.MapAreaRef.Y));
                                    }
									foundFinalPath = true;
								}
                            }

							// A path with at least one waypoint starts MoveMonster from waypoint
							// 0.
							if(foundFinalPath && path.Count > 0)
                            {
                                AppData.Session.Data.ActiveMapObject = monsterRef;
                                AppData.Session.Data.ActiveMapObjectMovementPath = path;
                                AppData.Session.Data.MovementWaypointIndex = 0;
                                AppData.Session.State = InGameStateId.MoveMonster;
                            }
                            else
                            {

                                // With no path at all, or one with no step left, such as
                                // beside a hero it cannot attack, the turn goes to the next
                                // monster.
                                AppData.Session.State = InGameStateId.BeginMonstersTurn;
                               
                            }
                        }
                    }
				    else
				    {
					    // With no active monster, the next turn begins through the hourglass
					    // state.
					    AppData.Session.State = InGameStateId.RotateHourglassAndBeginNewTurn;
				    }
                    break;
                case InGameStateId.PlayersPlaying:
                    break;
                case InGameStateId.FinalBossDefeated:
                    // On entry the kill timer restarts at 0. Each 0.35 s afterwards one awake,
                    // living monster in the first hero's area is killed.
                    if (oldState != InGameStateId.FinalBossDefeated)
                    {
                        this.StateTimerHelper = 0.0f;
                    }
                    else
                    { 
                        this.StateTimerHelper += elapsedTime; 
                        if (this.StateTimerHelper >= 0.35f)
                        {
                            this.StateTimerHelper = 0;
                            //kill 1 monster, show dialogue at last
                            bool allmonstersdead = true;
                            for (int i = 0; i < AppData.Session.HeroRefs[0].MapAreaRef.MapObjects.Count; ++i)
                            {
                                MapObject obj = AppData.Session.HeroRefs[0].MapAreaRef.MapObjects[i];
                                if (obj.CharacterType != CharacterTypeId.Monster || obj.Type != MapObjectType.Character)
                                {
                                    continue;
                                }
                                if (!obj.IsMonsterAwake)
                                {
                                    continue;
                                }
                                if (obj.IsDead == false)
                                {
                                    allmonstersdead = false;
                                    AppSupportFunctions.KillCharacter(obj);
                                    break;
                                }
                            }
                            // When no awake living monster remains, a fixed seven-line Azkallor
                            // dialogue starts from its first line with no script attached, and
                            // GameEnded is set.
                            if (allmonstersdead == true)
                            {
                                AppData.Session.State = InGameStateId.Dialogue;
                                AppData.Session.Data.DialogueSpeeches.Clear();
                                AppData.Session.Data.DialogueSpeechIndex = 0;
                                AppData.Session.Data.SpeechStarted = false;
                                AppData.Session.Data.Script = null;
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="Pathetic fools..."     });
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="You fell victim to your own success..." });
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="While you were so eagerly trying to seal this dungeon" });
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="my minions from the north have launched an attack on your castle" });
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="and butchered everyone."              });
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="Your king is dead."                        });
                                AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text="Enjoy your moment of victory..."           });
                                AppData.Session.Data.GameEnded = true;
                            }
                        }
                    }
                    break;
                case InGameStateId.VictoryScreen:
                    // On entry the victory layout is set up, the mirror of the defeat layout, and
                    // the victory sound plays.
                    if (oldState != InGameStateId.VictoryScreen)
                    {
                        App.Singleton.MainPage.GameControl.VictoryScreen.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness(0, 720, 0, 0);

                        App.Singleton.MainPage.GameControl.DefeatImage.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.QuitToMenuButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.ReplayLevelButton.Parent.Visibility = Visibility.Collapsed;

                        App.Singleton.MainPage.GameControl.VictoryImage.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.TravelVillageTextButton.Parent.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.PlayAgainButton.Parent.Visibility = Visibility.Visible;

                        AppAudio.PlaySfx(SoundId.Victory);

                        // The reported score adds this level's Score to the carried TotalScore.
                        GameScript.Singleton.ReportScore(AppData.Session.TotalScore + AppData.Session.Score);
                        
                        Thickness thicknessA = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin;
                        ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin = new Thickness(thicknessA.Left, 0, thicknessA.Right, thicknessA.Bottom);
                        Thickness thicknessB = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin;
                        ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin = new Thickness(thicknessB.Left, 0, thicknessB.Right, thicknessB.Bottom);
                    
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Visibility = Visibility.Collapsed;

                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue = 0.0f;

                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue = 0.0f;

                        App.Singleton.MainPage.GameControl.Star1Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star2Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star3Full.Visibility = Visibility.Collapsed;
                        // One star is shown per lucky star found, up to three. Example: 2 found
                        // shows the first two stars.
                        if (AppData.Session.LuckyStarsFound > 0)
                        {
                            App.Singleton.MainPage.GameControl.Star1Full.Visibility = Visibility.Visible;
                        }

                        if (AppData.Session.LuckyStarsFound > 1)
                        {
                            App.Singleton.MainPage.GameControl.Star2Full.Visibility = Visibility.Visible;
                        }

                        if (AppData.Session.LuckyStarsFound > 2)
                        {
                            App.Singleton.MainPage.GameControl.Star3Full.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    { 
                        // Later calls fade in and slide the panel and buttons exactly as in
                        // DeathGameOver.
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity += elapsedTime * 1.25f;

                        if (App.Singleton.MainPage.GameControl.VictoryScreen.Opacity >= 1.0f)
                        {
                            App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 1.0f;
                            App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMax();
                           
                            float offset = AppHelpers.Lerp(720, 0, App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue);
                            App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness(0, offset, 0, 0);
                            
                            if (App.Singleton.MainPage.GameControl.VictoryCanvas.Margin.Top == 0.0f)
                            {
                                App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Visible;
                                App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Visibility = Visibility.Visible;
                                App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMax();
                                float button1 = AppHelpers.Lerp(0, 312, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue);
                                float button2 = AppHelpers.Lerp(0, 573, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue);

                                Thickness thickness1 = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin;
                                ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent).Margin = new Thickness(thickness1.Left, button1, thickness1.Right, 0);

                                Thickness thickness2 = ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin;
                                ((Grid)App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent).Margin = new Thickness(thickness2.Left, button2, thickness2.Right, 0);
                            }
                        }
                    }
                    break;
            }
            // Every call turns the hourglass by 720 degrees per second until it reaches 180, where
            // it is clamped. RotateHourglassAndBeginNewTurn resets it to 0.
            if (AppData.Session.Data.HourglassRotation < 180.0f)
            {
                AppData.Session.Data.HourglassRotation += elapsedTime * 180.0f * 4.0f;
                if (AppData.Session.Data.HourglassRotation >= 180.0f)
                {
                    AppData.Session.Data.HourglassRotation = 180.0f;
                }
            }
        } 
        
	}
}
