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
        #region Factories

        /// <summary>
        /// Builds a map from its XML: the root's attributes are Map fields, a ScriptComponent child
        /// is the map script, Script children are the scripts map objects refer to by ScriptId,
        /// Counter children are the script counters, and each MapArea child holds MapObject
        /// elements naming a template by Id, whose other attributes override template fields.
        /// </summary>
        public static Map CreateMap(XmlData xml)
        {
            Map map = new Map();
            AppData.Templates.SetTemplateValuesOnObject(map, xml);
            map.XmlHeader = xml;
            map.Script = new ScriptComponent { Scripts = new XmlData() };

            for (int i = 0; i < xml.Children.Count; i++)
            {
                XmlData child = xml.Children[i];
                if (child.Type == "ScriptComponent")
                {
                    map.Script.Scripts = child;
                }
                else if (child.Type == "Counter")
                {
                    map.Counters.Add(new ScriptCounter { Id = child.GetValue("Id"), Script = new ScriptComponent { Scripts = child } });
                }
                else if (child.Type == "MapArea")
                {
                    MapArea area = new MapArea();
                    AppData.Templates.SetTemplateValuesOnObject(area, child);
                    area.MapRef = map;
                    area.Tiles = new List<MapObject>[area.Width * area.Height];
                    for (int t = 0; t < area.Tiles.Length; t++)
                    {
                        area.Tiles[t] = new List<MapObject>();
                    }
                    area.TilesDiscovered = new bool[area.Tiles.Length];
                    area.TilesVisible = new bool[area.Tiles.Length];
                    map.Areas.Add(area);

                    for (int o = 0; o < child.Children.Count; o++)
                    {
                        XmlData objectXml = child.Children[o];
                        MapObject mapObject = AppData.Templates.CreateGameObjectFromTemplate<MapObject>(objectXml.GetValue("Id"));
                        AppData.Templates.SetTemplateValuesOnObject(mapObject, objectXml);
                        AddToArea(mapObject, area);
                        if (mapObject.Health == 0)
                        {
                            mapObject.Health = GetAttributeValueFromMapObject(AttributeId.Life, mapObject);
                        }
                        CreateScriptRefComponent(mapObject, map);
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// A hero from its MapObject template, at full health, ready for its turn with its full
        /// movement and one action, carrying its primary and secondary powers.
        /// </summary>
        public static MapObject CreateHeroCharacter(string id)
        {
            MapObject hero = AppData.Templates.CreateGameObjectFromTemplate<MapObject>(id);
            hero.Health = GetAttributeValueFromMapObject(AttributeId.Life, hero);
            hero.MovesRemaining = GetAttributeValueFromMapObject(AttributeId.Movement, hero);
            hero.ActionsRemaining = 1;
            if (hero.PrimaryPowerId != null)
            {
                CreateHolderPower(hero.PrimaryPowerId, hero);
            }
            if (hero.SecondaryPowerId != null)
            {
                CreateHolderPower(hero.SecondaryPowerId, hero);
            }
            return hero;
        }

        /// <summary>
        /// Gives the hero the power or item of that GameObject template: a stackable one it
        /// already holds stacks, anything else goes to the first free belt index.
        /// </summary>
        public static ItemHolder CreateHolderPower(string id, MapObject hero)
        {
            GameObject power = AppData.Templates.CreateGameObject(id);
            SpecialPowerComponent special = power.GetComponent<SpecialPowerComponent>();
            if (special != null && special.IsStackable)
            {
                for (int i = 0; i < hero.Items.Count; i++)
                {
                    if (hero.Items[i].Object.Id == id)
                    {
                        hero.Items[i].Stack++;
                        return hero.Items[i];
                    }
                }
            }

            int index = 0;
            while (FindItem(hero.Items, EquipedSlot.Belt, index) != null)
            {
                index++;
            }
            ItemHolder holder = new ItemHolder(power, EquipedSlot.Belt, index);
            hero.Items.Add(holder);
            return holder;
        }

        /// <summary>
        /// A map object from its MapObject template, placed on the cell of the area.
        /// </summary>
        public static MapObject CreateMapObjectFromTemplate(string id, MapArea area, GridCell cell)
        {
            MapObject mapObject = AppData.Templates.CreateGameObjectFromTemplate<MapObject>(id);
            mapObject.Position = cell;
            AddToArea(mapObject, area);
            return mapObject;
        }

        /// <summary>
        /// Gives the object the script its ScriptId names: a Script element of the map, else a
        /// ScriptRef template. Objects without a ScriptId, or that already have a script, are left
        /// as they are.
        /// </summary>
        public static void CreateScriptRefComponent(MapObject mapObject, Map map)
        {
            if (mapObject.ScriptId == null || mapObject.GetComponent<ScriptComponent>() != null)
            {
                return;
            }
            XmlData scripts = null;
            if (map.XmlHeader != null)
            {
                scripts = AppHelpers.FindXmlNodeWithTypeAndId("Script", mapObject.ScriptId, map.XmlHeader);
            }
            if (scripts == null)
            {
                scripts = AppData.Templates.FindTemplate("ScriptRef", mapObject.ScriptId);
            }
            if (scripts != null)
            {
                ScriptComponent script = mapObject.AddComponent<ScriptComponent>();
                script.Scripts = scripts;
                script.MapAreaRef = mapObject.MapAreaRef;
            }
        }

        static void AddToArea(MapObject mapObject, MapArea area)
        {
            mapObject.MapAreaRef = area;
            area.MapObjects.Add(mapObject);
            ChangeTiles(mapObject, true);
            mapObject.SetVisualPositionFromGridPosition();
        }

        /// <summary>
        /// Adds the object to, or removes it from, the tile lists of every cell it covers.
        /// </summary>
        static void ChangeTiles(MapObject mapObject, bool add)
        {
            for (int y = 0; y < mapObject.Size.Y; y++)
            {
                for (int x = 0; x < mapObject.Size.X; x++)
                {
                    List<MapObject> tile = TilesAt(mapObject.Position + new GridCell(x, y), mapObject.MapAreaRef);
                    if (tile == null)
                    {
                        continue;
                    }
                    if (add)
                    {
                        tile.Add(mapObject);
                    }
                    else
                    {
                        tile.Remove(mapObject);
                    }
                }
            }
        }

        #endregion

        #region Position and tiles

        /// <summary>
        /// Moves the object to the cell of its own area. Refuses, leaving it where it is, when the
        /// cell lies outside the area.
        /// </summary>
        public static bool AlterPosition(MapObject mapObject, GridCell cell)
        {
            return AlterPosition(mapObject, cell, mapObject.MapAreaRef);
        }

        /// <summary>
        /// Moves the object to the cell of the given area, taking it out of its old area when the
        /// area changes. Refuses when the cell lies outside that area.
        /// </summary>
        public static bool AlterPosition(MapObject mapObject, GridCell cell, MapArea area)
        {
            if (TilesAt(cell, area) == null)
            {
                return false;
            }
            if (mapObject.MapAreaRef != null)
            {
                ChangeTiles(mapObject, false);
                if (mapObject.MapAreaRef != area)
                {
                    mapObject.MapAreaRef.MapObjects.Remove(mapObject);
                }
            }
            mapObject.LastPosition = mapObject.Position;
            mapObject.Position = cell;
            if (mapObject.MapAreaRef != area)
            {
                mapObject.MapAreaRef = area;
                area.MapObjects.Add(mapObject);
            }
            ChangeTiles(mapObject, true);
            return true;
        }

        /// <summary>
        /// The objects on an absolute cell of the area; null when the cell lies outside it.
        /// </summary>
        public static List<MapObject> TilesAt(GridCell cell, MapArea area)
        {
            if (area == null)
            {
                return null;
            }
            GridCell relative = AppHelpers.GetRelativePosition(cell, area);
            if (relative.X < 0 || relative.Y < 0 || relative.X >= area.Width || relative.Y >= area.Height)
            {
                return null;
            }
            return area.Tiles[relative.Y * area.Width + relative.X];
        }

        public static bool IsTileExplored(MapArea area, GridCell cell)
        {
            if (TilesAt(cell, area) == null)
            {
                return false;
            }
            return area.MapRef.FogofWarDisabled || area.TilesDiscovered[AppHelpers.GetSingleMapRelativeIndex(cell, area)];
        }

        public static bool HasWalkableFloor(GridCell cell, MapArea area)
        {
            List<MapObject> tile = TilesAt(cell, area);
            if (tile == null)
            {
                return false;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                if (tile[i].Type == MapObjectType.Floor)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTileWallOrClosedDoorBlocker(GridCell cell, MapArea area)
        {
            List<MapObject> tile = TilesAt(cell, area);
            if (tile == null)
            {
                return false;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                if (tile[i].Type == MapObjectType.Wall || (tile[i].Type == MapObjectType.Door && !tile[i].IsOpen))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walls and sight-blocking objects block sight until they are opened or broken.
        /// </summary>
        public static bool IsSightBlocker(MapObject mapObject)
        {
            return mapObject.IsSightBlocker && !mapObject.IsOpen && !mapObject.IsBroken;
        }

        /// <summary>
        /// Whether a non-character object keeps units off its cell: walls, closed doors and path
        /// blockers that are not opened or broken.
        /// </summary>
        static bool IsPathBlocker(MapObject mapObject)
        {
            if (mapObject.Type == MapObjectType.Wall)
            {
                return true;
            }
            if (mapObject.Type == MapObjectType.Door)
            {
                return !mapObject.IsOpen;
            }
            return mapObject.IsPathBlocker && !mapObject.IsOpen && !mapObject.IsBroken;
        }

        /// <summary>
        /// A living, shown character on the tile other than the unit itself.
        /// </summary>
        static bool IsStandingUnit(MapObject mapObject, MapObject unit)
        {
            return mapObject.Type == MapObjectType.Character && mapObject != unit && !mapObject.IsDead && !mapObject.IsHidden && !mapObject.IsExitedDungeon;
        }

        public static bool IsTilePathBlocked(MapArea area, GridCell cell)
        {
            return IsTilePathBlocked(area, cell, false, false, null);
        }

        public static bool IsTilePathBlocked(MapArea area, GridCell cell, bool ignoreUnits)
        {
            return IsTilePathBlocked(area, cell, ignoreUnits, false, null);
        }

        /// <summary>
        /// A cell outside the area or without any object blocks, as do walls, closed doors and path
        /// blockers. Characters block unless units are ignored, or are friends of the unit when
        /// friends are ignored.
        /// </summary>
        public static bool IsTilePathBlocked(MapArea area, GridCell cell, bool ignoreUnits, bool ignoreFriendlyUnits, MapObject unit)
        {
            List<MapObject> tile = TilesAt(cell, area);
            if (tile == null || tile.Count == 0)
            {
                return true;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                if (IsStandingUnit(tile[i], unit))
                {
                    if (ignoreUnits || (ignoreFriendlyUnits && unit != null && AreFriends(tile[i].Team, unit.Team)))
                    {
                        continue;
                    }
                    return true;
                }
                if (tile[i].Type != MapObjectType.Character && IsPathBlocker(tile[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTilePathBlockedForUnit(MapArea area, GridCell cell, MapObject unit)
        {
            return IsTilePathBlocked(area, cell, false, false, unit);
        }

        public static bool IsFriendlyCharacterOnTile(MapArea area, GridCell cell, MapObject character)
        {
            List<MapObject> tile = TilesAt(cell, area);
            if (tile == null)
            {
                return false;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                if (IsStandingUnit(tile[i], character) && AreFriends(tile[i].Team, character.Team))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The nearest cell to the position, itself first, that has floor and is not path blocked.
        /// </summary>
        public static bool FindEmptyTileAroundPosition(GridCell position, MapArea area, ref GridCell found)
        {
            for (int radius = 0; radius <= 2; radius++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    for (int x = -radius; x <= radius; x++)
                    {
                        if (Math.Max(Math.Abs(x), Math.Abs(y)) != radius)
                        {
                            continue;
                        }
                        GridCell cell = position + new GridCell(x, y);
                        if (HasWalkableFloor(cell, area) && !IsTilePathBlocked(area, cell) && !HasItemOnTile(cell, area))
                        {
                            found = cell;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        static bool HasItemOnTile(GridCell cell, MapArea area)
        {
            List<MapObject> tile = TilesAt(cell, area);
            for (int i = 0; i < tile.Count; i++)
            {
                if (!tile[i].IsHidden && tile[i].Type != MapObjectType.Floor && tile[i].Type != MapObjectType.Character && tile[i].Type != MapObjectType.Decor)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Path finding

        public static FunctionResultId FindAStarPathBetweenTiles(MapArea area, MapObject unit, GridCell start, GridCell end, bool dontIgnoreUnits, int maxMoves, bool ignoreGoalBlock, ref List<PathFinderNode> path)
        {
            return FindAStarPathBetweenTiles(area, unit, start, end, dontIgnoreUnits, maxMoves, ignoreGoalBlock, false, ref path, false);
        }

        public static FunctionResultId FindAStarPathBetweenTiles(MapArea area, MapObject unit, GridCell start, GridCell end, bool dontIgnoreUnits, int maxMoves, bool ignoreGoalBlock, ref List<PathFinderNode> path, bool allowDiagonals)
        {
            return FindAStarPathBetweenTiles(area, unit, start, end, dontIgnoreUnits, maxMoves, ignoreGoalBlock, false, ref path, allowDiagonals);
        }

        /// <summary>
        /// The shortest path between two cells of the area, as area-relative nodes from end to
        /// start, both included. Walls, closed doors, path blockers and enemies block the way;
        /// friends of the unit do too when dontIgnoreUnits is set. The start cell may itself be
        /// blocked when ignoreGoalBlock is set. With limitToMaxMoves the path must take at most
        /// maxMoves steps. Succesfull when a path was found, Unknown otherwise.
        /// </summary>
        public static FunctionResultId FindAStarPathBetweenTiles(MapArea area, MapObject unit, GridCell start, GridCell end, bool dontIgnoreUnits, int maxMoves, bool ignoreGoalBlock, bool limitToMaxMoves, ref List<PathFinderNode> path, bool allowDiagonals)
        {
            if (TilesAt(start, area) == null || TilesAt(end, area) == null)
            {
                return FunctionResultId.Unknown;
            }
            if ((!ignoreGoalBlock && start != end && IsTilePathBlocked(area, start, false, !dontIgnoreUnits, unit)) ||
                IsTilePathBlocked(area, end, false, !dontIgnoreUnits, unit))
            {
                return FunctionResultId.Unknown;
            }

            int count = area.Width * area.Height;
            int[] steps = new int[count];
            int[] parent = new int[count];
            bool[] closed = new bool[count];
            for (int i = 0; i < count; i++)
            {
                steps[i] = int.MaxValue;
                parent[i] = -1;
            }
            int endIndex = AppHelpers.GetSingleMapRelativeIndex(end, area);
            int startIndex = AppHelpers.GetSingleMapRelativeIndex(start, area);
            steps[endIndex] = 0;
            List<int> open = new List<int> { endIndex };

            while (open.Count > 0)
            {
                // The open cell with the lowest steps taken plus estimate left goes next.
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                {
                    if (steps[open[i]] + Estimate(open[i], startIndex, area) < steps[open[best]] + Estimate(open[best], startIndex, area))
                    {
                        best = i;
                    }
                }
                int current = open[best];
                open.RemoveAt(best);
                if (current == startIndex)
                {
                    break;
                }
                closed[current] = true;
                if (limitToMaxMoves && steps[current] >= maxMoves)
                {
                    continue;
                }

                int cx = current % area.Width;
                int cy = current / area.Width;
                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        if ((dx == 0 && dy == 0) || (!allowDiagonals && dx != 0 && dy != 0))
                        {
                            continue;
                        }
                        int nx = cx + dx;
                        int ny = cy + dy;
                        if (nx < 0 || ny < 0 || nx >= area.Width || ny >= area.Height)
                        {
                            continue;
                        }
                        int next = ny * area.Width + nx;
                        if (closed[next] || steps[current] + 1 >= steps[next])
                        {
                            continue;
                        }
                        if (next != startIndex && IsTilePathBlocked(area, new GridCell(area.X + nx, area.Y + ny), false, !dontIgnoreUnits, unit))
                        {
                            continue;
                        }
                        if (steps[next] == int.MaxValue)
                        {
                            open.Add(next);
                        }
                        steps[next] = steps[current] + 1;
                        parent[next] = current;
                    }
                }
            }

            if (steps[startIndex] == int.MaxValue)
            {
                return FunctionResultId.Unknown;
            }
            path = new List<PathFinderNode>();
            for (int node = startIndex; node != -1; node = parent[node])
            {
                path.Insert(0, new PathFinderNode { X = node % area.Width, Y = node / area.Width });
            }
            return FunctionResultId.Succesfull;
        }

        static int Estimate(int from, int to, MapArea area)
        {
            return Math.Abs(from % area.Width - to % area.Width) + Math.Abs(from / area.Width - to / area.Width);
        }

        #endregion

        #region Teams and attributes

        static Team FindTeam(string name)
        {
            if (AppData.Session == null || AppData.Session.Teams == null)
            {
                return null;
            }
            for (int i = 0; i < AppData.Session.Teams.Length; i++)
            {
                if (AppData.Session.Teams[i].Name == name)
                {
                    return AppData.Session.Teams[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Teams are enemies when the Team template of the first lists the second among its
        /// Enemies.
        /// </summary>
        public static bool AreEnemies(string teamA, string teamB)
        {
            Team team = FindTeam(teamA);
            return team != null && team.Enemies != null && Array.IndexOf(team.Enemies, teamB) >= 0;
        }

        public static bool AreEnemies(MapObject a, MapObject b)
        {
            return a != b && AreEnemies(a.Team, b.Team);
        }

        /// <summary>
        /// A team is its own friend, and friends with the teams its template lists as Allies.
        /// </summary>
        public static bool AreFriends(string teamA, string teamB)
        {
            if (teamA == teamB)
            {
                return true;
            }
            Team team = FindTeam(teamA);
            return team != null && team.Allies != null && Array.IndexOf(team.Allies, teamB) >= 0;
        }

        /// <summary>
        /// The attribute's own value, plus the modifiers of equipped items (additive, then
        /// percentages) and the temporary effects on it.
        /// </summary>
        public static int GetAttributeValueFromMapObject(AttributeId id, MapObject mapObject)
        {
            int value = 0;
            switch (id)
            {
                case AttributeId.Attack: value = mapObject.Attack; break;
                case AttributeId.Defense: value = mapObject.Defense; break;
                case AttributeId.Life: value = mapObject.Life; break;
                case AttributeId.Movement: value = mapObject.Movement; break;
                case AttributeId.Mind: value = mapObject.Mind; break;
                case AttributeId.MinimumAttack: value = mapObject.AttackMin; break;
                case AttributeId.SaveVsDeath: value = mapObject.SaveVsDeath; break;
                case AttributeId.SaveVsTraps: value = mapObject.SaveVsTraps; break;
            }
            if (id == AttributeId.Count)
            {
                return value;
            }

            int percentage = 0;
            for (int i = 0; i < mapObject.Items.Count; i++)
            {
                if (mapObject.Items[i].Slot != EquipedSlot.Equipment)
                {
                    continue;
                }
                ItemComponent item = mapObject.Items[i].Object.GetComponent<ItemComponent>();
                if (item == null)
                {
                    continue;
                }
                if (item.Attributes[(int)id].Id == ValueModifierId.Percentage)
                {
                    percentage += item.Attributes[(int)id].Value;
                }
                else
                {
                    value += item.Attributes[(int)id].Value;
                }
            }
            value += AppHelpers.Percent(value, percentage);

            for (int i = 0; i < mapObject.TemporaryStatEffects.Count; i++)
            {
                if (mapObject.TemporaryStatEffects[i].AttributeId == id)
                {
                    value += mapObject.TemporaryStatEffects[i].Amount;
                }
            }
            return value;
        }

        /// <summary>
        /// Records an encyclopedia entry as discovered the first time it is met.
        /// </summary>
        public static void CheckForEncyclopediaItem(TutorialEncyclopediaId id)
        {
            if (id == TutorialEncyclopediaId.None || AppData.Checkpoint == null || AppData.Checkpoint.EncyclopediaDiscovered.Contains(id))
            {
                return;
            }
            AppData.Checkpoint.EncyclopediaDiscovered.Add(id);
            App.Singleton.MainPage.GameControl.IsEncyclopediaAnimating = true;
            App.Singleton.MainPage.GameControl.NextSelectedExpanedItem = id;
        }

        #endregion

        #region Items

        public static ItemHolder FindItem(List<ItemHolder> items, EquipedSlot slot, int index)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Slot == slot && items[i].Index == index)
                {
                    return items[i];
                }
            }
            return null;
        }

        #endregion

        public static void AdvanceTurn() { throw new NotImplementedException(); }
        public static bool AreCellsWithinMaxRange(GridCell a, GridCell b, int range, bool allowDiagonals) { throw new NotImplementedException(); }
        public static void AttackCharacter(MapObject attacker, MapObject defender, int a, int b) { throw new NotImplementedException(); }
        public static void BeginAzkallorIntervention(MapObject character, AzkallorInterventionId id) { throw new NotImplementedException(); }
        public static bool CanAttack(MapObject attacker, MapObject defender) { throw new NotImplementedException(); }
        public static bool CastSpell(MapObject caster, GridCell[] targets, SpecialPowerComponent power, ItemHolder holder, bool ignoreRange) { throw new NotImplementedException(); }
        public static void CharacterHasMadeHisMove(MapObject character) { throw new NotImplementedException(); }
        public static void CharacterHasMadeHisMove(MapObject character, int a, bool b) { throw new NotImplementedException(); }
        public static TileInteractionId DetermineInteractionTypeWithTile(MapObject character, GridCell cell, ref MapObject target) { throw new NotImplementedException(); }
        public static TileInteractionId DetermineInteractionTypeWithTile(MapObject character, GridCell cell, ref MapObject target, ref bool a, ref bool b) { throw new NotImplementedException(); }
        public static void FindBestSpotToAttackAHero(MapObject monster, List<GridCell> cells, List<MapObject> heroes) { throw new NotImplementedException(); }
        public static MapObject FindEnemyInTile(MapObject character, GridCell cell) { throw new NotImplementedException(); }
        public static void FindOutWhosPlayingNextAfterDialogue() { throw new NotImplementedException(); }
        public static int GetChargesForItemOnHero(string id, MapObject hero) { throw new NotImplementedException(); }
        public static bool GetValidTargetFromTile(MapObject activator, GridCell cell, MapArea area, TargetAlignmentId[] alignments, TargetGroupId[] groups, out MapObject target) { throw new NotImplementedException(); }
        public static void HeroEnterStairs(MapObject hero, MapObject stairs) { throw new NotImplementedException(); }
        public static MapObject HeroFindNearestMonsterToAttack(MapObject hero) { throw new NotImplementedException(); }
        public static bool IsAbleToCastSpells(MapObject character) { throw new NotImplementedException(); }
        public static bool IsAbleToMove(MapObject character) { throw new NotImplementedException(); }
        public static bool IsAbleToPerformAnyActionAtAll(MapObject character) { throw new NotImplementedException(); }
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
        public static void TraverseFind(MapArea area, GridCell start, int a, GridCell b, List<GridCell> cells, List<MapObject> found, MapObjectType type) { throw new NotImplementedException(); }
        public static void TraverseVisibilityLoop(MapArea area, GridCell start, bool[] a, bool[] b, bool[] c) { throw new NotImplementedException(); }
        public static bool TriggerTrapsOnMapObjectPosition(MapObject mapObject) { throw new NotImplementedException(); }
    }
}
