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
        /// Characters start at full health carrying their powers.
        /// </summary>
        public static Map CreateMap(XmlData xml)
        {
            Map map = new Map();
            AppData.Templates.SetTemplateValuesOnObject(map, xml);
            map.XmlHeader = xml;
            // The map script's owner is no MapObject, so its PrintText prints at (0,0).
            map.Script = new GameObject().AddComponent<ScriptComponent>();
            map.Script.Scripts = new XmlData();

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
                        // A hero of the saved party is placed by the checkpoint load, not again here.
                        if (mapObject.CharacterType == CharacterTypeId.Hero && AppData.Checkpoint.Heroes.Exists(hero => hero.Id == mapObject.Id))
                        {
                            continue;
                        }
                        AppData.Templates.SetTemplateValuesOnObject(mapObject, objectXml);
                        AddToArea(mapObject, area);
                        if (mapObject.Health == 0)
                        {
                            mapObject.Health = GetAttributeValueFromMapObject(AttributeId.Life, mapObject);
                        }
                        GivePowers(mapObject);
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
            GivePowers(hero);
            return hero;
        }

        static void GivePowers(MapObject character)
        {
            if (character.PrimaryPowerId != null)
            {
                CreateHolderPower(character.PrimaryPowerId, character);
            }
            if (character.SecondaryPowerId != null)
            {
                CreateHolderPower(character.SecondaryPowerId, character);
            }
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
                    GridCell cell = mapObject.Position + new GridCell(x, y);
                    if (TilesAt(cell, mapObject.MapAreaRef) == null)
                    {
                        continue;
                    }
                    List<MapObject> tile = mapObject.MapAreaRef.Tiles[AppHelpers.GetSingleMapRelativeIndex(cell, mapObject.MapAreaRef)];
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
        /// The objects of the area covering an absolute cell, whoever placed them; null when the
        /// cell lies outside the area.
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
            return AppHelpers.FindMapbojectsOnTile(area, cell.X, cell.Y);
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

        #region Turns

        public static void ReduceActionPoint(MapObject character)
        {
            if (character.ActionsRemaining > 0)
            {
                character.ActionsRemaining--;
            }
        }

        public static void ReduceMovementPoint(MapObject character, MapObject payer)
        {
            if (payer.MovesRemaining > 0)
            {
                payer.MovesRemaining--;
            }
        }

        static bool IsInPlay(MapObject character)
        {
            return !character.IsDead && !character.IsExitedDungeon && !character.IsHidden;
        }

        public static bool IsAbleToMove(MapObject character)
        {
            return IsInPlay(character) && character.Movement > 0;
        }

        public static bool IsAbleToPerformAnyActionAtAll(MapObject character)
        {
            return IsInPlay(character) && (character.ActionsRemaining > 0 || character.MovesRemaining > 0);
        }

        /// <summary>
        /// The character ends its move after spending that many more actions, and all its moves
        /// when movesSpent is set.
        /// </summary>
        public static void CharacterHasMadeHisMove(MapObject character, int actionsSpent, bool movesSpent)
        {
            character.ActionsRemaining = Math.Max(0, character.ActionsRemaining - actionsSpent);
            if (movesSpent)
            {
                character.MovesRemaining = 0;
            }
            CharacterHasMadeHisMove(character);
        }

        /// <summary>
        /// Decides who plays once a character has made its move, when nothing else is running but
        /// a change of hero it may revise: the victory screen when the game has ended; the same
        /// hero while it has actions left; the companions when auto-follow is on and the leader is
        /// done; else the next hero with actions left; else the monsters' turn.
        /// </summary>
        public static void CharacterHasMadeHisMove(MapObject character)
        {
            GameSession session = AppData.Session;
            if (session.State != InGameStateId.None && session.State != InGameStateId.ChangeCharacterTurn)
            {
                return;
            }
            if (session.Data.GameEnded)
            {
                session.State = InGameStateId.VictoryScreen;
                return;
            }
            if (character != null && character.CharacterType == CharacterTypeId.Monster)
            {
                return;
            }
            if (character != null && IsInPlay(character) && character.ActionsRemaining > 0)
            {
                session.State = InGameStateId.None;
                return;
            }

            MapObject leader = session.LeaderHeroRef;
            if (AppData.Settings.IsEnabled(GameSettingsOptionId.AutofollowEnabled) && leader != null &&
                (!IsInPlay(leader) || leader.ActionsRemaining <= 0) && FindCompanionToPlay() != null)
            {
                session.State = InGameStateId.BeginCompanions;
                return;
            }

            int index = character == null ? -1 : session.HeroRefs.IndexOf(character);
            for (int i = 1; i <= session.HeroRefs.Count; i++)
            {
                MapObject hero = session.HeroRefs[(index + i + session.HeroRefs.Count) % session.HeroRefs.Count];
                if (IsInPlay(hero) && hero.ActionsRemaining > 0)
                {
                    session.Data.NextCharacterTurn = hero;
                    session.State = InGameStateId.ChangeCharacterTurn;
                    return;
                }
            }

            // The party is done: every awake monster of the heroes' area takes its turn, with
            // its full movement and one action.
            AppData.MonstersAIQueue.Clear();
            MapArea area = (leader ?? session.HeroRefs[0]).MapAreaRef;
            for (int i = 0; i < area.MapObjects.Count; i++)
            {
                MapObject monster = area.MapObjects[i];
                if (monster.Type == MapObjectType.Character && monster.CharacterType == CharacterTypeId.Monster && monster.IsMonsterAwake && IsInPlay(monster))
                {
                    monster.MovesRemaining = GetAttributeValueFromMapObject(AttributeId.Movement, monster);
                    monster.ActionsRemaining = 1;
                    AppData.MonstersAIQueue.Add(monster);
                }
            }
            session.State = InGameStateId.BeginMinions;
        }

        /// <summary>
        /// The first hero that BeginCompanions would play: not the leader, not holding its ground,
        /// in play and with an action left.
        /// </summary>
        static MapObject FindCompanionToPlay()
        {
            for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
            {
                MapObject hero = AppData.Session.HeroRefs[i];
                if (hero != AppData.Session.LeaderHeroRef && !hero.IsBlockingAttacksThisTurn && IsInPlay(hero) && hero.ActionsRemaining > 0)
                {
                    return hero;
                }
            }
            return null;
        }

        /// <summary>
        /// Begins a new turn: the hourglass counts one more turn and, when the limit is reached,
        /// time is up; otherwise every hero gets its full movement and one action back, the
        /// effects of the last turn end and the leader plays first.
        /// </summary>
        public static void AdvanceTurn()
        {
            GameSession session = AppData.Session;
            session.Turn++;
            if (session.MaxTurns > 0 && session.Turn >= session.MaxTurns)
            {
                session.Data.DialogueSpeeches.Clear();
                session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text = "Your time is up!" });
                session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text = "The dungeon keeps you forever..." });
                session.Data.DialogueSpeechIndex = 0;
                session.Data.SpeechStarted = false;
                session.State = InGameStateId.TimeIsUp;
                return;
            }

            for (int a = 0; a < session.Map.Areas.Count; a++)
            {
                for (int i = 0; i < session.Map.Areas[a].MapObjects.Count; i++)
                {
                    MapObject character = session.Map.Areas[a].MapObjects[i];
                    character.IsBlockingAttacksThisTurn = false;
                    character.IsCharmedThisTurn = false;
                    character.IsBlindedThisTurn = false;
                }
            }
            MapObject first = null;
            for (int i = 0; i < session.HeroRefs.Count; i++)
            {
                MapObject hero = session.HeroRefs[i];
                hero.MovesRemaining = GetAttributeValueFromMapObject(AttributeId.Movement, hero);
                hero.ActionsRemaining = 1;
                if (first == null && IsInPlay(hero))
                {
                    first = hero;
                }
            }
            if (session.LeaderHeroRef != null && IsInPlay(session.LeaderHeroRef))
            {
                first = session.LeaderHeroRef;
            }
            session.HeroTurnRef = first;
            session.Data.ActiveMapObject = first;
        }

        /// <summary>
        /// The first living Barbarian leads; without one, the first hero still in play.
        /// </summary>
        public static void SearchForNewLeader()
        {
            MapObject leader = null;
            for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
            {
                MapObject hero = AppData.Session.HeroRefs[i];
                if (IsInPlay(hero) && (leader == null || (hero.Id == "Barbarian" && leader.Id != "Barbarian")))
                {
                    leader = hero;
                }
            }
            AppData.Session.LeaderHeroRef = leader;
        }

        public static void PromoteToLeader(MapObject hero)
        {
            if (hero == null || !IsInPlay(hero) || hero == AppData.Session.LeaderHeroRef)
            {
                return;
            }
            AppData.Session.LeaderHeroRef = hero;
            ScriptComponent.CharacterTalk(hero, "I am the new party leader now");
        }

        /// <summary>
        /// After a dialogue the hero whose turn it was plays on while it can act; otherwise its
        /// move is over.
        /// </summary>
        public static void FindOutWhosPlayingNextAfterDialogue()
        {
            MapObject hero = AppData.Session.HeroTurnRef;
            if (AppData.Session.Data.GameEnded || hero == null || !IsInPlay(hero) || hero.ActionsRemaining <= 0)
            {
                CharacterHasMadeHisMove(hero);
            }
        }

        #endregion

        #region Interactions

        /// <summary>
        /// Within range cells of each other: counting steps along the axes, or along the
        /// diagonals too when allowDiagonals is set.
        /// </summary>
        public static bool AreCellsWithinMaxRange(GridCell a, GridCell b, int range, bool allowDiagonals)
        {
            int dx = Math.Abs(a.X - b.X);
            int dy = Math.Abs(a.Y - b.Y);
            return allowDiagonals ? Math.Max(dx, dy) <= range : dx + dy <= range;
        }

        /// <summary>
        /// No sight blocker lies on the straight line between the two cells, ends excluded.
        /// </summary>
        static bool IsInLineOfSight(MapArea area, GridCell from, GridCell to)
        {
            int steps = Math.Max(Math.Abs(to.X - from.X), Math.Abs(to.Y - from.Y));
            for (int i = 1; i < steps; i++)
            {
                GridCell cell = new GridCell((int)Math.Round(from.X + (to.X - from.X) * (double)i / steps), (int)Math.Round(from.Y + (to.Y - from.Y) * (double)i / steps));
                List<MapObject> tile = TilesAt(cell, area);
                if (tile == null || tile.Count == 0)
                {
                    return false;
                }
                for (int t = 0; t < tile.Count; t++)
                {
                    if (IsSightBlocker(tile[t]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Melee reaches the four neighbouring cells; a ranged attack reaches up to AttackMaxRange
        /// cells in a line of sight.
        /// </summary>
        static bool IsInAttackRange(MapObject attacker, MapObject defender, out bool isVisible)
        {
            isVisible = IsInLineOfSight(attacker.MapAreaRef, attacker.Position, defender.Position);
            if (attacker.AttackType == AttackType.Ranged)
            {
                return AreCellsWithinMaxRange(attacker.Position, defender.Position, Math.Max(1, attacker.AttackMaxRange), true);
            }
            return AreCellsWithinMaxRange(attacker.Position, defender.Position, 1, false);
        }

        public static bool CanAttack(MapObject attacker, MapObject defender)
        {
            bool isVisible;
            return attacker.Attack > 0 && IsInPlay(attacker) && IsInPlay(defender) && defender.MapAreaRef == attacker.MapAreaRef &&
                AreEnemies(attacker, defender) && IsInAttackRange(attacker, defender, out isVisible) && isVisible;
        }

        public static MapObject FindEnemyInTile(MapObject character, GridCell cell)
        {
            List<MapObject> tile = TilesAt(cell, character.MapAreaRef);
            if (tile == null)
            {
                return null;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                if (IsStandingUnit(tile[i], character) && AreEnemies(character, tile[i]))
                {
                    return tile[i];
                }
            }
            return null;
        }

        public static bool TileHasEnemyUnit(MapObject character, GridCell cell)
        {
            return FindEnemyInTile(character, cell) != null;
        }

        public static TileInteractionId DetermineInteractionTypeWithTile(MapObject character, GridCell cell, ref MapObject target)
        {
            bool isTargetVisible = false;
            bool isTargetInRange = false;
            return DetermineInteractionTypeWithTile(character, cell, ref target, ref isTargetVisible, ref isTargetInRange);
        }

        /// <summary>
        /// What the character does with the cell from where it stands: switch to another hero on
        /// it, attack an enemy in reach and sight, cast the power waiting for this cell, or use an
        /// object next to it (or under it, for a teleporter) while it has an action left. Anything
        /// else is DoNothing, which lets the character walk there.
        /// </summary>
        public static TileInteractionId DetermineInteractionTypeWithTile(MapObject character, GridCell cell, ref MapObject target, ref bool isTargetVisible, ref bool isTargetInRange)
        {
            List<MapObject> tile = TilesAt(cell, character.MapAreaRef);
            if (tile == null)
            {
                return TileInteractionId.DoNothing;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                if (!IsStandingUnit(tile[i], character))
                {
                    continue;
                }
                target = tile[i];
                if (character.CharacterType == CharacterTypeId.Hero && tile[i].CharacterType == CharacterTypeId.Hero && AreFriends(tile[i].Team, character.Team))
                {
                    return TileInteractionId.ChangeCharacter;
                }
                if (AreEnemies(character, tile[i]))
                {
                    isTargetInRange = IsInAttackRange(character, tile[i], out isTargetVisible);
                    return isTargetInRange && isTargetVisible && character.Attack > 0 ? TileInteractionId.Attack : TileInteractionId.DoNothing;
                }
            }

            if (AppData.Session.Data.SpellToCast != null && AppData.Session.Data.SpellTargets != null &&
                Array.IndexOf(AppData.Session.Data.SpellTargets, cell) >= 0)
            {
                isTargetVisible = IsInLineOfSight(character.MapAreaRef, character.Position, cell);
                isTargetInRange = AreCellsWithinMaxRange(character.Position, cell, AppData.Session.Data.SpellToCast.MaxRange, AppData.Session.Data.SpellToCast.CanTargetDiagonally);
                if (isTargetInRange && (isTargetVisible || !AppData.Session.Data.SpellToCast.LineofSight))
                {
                    return TileInteractionId.CastSpell;
                }
                return TileInteractionId.DoNothing;
            }

            bool isNextTo = AreCellsWithinMaxRange(character.Position, cell, 1, false);
            for (int i = 0; i < tile.Count; i++)
            {
                MapObject mapObject = tile[i];
                target = mapObject;
                // With no action left, only traps and stairs still answer the character.
                if (character.ActionsRemaining <= 0 && mapObject.Type != MapObjectType.Trap && mapObject.Type != MapObjectType.Stairs)
                {
                    continue;
                }
                if (mapObject.Type == MapObjectType.Teleporter && !mapObject.IsHidden && cell == character.Position)
                {
                    return TileInteractionId.ActivateTeleporter;
                }
                if (!isNextTo || mapObject.IsHidden)
                {
                    continue;
                }
                switch (mapObject.Type)
                {
                    case MapObjectType.Door:
                        if (!mapObject.IsOpen) return TileInteractionId.OpenDoor;
                        break;
                    case MapObjectType.Chest:
                        if (!mapObject.IsOpen) return TileInteractionId.OpenChest;
                        break;
                    case MapObjectType.Searchable:
                        if (!mapObject.HasSearched) return TileInteractionId.Search;
                        break;
                    case MapObjectType.Pickup:
                        return TileInteractionId.Pickup;
                    case MapObjectType.ActivatePickup:
                        if (!mapObject.IsUsed) return TileInteractionId.ActivatePickup;
                        break;
                    case MapObjectType.BreakableTreasure:
                        if (!mapObject.IsBroken) return TileInteractionId.BreakTreasure;
                        break;
                    case MapObjectType.Trap:
                        if (!mapObject.IsDisarmed) return TileInteractionId.DisarmTrap;
                        break;
                    case MapObjectType.Trigger:
                    case MapObjectType.ItemTrigger:
                        if (!mapObject.HasTriggered) return TileInteractionId.InteractWithInventory;
                        break;
                    case MapObjectType.Stairs:
                        return TileInteractionId.EnterStairs;
                    case MapObjectType.StairsVillage:
                        return TileInteractionId.ReturnVillage;
                }
            }
            target = null;
            return TileInteractionId.DoNothing;
        }

        #endregion

        #region Combat

        /// <summary>
        /// Rolls one combat die per point of Attack; each shows a skull on three of its six faces.
        /// The minimum attack is added, and the attack's one-use temporary effects are used up.
        /// </summary>
        public static int RollAttackDice(MapObject attacker)
        {
            int skulls = AppData.Session.RollDice(GetAttributeValueFromMapObject(AttributeId.Attack, attacker), 3, 6) +
                GetAttributeValueFromMapObject(AttributeId.MinimumAttack, attacker);
            attacker.UseTemporaryAttribute(AttributeId.Attack, TemporaryStatEffectUsageId.OnAttributeUsage);
            return skulls;
        }

        /// <summary>
        /// Rolls one combat die per point of Defense: a hero's shield shows on two faces, a
        /// monster's on one. Chaotic and lethal damage cannot be blocked.
        /// </summary>
        public static int RollDefenceShields(MapObject defender, DamageType damageType)
        {
            if (damageType == DamageType.Chaotic || damageType == DamageType.Lethal)
            {
                return 0;
            }
            int shieldFaces = defender.CharacterType == CharacterTypeId.Hero ? 2 : 1;
            int shields = AppData.Session.RollDice(GetAttributeValueFromMapObject(AttributeId.Defense, defender), shieldFaces, 6) +
                GetAttributeValueFromMapObject(AttributeId.MinimumDefense, defender);
            defender.UseTemporaryAttribute(AttributeId.Defense, TemporaryStatEffectUsageId.OnAttributeUsage);
            return shields;
        }

        /// <summary>
        /// Every skull the shields did not stop is a point of damage.
        /// </summary>
        public static void ProccessAttackResults(MapObject attacker, MapObject defender, int skulls, int shields)
        {
            int damage = ReceiveDamage(attacker, defender, skulls - shields, AppData.Session.Data.AttackDamageType);
            if (damage > 0)
            {
                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("-" + damage + " health!", defender.Position);
            }
        }

        public static void AttackCharacter(MapObject attacker, MapObject defender, int skulls, int shields)
        {
            AppData.Session.Data.AttackDamageType = attacker.DamageTypeFinal;
            ProccessAttackResults(attacker, defender, skulls, shields);
        }

        public static int ReceiveDamage(object attacker, MapObject defender, int amount, DamageType damageType)
        {
            return ReceiveDamage(attacker as MapObject, defender, amount, damageType, false);
        }

        /// <summary>
        /// Takes the damage off the defender's health, less its shields when it may roll for
        /// defence; lethal damage takes all of it. A magic block charge stops magical damage. A
        /// defender with no health left dies. Returns the damage done.
        /// </summary>
        public static int ReceiveDamage(MapObject attacker, MapObject defender, int amount, DamageType damageType, bool allowDefenseRoll)
        {
            if (defender.IsDead)
            {
                return 0;
            }
            int damage = damageType == DamageType.Lethal ? defender.Health : amount;
            if (allowDefenseRoll)
            {
                damage -= RollDefenceShields(defender, damageType);
            }
            if (damageType == DamageType.Magical && defender.BlockMagicCharges > 0 && damage > 0)
            {
                defender.BlockMagicCharges--;
                defender.MagicResistCheatTimer = 0;
                damage = 0;
            }
            if (damage <= 0)
            {
                return 0;
            }
            defender.Health -= damage;
            defender.LastAttacker = attacker;
            defender.HurtTimer = 0.75f;
            if (defender.Health <= 0)
            {
                KillCharacter(defender, attacker);
            }
            else if (!string.IsNullOrEmpty(defender.HurtSound))
            {
                AppAudio.PlaySfx(defender.HurtSound);
            }
            else
            {
                AppAudio.PlaySfx(defender.CharacterType == CharacterTypeId.Hero ? SoundId.PlayerHit : SoundId.EnemyHurt);
            }
            return damage;
        }

        public static void KillCharacter(MapObject character)
        {
            KillCharacter(character, null);
        }

        /// <summary>
        /// The character dies and leaves the board. A monster rewards the party with its
        /// experience as score and drops its gold; a dead leader is replaced.
        /// </summary>
        public static void KillCharacter(MapObject character, object killer)
        {
            if (character.IsDead)
            {
                return;
            }
            character.IsDead = true;
            character.Health = 0;
            character.IsHidden = true;
            character.ActionsRemaining = 0;
            character.MovesRemaining = 0;
            if (character.PrimaryWeaponPresentator != null)
            {
                character.PrimaryWeaponPresentator.Visible = false;
            }
            AppAudio.PlaySfx(character.DeathSound);

            if (character.CharacterType == CharacterTypeId.Monster)
            {
                AppData.Session.Score += character.ExperienceReward;
                GridCell cell = character.Position;
                if (character.Gold > 0 && FindEmptyTileAroundPosition(character.Position, character.MapAreaRef, ref cell))
                {
                    MapObject coins = CreateMapObjectFromTemplate("GoldCoins", character.MapAreaRef, cell);
                    coins.Gold = character.Gold;
                    coins.DisplayName = character.Gold + " gold";
                    App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(coins);
                }
            }
            else if (character == AppData.Session.LeaderHeroRef)
            {
                SearchForNewLeader();
            }
        }

        public static Projectile LaunchProjectile(GridCell start, GridCell end, MapObject creator, MapObject target, MapArea area)
        {
            return LaunchProjectile(start, end, creator, target, area, 0);
        }

        /// <summary>
        /// A shot from start to end that the Projectiles state waits for: a third of a second per
        /// cell it flies. The target is the first cell of its bounce chain.
        /// </summary>
        public static Projectile LaunchProjectile(GridCell start, GridCell end, MapObject creator, MapObject target, MapArea area, int maxBounces)
        {
            Projectile projectile = new Projectile();
            projectile.StartPosition = start;
            projectile.EndPosition = end;
            projectile.VisualPosition = new Vector2(start.X * AppConstants.GridWidth, start.Y * AppConstants.GridHeight);
            projectile.TimeCreated = UnityEngine.Time.time;
            projectile.TimeLength = Math.Max(0.2f, GridCell.Distance(start, end) / 15.0f);
            projectile.MapAreaRef = area;
            projectile.Creator = creator;
            projectile.Target = target;
            projectile.MaxBounces = maxBounces;
            projectile.BouncedTargets = new List<MapObject> { target };
            AppData.Session.Data.Projectiles.Add(projectile);
            App.Singleton.MainPage.GameControl.MapControl.CreateProjectile(projectile);
            return projectile;
        }

        /// <summary>
        /// Springs the traps under the character that are neither disarmed nor sprung: the trap
        /// shows, strikes with its Attack less what the character saves against traps, and the
        /// character's move ends there. True when a trap sprang.
        /// </summary>
        public static bool TriggerTrapsOnMapObjectPosition(MapObject mapObject)
        {
            bool sprung = false;
            List<MapObject> tile = TilesAt(mapObject.Position, mapObject.MapAreaRef);
            for (int i = 0; i < tile.Count; i++)
            {
                MapObject trap = tile[i];
                if (trap.Type != MapObjectType.Trap || trap.IsDisarmed || trap.HasTriggered)
                {
                    continue;
                }
                sprung = true;
                trap.HasTriggered = true;
                trap.IsHidden = false;
                AppAudio.PlaySfx(SoundId.TrapTriggered);
                AppAudio.PlaySfx("trapdamage1");
                int saved = AppData.Session.RollDice(GetAttributeValueFromMapObject(AttributeId.SaveVsTraps, mapObject), 3, 6);
                int damage = ReceiveDamage(trap, mapObject, trap.Attack - saved, DamageType.Physical, false);
                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(damage > 0 ? "A trap! -" + damage + " health!" : "A trap!", mapObject.Position);
            }
            if (sprung)
            {
                AppData.Session.State = InGameStateId.None;
                ReduceActionPoint(mapObject);
                CharacterHasMadeHisMove(mapObject, 0, true);
            }
            return sprung;
        }

        #endregion

        #region Map objects

        /// <summary>
        /// Carries out what the character does with a cell. Using an object takes the character's
        /// action and ends its move; an attack, a teleporter and a pickup that asks for a skull
        /// roll leave that to what follows them.
        /// </summary>
        public static void PerformActionOnTile(MapObject character, GridCell cell, MapObject target, TileInteractionId interaction)
        {
            MapControl mapControl = App.Singleton.MainPage.GameControl.MapControl;
            switch (interaction)
            {
                case TileInteractionId.Attack:
                    AppData.Session.Data.Attacker = character;
                    AppData.Session.Data.AttackDamageType = character.DamageTypeFinal;
                    AppData.Session.Data.IsDefaultAttack = true;
                    AppData.Session.Data.Defenders.Clear();
                    AppData.Session.Data.Defenders.Add(target);
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasUsedAttack = true;
                    }
                    if (character.AttackType == AttackType.Melee)
                    {
                        AppData.Session.State = InGameStateId.BattleAttack;
                    }
                    else
                    {
                        AppAudio.PlaySfx(character.AttackSound);
                        AppData.Session.State = InGameStateId.Projectiles;
                        AppData.Session.Data.Projectiles.Clear();
                        LaunchProjectile(character.Position, target.Position, character, target, character.MapAreaRef);
                    }
                    return;

                case TileInteractionId.ActivateTeleporter:
                    AppAudio.PlaySfx("teleport");
                    AppFunctionsManager.TeleporterActivated(target);
                    return;

                case TileInteractionId.ActivatePickup:
                    // The skull decides: the pickup's own script on SkullRollCompleted, or else
                    // one of the wizard's interventions.
                    target.IsUsed = true;
                    ScriptComponent pickupScript = target.GetComponent<ScriptComponent>();
                    AppData.Session.Data.Script = pickupScript;
                    if (pickupScript != null)
                    {
                        pickupScript.ClearValues(character, character.MapAreaRef);
                        pickupScript.TargetLocations.Add(target.Position);
                    }
                    BeginAzkallorIntervention(character, pickupScript != null ? AzkallorInterventionId.Custom : AzkallorInterventionId.NothingHappens);
                    return;

                case TileInteractionId.OpenDoor:
                    target.IsOpen = true;
                    AppAudio.PlaySfx(SoundId.DoorOpenMetal);
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasUsedOpenDoor = true;
                    }
                    break;

                case TileInteractionId.OpenChest:
                    target.IsOpen = true;
                    AppAudio.PlaySfx(SoundId.Chestopen);
                    GiveTreasure(character, target);
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasOpenedChest = true;
                    }
                    break;

                case TileInteractionId.BreakTreasure:
                    target.IsBroken = true;
                    AppAudio.PlaySfx(SoundId.ChestOpened);
                    GiveTreasure(character, target);
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasBreakedTreasure = true;
                    }
                    break;

                case TileInteractionId.Search:
                    // What the searchable hides is the object named by its LinkToObject: a secret
                    // passage or a treasure, which shows from now on.
                    target.HasSearched = true;
                    target.IsUsed = true;
                    AppAudio.PlaySfx(SoundId.Search);
                    MapObject hidden = target.LinkToObject == null ? null : AppHelpers.FindGlobalMapObjectWithName(target.MapAreaRef.MapRef, target.LinkToObject);
                    if (hidden != null && hidden.IsHidden)
                    {
                        hidden.IsHidden = false;
                        mapControl.SignalAlpha(hidden);
                        mapControl.PlayNewTextEffect("You found " + hidden.DisplayName + "!", hidden.Position);
                        if (hidden.Type == MapObjectType.Door && AppData.Checkpoint != null)
                        {
                            AppData.Checkpoint.TutorialHasUsedSecretPassage = true;
                        }
                    }
                    else if (!GiveTreasure(character, target))
                    {
                        mapControl.PlayNewTextEffect("Nothing here.", target.Position);
                    }
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasSearch = true;
                    }
                    break;

                case TileInteractionId.Pickup:
                    target.IsHidden = true;
                    if (target.Gold > 0)
                    {
                        AppData.Session.PartyGold += target.Gold;
                        AppAudio.PlaySfx(SoundId.PickUpGold);
                        mapControl.PlayNewTextEffect("+" + target.Gold + " gold", target.Position);
                    }
                    GiveTreasure(character, target);
                    break;

                case TileInteractionId.InteractWithInventory:
                    target.HasTriggered = true;
                    AppAudio.PlaySfx("triggerActivated");
                    if (AppData.Checkpoint != null)
                    {
                        AppData.Checkpoint.TutorialHasUsedTrigger = true;
                    }
                    ScriptComponent triggerScript = target.GetComponent<ScriptComponent>();
                    if (triggerScript != null)
                    {
                        triggerScript.ClearValues(character, character.MapAreaRef);
                        triggerScript.TargetLocations.Add(target.Position);
                        triggerScript.RaiseEvent(AdvancedScriptEventId.OnTrigger);
                    }
                    break;

                case TileInteractionId.ReturnVillage:
                    AppData.Session.State = InGameStateId.None;
                    AppData.Checkpoint.IsInVillage = true;
                    AppData.Checkpoint.SaveToDisk();
                    AppFunctionsManager.LoadCutscene(CutsceneId.AfterLongDayInDungeons);
                    return;

                default:
                    return;
            }
            ReduceActionPoint(character);
            CharacterHasMadeHisMove(character);
        }

        /// <summary>
        /// Pays out what the object holds: gold from each entry of its treasure table that wins
        /// its chance, and its DropId power or item. False when it held nothing.
        /// </summary>
        static bool GiveTreasure(MapObject character, MapObject holder)
        {
            bool found = false;
            MapControl mapControl = App.Singleton.MainPage.GameControl.MapControl;
            if (holder.TreasureId != null)
            {
                for (int i = 0; i < holder.TreasureId.TreasureId.Length; i++)
                {
                    if (AppData.Session.Random.Next(0, 100) >= holder.TreasureId.DropChance[i])
                    {
                        continue;
                    }
                    Treasure treasure = AppData.Templates.CreateGameObjectFromTemplate<Treasure>(holder.TreasureId.TreasureId[i].ToString());
                    int gold = AppData.Session.Random.Next(treasure.MinGold, treasure.MaxGold + 1);
                    if (gold > 0)
                    {
                        found = true;
                        AppData.Session.PartyGold += gold;
                        AppAudio.PlaySfx(SoundId.PickUpGold);
                        mapControl.PlayNewTextEffect("+" + gold + " gold", holder.Position);
                    }
                    if (treasure.Trap != TrapTypeId.None)
                    {
                        found = true;
                        int damage = ReceiveDamage(holder, character, 1, DamageType.Physical, false);
                        AppAudio.PlaySfx("trapdamage1");
                        mapControl.PlayNewTextEffect("A trap! -" + damage + " health!", character.Position);
                    }
                }
            }
            if (holder.DropId != null)
            {
                found = true;
                ItemHolder item = CreateHolderPower(holder.DropId, character);
                AppAudio.PlaySfx(SoundId.PickUpItem);
                mapControl.PlayNewTextEffect(item.Object.DisplayName + "!", character.Position);
            }
            return found;
        }

        /// <summary>
        /// Stairs linked to another area of the map take the party there; stairs leading out of the
        /// map end the adventure in victory.
        /// </summary>
        public static void HeroEnterStairs(MapObject hero, MapObject stairs)
        {
            for (int i = 0; i < AppData.Session.Map.Areas.Count; i++)
            {
                if (stairs.MapLink != null && AppData.Session.Map.Areas[i].Id == stairs.MapLink)
                {
                    AppData.Session.Data.NextArea = stairs.MapLink;
                    AppData.Session.State = InGameStateId.ShowNewArea;
                    return;
                }
            }
            AppData.Session.Data.GameEnded = true;
            CharacterHasMadeHisMove(hero);
        }

        /// <summary>
        /// The wizard appears in the crystal ball before the character and speaks; the skull the
        /// player then taps decides the outcome. A Custom one leaves it to the script in
        /// Session.Data.Script; the others draw it from the wizard's intervention table.
        /// </summary>
        public static void BeginAzkallorIntervention(MapObject character, AzkallorInterventionId id)
        {
            AzkallorWizard wizard = AppData.Session.Azkallor;
            wizard.InterventionId = id;
            wizard.LastTurnIntervened = AppData.Session.Turn;
            wizard.InterventionHeroes.Clear();
            wizard.InterventionHeroes.Add(character);
            if (wizard.IntervetionTable.Count == 0)
            {
                wizard.IntervetionTable.AddRange(new[] { AzkallorInterventionId.NothingHappens, AzkallorInterventionId.Gain1HealthPoint,
                    AzkallorInterventionId.Lose1Health, AzkallorInterventionId.Lose2Health, AzkallorInterventionId.LoseGold, AzkallorInterventionId.LoseTurn });
            }
            AppData.Session.Data.DialogueSpeeches.Clear();
            AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text = "Who dares to touch what is mine?" });
            AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = "Azkallor", Text = "Let the skull decide your fate!" });
            AppData.Session.Data.DialogueSpeechIndex = 0;
            AppData.Session.Data.SpeechStarted = false;
            AppData.Session.State = InGameStateId.AzkallorInterventionFadeIn;
            App.Singleton.MainPage.TurntoBlack(2.0f);
        }

        #endregion

        #region Powers

        public static bool IsAbleToCastSpells(MapObject character)
        {
            return IsInPlay(character) && !character.IsBlindedThisTurn;
        }

        public static int GetChargesForItemOnHero(string id, MapObject hero)
        {
            int charges = 0;
            for (int i = 0; i < hero.Items.Count; i++)
            {
                SpecialPowerComponent power = hero.Items[i].Object.GetComponent<SpecialPowerComponent>();
                if (hero.Items[i].Object.Id == id && power != null)
                {
                    charges += power.Charges;
                }
            }
            return charges;
        }

        /// <summary>
        /// The first object on the cell that belongs to one of the groups (Character, Hero,
        /// Monster, or any Object that is not floor, wall or decor) and, when alignments are given,
        /// stands to the activator as one of them (Any, Friend, Enemy, Self).
        /// </summary>
        public static bool GetValidTargetFromTile(MapObject activator, GridCell cell, MapArea area, TargetAlignmentId[] alignments, TargetGroupId[] groups, out MapObject target)
        {
            target = null;
            List<MapObject> tile = TilesAt(cell, area);
            if (tile == null || groups == null)
            {
                return false;
            }
            for (int i = 0; i < tile.Count; i++)
            {
                MapObject candidate = tile[i];
                bool isCharacter = candidate.Type == MapObjectType.Character;
                if ((isCharacter && !IsInPlay(candidate)) || (!isCharacter && candidate.IsHidden))
                {
                    continue;
                }
                bool inGroup = false;
                for (int g = 0; g < groups.Length; g++)
                {
                    switch (groups[g])
                    {
                        case TargetGroupId.Character: inGroup |= isCharacter; break;
                        case TargetGroupId.Hero: inGroup |= isCharacter && candidate.CharacterType == CharacterTypeId.Hero; break;
                        case TargetGroupId.Monster: inGroup |= isCharacter && candidate.CharacterType == CharacterTypeId.Monster; break;
                        case TargetGroupId.Object:
                            inGroup |= !isCharacter && candidate.Type != MapObjectType.Floor && candidate.Type != MapObjectType.Wall && candidate.Type != MapObjectType.Decor;
                            break;
                    }
                }
                bool aligned = alignments == null;
                for (int a = 0; alignments != null && a < alignments.Length; a++)
                {
                    switch (alignments[a])
                    {
                        case TargetAlignmentId.Any: aligned = true; break;
                        case TargetAlignmentId.Self: aligned |= candidate == activator; break;
                        case TargetAlignmentId.Friend: aligned |= candidate != activator && AreFriends(candidate.Team, activator.Team); break;
                        case TargetAlignmentId.Enemy: aligned |= AreEnemies(activator, candidate); break;
                    }
                }
                if (inGroup && aligned)
                {
                    target = candidate;
                    return true;
                }
            }
            return false;
        }

        static bool IsInSpellRange(MapObject caster, GridCell target, SpecialPowerComponent power)
        {
            return AreCellsWithinMaxRange(caster.Position, target, Math.Max(power.MaxRange, 0), power.CanTargetDiagonally) &&
                (!power.LineofSight || IsInLineOfSight(caster.MapAreaRef, caster.Position, target));
        }

        /// <summary>
        /// Casts the power of the holder: on the caster for an OnSelf power, else on the targets,
        /// which must be in range and sight unless the range is ignored. A target out of range
        /// makes the caster walk until it is in range, and the power is cast from there. A cast
        /// uses a charge, takes the power's action points (a projectile's session takes its action
        /// when it ends) and raises the power's OnCast script with the caster as Activator and the
        /// targets in the target slots. False when the power was not cast now.
        /// </summary>
        public static bool CastSpell(MapObject caster, GridCell[] targets, SpecialPowerComponent power, ItemHolder holder, bool ignoreRange)
        {
            GameSessionData data = AppData.Session.Data;
            bool wasWalkingToCast = data.SpellToCast == power;
            if (power.Charges <= 0)
            {
                ScriptComponent.CharacterTalk(caster, "I already used this power once!");
                return false;
            }
            if (targets == null || power.Cast == SpellCastMethod.OnSelf)
            {
                targets = new GridCell[] { caster.Position };
            }
            if (!ignoreRange)
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    if (IsInSpellRange(caster, targets[i], power))
                    {
                        continue;
                    }
                    List<PathFinderNode> path = null;
                    if (!wasWalkingToCast && FindAStarPathBetweenTiles(caster.MapAreaRef, caster, targets[i], caster.Position, false, caster.MovesRemaining, true, ref path) == FunctionResultId.Succesfull)
                    {
                        data.SpellToCast = power;
                        data.SpellHolderToCast = holder;
                        data.SpellTargets = targets;
                        data.ActiveMapObjectMovementPath = new List<GridCell>();
                        for (int n = 1; n < path.Count; n++)
                        {
                            data.ActiveMapObjectMovementPath.Add(new GridCell(caster.MapAreaRef.X + path[n].X, caster.MapAreaRef.Y + path[n].Y));
                        }
                        data.MovementWaypointIndex = 0;
                        data.ActiveMapObject = caster;
                        data.HeroesMovingThisTurn.Clear();
                        AppData.Session.State = InGameStateId.MoveHero;
                        return false;
                    }
                    ScriptComponent.CharacterTalk(caster, "The taget is too far away!");
                    return false;
                }
            }

            data.SpellToCast = null;
            data.SpellTargets = null;
            data.SpellHolderToCast = holder;
            data.ActiveMapObject = caster;
            data.IsSpellSession = true;
            power.Charges--;
            if (power.Charges <= 0 && holder.Stack > 1)
            {
                holder.Stack--;
                power.Charges = AppData.Templates.CreateGameObject(holder.Object.Id).GetComponent<SpecialPowerComponent>().Charges;
            }
            if (holder.Object.Id == "spellElixirLife" && AppData.Checkpoint != null)
            {
                AppData.Checkpoint.TutorialHasUsedElixir = true;
            }
            if (holder.Object.Id == "spellDisarmTrap" && AppData.Checkpoint != null)
            {
                AppData.Checkpoint.TutorialHasDisarmedTrap = true;
            }
            if (power.TypeId == SpecialPowerTypeId.DetectTraps)
            {
                ScriptComponent.DetectTraps(caster);
            }
            ScriptComponent script = holder.Object.GetComponent<ScriptComponent>();
            if (script != null)
            {
                script.ClearValues(caster, caster.MapAreaRef);
                script.TargetLocations.AddRange(targets);
                script.RaiseEvent(AdvancedScriptEventId.OnCast);
            }
            if (!wasWalkingToCast && AppData.Session.State != InGameStateId.Projectiles)
            {
                for (int i = 0; i < power.ActionPoints; i++)
                {
                    ReduceActionPoint(caster);
                }
            }
            return true;
        }

        #endregion

        #region Artificial intelligence

        /// <summary>
        /// The nearest character in play of the area that is an enemy of the given one.
        /// </summary>
        static MapObject FindNearestEnemy(MapObject character)
        {
            MapObject nearest = null;
            List<MapObject> objects = character.MapAreaRef.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].Type == MapObjectType.Character && IsInPlay(objects[i]) && AreEnemies(character, objects[i]) &&
                    (nearest == null || GridCell.Distance(character.Position, objects[i].Position) < GridCell.Distance(character.Position, nearest.Position)))
                {
                    nearest = objects[i];
                }
            }
            return nearest;
        }

        public static MapObject MonsterFindNearestHeroToAttack(MapObject monster)
        {
            return FindNearestEnemy(monster);
        }

        /// <summary>
        /// Companions only go after monsters that are awake.
        /// </summary>
        public static MapObject HeroFindNearestMonsterToAttack(MapObject hero)
        {
            MapObject monster = FindNearestEnemy(hero);
            return monster != null && monster.IsMonsterAwake ? monster : null;
        }

        /// <summary>
        /// Fills cells with the free cells next to each enemy hero, and heroes with the hero each
        /// cell is next to, the cells nearest to the monster first.
        /// </summary>
        public static void FindBestSpotToAttackAHero(MapObject monster, List<GridCell> cells, List<MapObject> heroes)
        {
            List<MapObject> objects = monster.MapAreaRef.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                MapObject hero = objects[i];
                if (hero.Type != MapObjectType.Character || !IsInPlay(hero) || !AreEnemies(monster, hero))
                {
                    continue;
                }
                GridCell[] sides = { new GridCell(-1, 0), new GridCell(1, 0), new GridCell(0, -1), new GridCell(0, 1) };
                for (int s = 0; s < sides.Length; s++)
                {
                    GridCell cell = hero.Position + sides[s];
                    if (IsTilePathBlockedForUnit(monster.MapAreaRef, cell, monster))
                    {
                        continue;
                    }
                    int at = 0;
                    while (at < cells.Count && GridCell.Distance(cells[at], monster.Position) <= GridCell.Distance(cell, monster.Position))
                    {
                        at++;
                    }
                    cells.Insert(at, cell);
                    heroes.Insert(at, hero);
                }
            }
        }

        #endregion

        #region Searching the area

        /// <summary>
        /// Walks out from start through cells not closed off by walls or closed doors, up to
        /// maxDistance steps from origin, adding each cell reached to cells and each object of the
        /// type on them to found.
        /// </summary>
        public static void TraverseFind(MapArea area, GridCell start, int maxDistance, GridCell origin, List<GridCell> cells, List<MapObject> found, MapObjectType type)
        {
            Queue<GridCell> queue = new Queue<GridCell>();
            queue.Enqueue(start);
            cells.Add(start);
            while (queue.Count > 0)
            {
                GridCell cell = queue.Dequeue();
                List<MapObject> tile = TilesAt(cell, area);
                for (int i = 0; i < tile.Count; i++)
                {
                    if (tile[i].Type == type && !found.Contains(tile[i]))
                    {
                        found.Add(tile[i]);
                    }
                }
                GridCell[] sides = { new GridCell(-1, 0), new GridCell(1, 0), new GridCell(0, -1), new GridCell(0, 1) };
                for (int s = 0; s < sides.Length; s++)
                {
                    GridCell next = cell + sides[s];
                    if (cells.Contains(next) || !AreCellsWithinMaxRange(next, origin, maxDistance, false) ||
                        !HasWalkableFloor(next, area) || IsTileWallOrClosedDoorBlocker(next, area))
                    {
                        continue;
                    }
                    cells.Add(next);
                    queue.Enqueue(next);
                }
            }
        }

        /// <summary>
        /// Reveals the room around an area-relative cell: every cell reachable from it without
        /// passing a sight blocker is marked visible and discovered, and so are the blockers that
        /// close it off. onStack marks the cells already reached.
        /// </summary>
        public static void TraverseVisibilityLoop(MapArea area, GridCell start, bool[] visible, bool[] discovered, bool[] onStack)
        {
            Stack<GridCell> stack = new Stack<GridCell>();
            stack.Push(start);
            onStack[start.Y * area.Width + start.X] = true;
            while (stack.Count > 0)
            {
                GridCell cell = stack.Pop();
                int index = cell.Y * area.Width + cell.X;
                visible[index] = true;
                discovered[index] = true;
                bool isBlocker = area.Tiles[index].Count == 0;
                for (int i = 0; i < area.Tiles[index].Count; i++)
                {
                    isBlocker |= IsSightBlocker(area.Tiles[index][i]);
                }
                if (isBlocker && cell != start)
                {
                    continue;
                }
                GridCell[] sides = { new GridCell(-1, 0), new GridCell(1, 0), new GridCell(0, -1), new GridCell(0, 1) };
                for (int s = 0; s < sides.Length; s++)
                {
                    GridCell next = cell + sides[s];
                    if (next.X < 0 || next.Y < 0 || next.X >= area.Width || next.Y >= area.Height || onStack[next.Y * area.Width + next.X])
                    {
                        continue;
                    }
                    onStack[next.Y * area.Width + next.X] = true;
                    stack.Push(next);
                }
            }
        }

        #endregion

    }
}
