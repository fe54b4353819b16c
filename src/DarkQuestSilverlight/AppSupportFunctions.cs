using System;
using System.Collections.Generic;
using System.Windows;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// The game rules the custom functions, the scripts and the controls call: turns, combat,
    /// powers, tiles, path finding and the factories of maps, heroes and objects.
    /// </summary>
    public static class AppSupportFunctions
    {
        public static void AdvanceTurn() { throw new NotImplementedException(); }
        public static bool AlterPosition(MapObject mapObject, GridCell cell) { throw new NotImplementedException(); }
        public static bool AlterPosition(MapObject mapObject, GridCell cell, MapArea area) { throw new NotImplementedException(); }
        public static bool AreCellsWithinMaxRange(GridCell a, GridCell b, int range, bool allowDiagonals) { throw new NotImplementedException(); }
        public static bool AreEnemies(string teamA, string teamB) { throw new NotImplementedException(); }
        public static bool AreEnemies(MapObject a, MapObject b) { throw new NotImplementedException(); }
        public static bool AreFriends(string teamA, string teamB) { throw new NotImplementedException(); }
        public static void AttackCharacter(MapObject attacker, MapObject defender, int a, int b) { throw new NotImplementedException(); }
        public static void BeginAzkallorIntervention(MapObject character, AzkallorInterventionId id) { throw new NotImplementedException(); }
        public static bool CanAttack(MapObject attacker, MapObject defender) { throw new NotImplementedException(); }
        public static bool CastSpell(MapObject caster, GridCell[] targets, SpecialPowerComponent power, ItemHolder holder, bool ignoreRange) { throw new NotImplementedException(); }
        public static void CharacterHasMadeHisMove(MapObject character) { throw new NotImplementedException(); }
        public static void CharacterHasMadeHisMove(MapObject character, int a, bool b) { throw new NotImplementedException(); }
        public static void CheckForEncyclopediaItem(TutorialEncyclopediaId id) { throw new NotImplementedException(); }
        public static MapObject CreateHeroCharacter(string id) { throw new NotImplementedException(); }
        public static ItemHolder CreateHolderPower(string id, MapObject hero) { throw new NotImplementedException(); }
        public static Map CreateMap(XmlData xml) { throw new NotImplementedException(); }
        public static MapObject CreateMapObjectFromTemplate(string id, MapArea area, GridCell cell) { throw new NotImplementedException(); }
        public static void CreateScriptRefComponent(MapObject mapObject, Map map) { throw new NotImplementedException(); }
        public static TileInteractionId DetermineInteractionTypeWithTile(MapObject character, GridCell cell, ref MapObject target) { throw new NotImplementedException(); }
        public static TileInteractionId DetermineInteractionTypeWithTile(MapObject character, GridCell cell, ref MapObject target, ref bool a, ref bool b) { throw new NotImplementedException(); }
        public static FunctionResultId FindAStarPathBetweenTiles(MapArea area, MapObject unit, GridCell start, GridCell end, bool a, int b, bool c, ref List<PathFinderNode> path) { throw new NotImplementedException(); }
        public static FunctionResultId FindAStarPathBetweenTiles(MapArea area, MapObject unit, GridCell start, GridCell end, bool a, int b, bool c, ref List<PathFinderNode> path, bool d) { throw new NotImplementedException(); }
        public static FunctionResultId FindAStarPathBetweenTiles(MapArea area, MapObject unit, GridCell start, GridCell end, bool a, int b, bool c, bool e, ref List<PathFinderNode> path, bool d) { throw new NotImplementedException(); }
        public static void FindBestSpotToAttackAHero(MapObject monster, List<GridCell> cells, List<MapObject> heroes) { throw new NotImplementedException(); }
        public static bool FindEmptyTileAroundPosition(GridCell position, MapArea area, ref GridCell found) { throw new NotImplementedException(); }
        public static MapObject FindEnemyInTile(MapObject character, GridCell cell) { throw new NotImplementedException(); }
        public static ItemHolder FindItem(List<ItemHolder> items, EquipedSlot slot, int index) { throw new NotImplementedException(); }
        public static void FindOutWhosPlayingNextAfterDialogue() { throw new NotImplementedException(); }
        public static int GetAttributeValueFromMapObject(AttributeId id, MapObject mapObject) { throw new NotImplementedException(); }
        public static int GetChargesForItemOnHero(string id, MapObject hero) { throw new NotImplementedException(); }
        public static bool GetValidTargetFromTile(MapObject activator, GridCell cell, MapArea area, TargetAlignmentId[] alignments, TargetGroupId[] groups, out MapObject target) { throw new NotImplementedException(); }
        public static bool HasWalkableFloor(GridCell cell, MapArea area) { throw new NotImplementedException(); }
        public static void HeroEnterStairs(MapObject hero, MapObject stairs) { throw new NotImplementedException(); }
        public static MapObject HeroFindNearestMonsterToAttack(MapObject hero) { throw new NotImplementedException(); }
        public static bool IsAbleToCastSpells(MapObject character) { throw new NotImplementedException(); }
        public static bool IsAbleToMove(MapObject character) { throw new NotImplementedException(); }
        public static bool IsAbleToPerformAnyActionAtAll(MapObject character) { throw new NotImplementedException(); }
        public static bool IsFriendlyCharacterOnTile(MapArea area, GridCell cell, MapObject character) { throw new NotImplementedException(); }
        public static bool IsSightBlocker(MapObject mapObject) { throw new NotImplementedException(); }
        public static bool IsTileExplored(MapArea area, GridCell cell) { throw new NotImplementedException(); }
        public static bool IsTilePathBlocked(MapArea area, GridCell cell) { throw new NotImplementedException(); }
        public static bool IsTilePathBlocked(MapArea area, GridCell cell, bool a) { throw new NotImplementedException(); }
        public static bool IsTilePathBlocked(MapArea area, GridCell cell, bool a, bool b, MapObject unit) { throw new NotImplementedException(); }
        public static bool IsTilePathBlockedForUnit(MapArea area, GridCell cell, MapObject unit) { throw new NotImplementedException(); }
        public static bool IsTileWallOrClosedDoorBlocker(GridCell cell, MapArea area) { throw new NotImplementedException(); }
        public static void KillCharacter(MapObject character) { throw new NotImplementedException(); }
        public static void KillCharacter(MapObject character, object killer) { throw new NotImplementedException(); }
        public static Projectile LaunchProjectile(GridCell start, GridCell end, MapObject creator, MapObject target, MapArea area) { throw new NotImplementedException(); }
        public static Projectile LaunchProjectile(GridCell start, GridCell end, MapObject creator, MapObject target, MapArea area, int maxBounces) { throw new NotImplementedException(); }
        public static MapObject MonsterFindNearestHeroToAttack(MapObject monster) { throw new NotImplementedException(); }
        public static void PerformActionOnTile(MapObject character, GridCell cell, MapObject target, TileInteractionId interaction) { throw new NotImplementedException(); }
        public static void ProccessAttackResults(MapObject attacker, MapObject defender, int a, int b) { throw new NotImplementedException(); }
        public static void PromoteToLeader(MapObject hero) { throw new NotImplementedException(); }
        public static int ReceiveDamage(object attacker, MapObject defender, int amount, DamageType damageType) { throw new NotImplementedException(); }
        public static int ReceiveDamage(MapObject attacker, MapObject defender, int amount, DamageType damageType, bool a) { throw new NotImplementedException(); }
        public static void ReduceActionPoint(MapObject character) { throw new NotImplementedException(); }
        public static void ReduceMovementPoint(MapObject character, MapObject a) { throw new NotImplementedException(); }
        public static int RollAttackDice(MapObject attacker) { throw new NotImplementedException(); }
        public static int RollDefenceShields(MapObject defender, DamageType damageType) { throw new NotImplementedException(); }
        public static void SearchForNewLeader() { throw new NotImplementedException(); }
        public static bool TileHasEnemyUnity(MapObject character, GridCell cell) { throw new NotImplementedException(); }
        public static List<MapObject> TilesAt(GridCell cell, MapArea area) { throw new NotImplementedException(); }
        public static void TraverseFind(MapArea area, GridCell start, int a, GridCell b, List<GridCell> cells, List<MapObject> found, MapObjectType type) { throw new NotImplementedException(); }
        public static void TraverseVisibilityLoop(MapArea area, GridCell start, bool[] a, bool[] b, bool[] c) { throw new NotImplementedException(); }
        public static bool TriggerTrapsOnMapObjectPosition(MapObject mapObject) { throw new NotImplementedException(); }
    }
}
