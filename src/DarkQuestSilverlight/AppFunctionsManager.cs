using System;
using System.Collections.Generic;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Static front of the custom functions in AppFunctions: each typed call packs its arguments
    /// into a Variables the way the custom function of the same name unpacks them.
    /// </summary>
    public static class AppFunctionsManager
    {
        public static void Update(float elapsedTime, float elapsedTimeStart) { throw new NotImplementedException(); }
        public static void AddComponentUpdate(IComponentUpdate component) { throw new NotImplementedException(); }
        public static void RemoveComponentUpdate(IComponentUpdate component) { throw new NotImplementedException(); }
        public static void LoadMainMenu() { throw new NotImplementedException(); }
        public static void LoadEditor() { throw new NotImplementedException(); }
        public static void LoadCutscene(CutsceneId id) { throw new NotImplementedException(); }
        public static void LoadGame(object a, object b, object c, bool d, bool e) { throw new NotImplementedException(); }
        public static void LoadMultiplayerGame(object a, object b, object c, bool d, bool e) { throw new NotImplementedException(); }
        public static void LeaveTavernAndStartAdventure() { throw new NotImplementedException(); }
        public static void PerformActionOnTile(MapObject character, GridCell cell) { throw new NotImplementedException(); }
        public static void ComputeHeroVisibility(MapArea area) { throw new NotImplementedException(); }
        public static void EndofTurn() { throw new NotImplementedException(); }
        public static void MoveMonsterInMap(MapObject monster, List<GridCell> path) { throw new NotImplementedException(); }
        public static void CastSpell(MapObject caster, SpecialPowerComponent power, ItemHolder holder) { throw new NotImplementedException(); }
        public static void CastSpell(MapObject caster, SpecialPowerComponent power, ItemHolder holder, GridCell[] targets) { throw new NotImplementedException(); }
        public static void ContinueDialogue() { throw new NotImplementedException(); }
        public static void RollSkull() { throw new NotImplementedException(); }
        public static void DiceRoll(int number) { throw new NotImplementedException(); }
        public static void StopInteracting(MapObject character) { throw new NotImplementedException(); }
        public static void PurchaseItem(MapObject hero, GameObject item) { throw new NotImplementedException(); }
        public static void SellItem(MapObject hero, ItemHolder item) { throw new NotImplementedException(); }
    }
}
