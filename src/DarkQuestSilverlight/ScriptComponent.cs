/*
 * Interprets XML scripts attached to a game object. RaiseEvent and OnCounterChanged pick entries
 * from Scripts, and RecursiveFunctionCall walks their Function, ConditionalEntry, Roll and
 * RollNumber nodes. For each function node, ScriptFunction gathers the Variable children into
 * typed locals, then dispatches on the node's Id to one action method. A Variable may nest another
 * function, whose return value ScriptVariable hands back, so selectors and arithmetic can feed
 * actions. Activator, MapAreaRef and TargetLocations hold the state of one run and are reset by
 * ClearValues. Many actions write shared AppData.Session state for later handling, and some raise
 * further events synchronously on this or another component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Execution is synchronous and re-entrant on one instance: CompareValues, CompareFunction and
    /// ExecuteScript call back into RaiseEvent or RecursiveFunctionCall before the calling
    /// function's siblings run. Owner is the inherited component owner that "Self" and
    /// SelectFromSelf return.
    /// </summary>
    public class ScriptComponent : GameObjectComponent
    {
        /// <summary>
        /// Each child is either an event entry, matched by its Id attribute against an
        /// AdvancedScriptEventId name in RaiseEvent, or a top-level RollNumber entry that
        /// OnCounterChanged tests against a counter value.
        /// </summary>
        public XmlData Scripts; //list scripts use xml as the structure format.
        /// <summary>
        /// Returned for the Value "Activator" and by SelectFromActivator. RollDialogueResults
        /// overwrites it with each matching roller. RaiseTrigger and
        /// SelectFromActivatorForwardOffset dereference it, so it must be set before scripts reach
        /// those functions.
        /// </summary>
        public MapObject Activator;
        public MapArea MapAreaRef;
        /// <summary>
        /// Indexed by the targetSlot variable in the SelectFromTarget* functions. ClearValues
        /// empties it, so callers add targets after the reset, as RaiseTrigger does with the tile
        /// position.
        /// </summary>
        public List<GridCell> TargetLocations = new List<GridCell>();

        public ScriptComponent()
        {

        }

        /// <summary>
        /// Prepares a run before an event is raised: drops the previous targets and records who
        /// activated the script and which area it runs in. IncreaseCounter and RaiseTrigger call it
        /// on another component's script before raising that script's event.
        /// </summary>
        public void ClearValues(MapObject activator, MapArea area)
        {
            TargetLocations.Clear();
            Activator = activator;
            MapAreaRef = area;
        }

        //roll results call list of scripts, all of which can call conditions or main functions.
        private void RecursiveFunctionCall(XmlData function)
        {
            // ConditionalEntry and Function nodes both run their own Id through ScriptFunction.
            // Their nested Function and Roll children are executed afterwards by the loop at the
            // end of this method.
            if (function.Type == "ConditionalEntry")
            {
                ScriptFunction(function);
            }

            if (function.Type == "Function")
            {
                ScriptFunction(function);
            }

            if (function.Type == "Roll")
            {
                // Example: Sides "6" draws 1..6. With a result of 4, a RollNumber Min 4 Max 6
                // runs, while Min 1 Max 3 is skipped. If Sides is missing or not an integer, no
                // RollNumber branch runs, but the trailing loop still runs the node's direct
                // Function and Roll children.
                string sidesString = function.GetValue("Sides");

                if (sidesString != null)
                {
                    int sides = 0;

                    if (int.TryParse(sidesString, out sides))
                    {
                        // Random.Next excludes its upper bound, hence sides + 1. Sides of 0 gives
                        // Next(1, 1), which returns 1, and a negative sides value makes Next throw
                        // ArgumentOutOfRangeException.
                        int diceResult = AppData.Session.Random.Next(1, sides + 1);

                        for (int i = 0; i < function.Children.Count; i++)
                        {
                            if (function.Children[i].Type == "RollNumber")
                            {
                                string rollMinValue = function.Children[i].GetValue("Min");
                                string rollMaxValue = function.Children[i].GetValue("Max");

                                int minValue = 1;
                                int maxValue = 1;


                                // int.TryParse writes 0 to its out argument when parsing fails, so
                                // a missing Min or Max becomes 0 rather than the initial 1. A
                                // RollNumber with no Max can therefore never match a roll of 1 or
                                // more.
                                int.TryParse(rollMinValue, out minValue);
                                int.TryParse(rollMaxValue, out maxValue);

                                // Every RollNumber whose inclusive range contains the roll runs,
                                // in document order. Overlapping ranges such as 1-4 and 3-6 both
                                // fire on a 3. The RollNumber node itself only acts as a
                                // container, through the child loop below.
                                if (diceResult >= minValue && diceResult <= maxValue)
                                {
                                    RecursiveFunctionCall(function.Children[i]);
                                }
                            }
                        }
                    }
                }
            }

            // This loop runs after the Roll branch. A Roll node's matching RollNumber branch
            // therefore runs before any Function or Roll children it also holds directly. A
            // RandomEntry runs its own Function children, only when its chance roll succeeds.
            if (function.GetValue("Id") == "RandomEntry")
            {
                return;
            }
            // Only Function and Roll children are followed. Variable children are consumed by
            // ScriptFunction, and RollNumber children are reached only through a matching roll.
            // Siblings run in document order after the parent's own function.
            for (int i = 0; i < function.Children.Count; i++)
            {
                if (function.Children[i].Type == "Function" || function.Children[i].Type == "Roll")
                {
                    RecursiveFunctionCall(function.Children[i]);
                }
            }
        }

        //can be called by map entries, tiles, events, enemies, hero etc
        public void RaiseEvent(AdvancedScriptEventId eventId)
        {
            // Every entry whose Id equals the enum name runs, so duplicate entries for one event
            // all execute, in order. Each child of a matching entry goes through
            // RecursiveFunctionCall, which ignores node types other than Function,
            // ConditionalEntry and Roll apart from following their Function and Roll children.
            for (int i = 0; i < Scripts.Children.Count; i++)
            {
                if (Scripts.Children[i].GetValue("Id") == eventId.ToString())
                {
                    for (int j = 0; j < Scripts.Children[i].Children.Count; j++)
                    {
                        RecursiveFunctionCall(Scripts.Children[i].Children[j]);
                    }
                }
            }
        }

        //can be called by map entries, tiles, events, enemies, hero etc
        public void OnCounterChanged(int newValue)
        {
            // Only top-level RollNumber children of Scripts are tested, with inclusive bounds.
            // Example: IncreaseCounter raising a counter to 3 runs a RollNumber with Min 3 and Max
            // 3, or one with Min 1 and Max 5. A missing bound parses as 0, as in
            // RecursiveFunctionCall.
            for (int i = 0; i < Scripts.Children.Count; i++)
            {
                if (Scripts.Children[i].Type == "RollNumber")
                {
                    string rollMinValue = Scripts.Children[i].GetValue("Min");
                    string rollMaxValue = Scripts.Children[i].GetValue("Max");

                    int minValue = 1;
                    int maxValue = 1;


                    int.TryParse(rollMinValue, out minValue);
                    int.TryParse(rollMaxValue, out maxValue);

                    if (newValue >= minValue && newValue <= maxValue)
                    {
                        RecursiveFunctionCall(Scripts.Children[i]);
                    }
                }
            }
        }

        //most detailed xml children of an altering map state function can contain an added step function.
        private object ScriptVariable(XmlData xml, string variableName, string variableValue)
        {
            // Resolution order: "Self" gives Owner, "Activator" gives the Activator field, then a
            // nested node (only the first child) is evaluated by ScriptFunction and its return
            // value is used. Otherwise the text is parsed as bool, then int, and kept as a string
            // if neither parse succeeds.
            if (variableValue == "Self")
            {
                return Owner;
            }
            if (variableValue == "Activator")
            {
                return Activator;
            }

            // The nested function's return value is passed through unchanged. It is null for
            // action functions, and it is the selected object, cell, number or string for the
            // selector and arithmetic functions.
            if (xml.Children.Count > 0)
                return ScriptFunction(xml.Children[0]);

            if (variableValue != null)
            {
                int result = 0;
                bool bresult = false;

                // bool parsing comes first, so "true" or "False" yields a bool. "12" yields a
                // boxed int 12, "12a" stays the string "12a", and a missing Value yields null.
                if (bool.TryParse(variableValue, out bresult))
                {
                    return bresult;
                }

                if (int.TryParse(variableValue, out result))
                {
                    return result;
                }
                else
                {
                    return variableValue;
                }
            }

            return null;
        }

        //the main function called by other function up the recusive chain.
        private object ScriptFunction(XmlData scriptFunction)
        {
            // All locals start at fixed defaults, so a function whose script omits a variable sees
            // these values. For example, attributeId stays AttributeId.Count, which AlterAttribute
            // ignores and SelectFromAttribute maps to 0. When a variable appears twice, the later
            // one wins.
            string scriptFunctionId = scriptFunction.GetValue("Id");

            MapObject characterMapObject = null;
            MapObject mapObjectReference = null;
            MapObject attackerRef = null;
            MapObject defenderRef = null;

            TargetAlignmentId[] targetAlignmentIds = null;
            TargetGroupId [] targetGroupIds = null;
            int targetSlot = 0;

            int firstNumber = 0;
            int secondNumber = 0;
            int gold = 0;
            int max = 0;
            int min = 0;
            int length = 0;

            AttributeId attributeId = AttributeId.Count;
            DamageType damageType = DamageType.Physical;

            int damageAmount = 0;

            GridCell gridPosition = new GridCell(0, 0);

            MapObject tile = null;

            string teamName = string.Empty;

            string powerId = string.Empty;
            int amount = 0;

            string name = string.Empty;
            string text = string.Empty;
            string variableName = string.Empty;
            string variableValue = string.Empty;
            string scriptName = string.Empty;
            int entryChance = 0;

            int sides = 0;
            int offset = 0;
            int count = 0;

            bool allowDefenseRoll = false;

            MapObjectType mapObjectType = MapObjectType.Floor;

            int winSides = 0;

            object valueA = null;
            object valueB = null;
            int max_bounces = 0;

            TemporaryStatEffectUsageId usageId = TemporaryStatEffectUsageId.None;
            string characterId = string.Empty;
            bool successOrFail = false;

            bool allowDiagonals = false;

            // Only Variable children are read here. Nested Function and Roll children of this node
            // are left to RecursiveFunctionCall, and a variable nested inside a Variable is
            // evaluated through ScriptVariable.
            for (int i = 0; i < scriptFunction.Children.Count; i++)
            {

                if (scriptFunction.Children[i].Type == "Variable")
                {
                    string variableKey = scriptFunction.Children[i].GetValue("Id");
                    string variableStringValue = scriptFunction.Children[i].GetValue("Value");
                    if (variableKey == "character")
                    {
                        // Key comparisons are case-sensitive, so "Character" matches nothing and
                        // the variable is ignored. Unknown keys are also ignored without error.
                        characterMapObject = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue) as MapObject;
                    }
                    if (variableKey == "mapObject")
                    {
                        mapObjectReference = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue) as MapObject;
                    }
                    else if (variableKey == "attacker")
                    {
                        attackerRef = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue) as MapObject;
                    }
                    else if (variableKey == "defender")
                    {
                        defenderRef = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue) as MapObject;
                    }
                    else if (variableKey == "valueA")
                    {
                        valueA = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "valueB")
                    {
                        valueB = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "targetGroup")
                    {
                        // The value is split on commas and spaces, dropping empty pieces, so "A,
                        // B" gives two entries. Enum.Parse ignores case, but a name that is not a
                        // TargetGroupId member throws ArgumentException.
                        string[] seperatedString = variableStringValue.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        targetGroupIds = new TargetGroupId[seperatedString.Length];

                        for (int j = 0; j < targetGroupIds.Length; j++)
                        {
                            targetGroupIds[j] = (TargetGroupId)Enum.Parse(typeof(TargetGroupId), seperatedString[j], true);
                        }
                    }
                    else if (variableKey == "targetAlignment")
                    {
                        string[] seperatedString = variableStringValue.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        targetAlignmentIds = new TargetAlignmentId[seperatedString.Length];

                        for (int j = 0; j < targetAlignmentIds.Length; j++)
                        {
                            targetAlignmentIds[j] = (TargetAlignmentId)Enum.Parse(typeof(TargetAlignmentId), seperatedString[j], true);
                        }
                    }
                    else if (variableKey == "targetSlot")
                    {
                        // This and the other numeric and bool keys unbox the result directly. The
                        // Value must therefore parse to that type, or its nested function must
                        // return it. A string or null result makes the cast throw, rather than
                        // falling back to the default.
                        targetSlot = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "winSides")
                    {
                        winSides = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "count")
                    {
                        count = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "min")
                    {
                        min = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "length")
                    {
                        length = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "allowDefenseRoll")
                    {
                        allowDefenseRoll = (bool)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "successOrFail")
                    {
                        successOrFail = (bool)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "sides")
                    {
                        sides = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "offset")
                    {
                        offset = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "amount")
                    {
                        amount = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "max")
                    {
                        max = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "powerId")
                    {
                        powerId = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "characterId")
                    {
                        characterId = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "entryChance")
                    {
                        entryChance = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "firstNumber")
                    {
                        firstNumber = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "secondNumber")
                    {
                        secondNumber = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "maxBounces")
                    {
                        max_bounces = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "allowDiagonals")
                    {
                        allowDiagonals = (bool)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "gold")
                    {
                        gold = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "attributeId")
                    {
                        attributeId = (AttributeId)Enum.Parse(typeof(AttributeId), variableStringValue, true);
                    }
                    else if (variableKey == "usageId")
                    {
                        usageId = (TemporaryStatEffectUsageId)Enum.Parse(typeof(TemporaryStatEffectUsageId), variableStringValue, true);
                    }
                    else if (variableKey == "type")
                    {
                        mapObjectType = (MapObjectType)Enum.Parse(typeof(MapObjectType), variableStringValue, true);
                    }
                    else if (variableKey == "damageAmount")
                    {
                        damageAmount = (int)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "damageType")
                    {
                        damageType = (DamageType)Enum.Parse(typeof(DamageType), variableStringValue, true);
                    }
                    else if (variableKey == "position")
                    {
                        // A plain Value is handed to the GridCell string constructor. A Variable
                        // with a nested child instead takes the nested function's result, which
                        // must be a GridCell, such as from SelfPosition or
                        // SelectFromTargetLocationSlot.
                        if (scriptFunction.Children[i].Children.Count == 0)
                        {
                            gridPosition = new GridCell(variableStringValue);
                        }
                        else
                        {
                            gridPosition = (GridCell)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                        }
                    }
                    else if (variableKey == "tile")
                    {
                        tile = ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue) as MapObject;
                    }
                    else if (variableKey == "team")
                    {
                        teamName = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "name")
                    {
                        name = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "text")
                    {
                        text = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "variableName")
                    {
                        variableName = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                    else if (variableKey == "variableValue")
                    {
                        // Kept as the raw string without conversion, because SetVariableValue
                        // parses it itself with bool.TryParse.
                        variableValue = variableStringValue;
                    }
                    else if (variableKey == "scriptName")
                    {
                        scriptName = (string)ScriptVariable(scriptFunction.Children[i], variableKey, variableStringValue);
                    }
                }
            }

            // Stays null for action functions. Only selector, arithmetic, random, roll, name and
            // team-check functions set it, and that value is what a parent Variable receives
            // through ScriptVariable.
            object returnResult = null;

            if (scriptFunctionId == "EndTurn")
            {
                EndTurn(characterMapObject);
            }
            else if (scriptFunctionId == "Attack")
            {
                Attack(attackerRef);
            }
            else if (scriptFunctionId == "PickAttackTarget")
            {
                PickAttackTarget(characterMapObject);
            }
            else if (scriptFunctionId == "SelectFromTargetGroupAlignmentSlot")
            {
                returnResult = SelectFromTargetGroupAlignmentSlot(targetGroupIds, targetAlignmentIds, targetSlot);
            }
            else if (scriptFunctionId == "SelectFromTargetGroupSlot")
            {
                returnResult = SelectFromTargetGroupSlot(targetGroupIds, targetSlot);
            }
            else if (scriptFunctionId == "SelectFromTargetLocationSlot")
            {
                returnResult = SelectFromTargetLocationSlot(targetSlot);
            }
            else if (scriptFunctionId == "Multiply")
            {
                returnResult = Multiply(firstNumber, secondNumber);
            }
            else if (scriptFunctionId == "Add")
            {
                returnResult = Add(firstNumber, secondNumber);
            }
            else if (scriptFunctionId == "Subtract")
            {
                returnResult = Subtract(firstNumber, secondNumber);
            }
            else if (scriptFunctionId == "Divide")
            {
                returnResult = Divide(firstNumber, secondNumber);
            }
            else if (scriptFunctionId == "SelectFromAttribute")
            {
                returnResult = SelectFromAttribute(attributeId, characterMapObject);
            }
            else if (scriptFunctionId == "LaunchProjectile")
            {
                LaunchProjectile(damageType, damageAmount, attackerRef, defenderRef);
            }
            else if (scriptFunctionId == "AlterPosition")
            {
                AlterPosition(characterMapObject, tile);
            }
            else if (scriptFunctionId == "HeroismPotion")
            {
                HeroismPotion(characterMapObject);
            }
            else if (scriptFunctionId == "Disarm")
            {
                Disarm(tile);
            }
            else if (scriptFunctionId == "StartCutscene")
            {
                StartCutscene();
            }
            else if (scriptFunctionId == "EndCutscene")
            {
                EndCutscene();
            }
            else if (scriptFunctionId == "JoinTeam")
            {
                JoinTeam(characterMapObject, teamName);
            }
            else if (scriptFunctionId == "Random")
            {
                // The upper bound is exclusive: min 1 and max 6 give 1..5. Equal bounds return
                // min, and max below min makes Random.Next throw.
                returnResult = AppData.Session.Random.Next(min, max);
            }
            else if (scriptFunctionId == "DropCoins")
            {
                DropCoins(gold, gridPosition);
            }
            else if (scriptFunctionId == "DropPower")
            {
                DropPower(powerId, gridPosition);
            }
            else if (scriptFunctionId == "DropItem")
            {
                DropItem(powerId, gridPosition);
            }
            else if (scriptFunctionId == "RandomEntry")
            {
                // The whole node is passed so RandomEntry can run its Function children itself.
                // RecursiveFunctionCall then returns early for this Id, so they are not run a
                // second time.
                RandomEntry(entryChance, scriptFunction);
            }
            else if (scriptFunctionId == "SelectRandomVariableValue")
            {
                returnResult = SelectRandomVariableValue(scriptFunction);
            }
            else if (scriptFunctionId == "AlterAttribute")
            {
                AlterAttribute(amount, attributeId, characterMapObject);
            }
            else if (scriptFunctionId == "AlterHealth")
            {
                AlterHealth(amount, characterMapObject);
            }
            else if (scriptFunctionId == "Damage")
            {
                Damage(damageAmount, damageType, attackerRef, defenderRef, allowDefenseRoll);
            }
            else if (scriptFunctionId == "FindByName")
            {
                returnResult = FindByName(name);
            }
            else if (scriptFunctionId == "AlterTemporaryAttribute")
            {
                AlterTemporaryAttribute(amount, attributeId, characterMapObject, length, usageId);
            }
            else if (scriptFunctionId == "BeginDialogue")
            {
                BeginDialogue();
            }
            else if (scriptFunctionId == "Speech")
            {
                Speech(name, text);
            }
            else if (scriptFunctionId == "CharacterTalk")
            {
                CharacterTalk(characterMapObject, text);
            }
            else if (scriptFunctionId == "SetVariableValue")
            {
                SetVariableValue(mapObjectReference, variableName, variableValue);
            }
            else if (scriptFunctionId == "ExecuteScript")
            {
                ExecuteScript(scriptName);
            }
            else if (scriptFunctionId == "PlaySound")
            {
                PlaySound(name);
            }
            else if (scriptFunctionId == "SelectFromSelf")
            {
                returnResult = SelectFromSelf();
            }
            else if (scriptFunctionId == "SelectFromActivator")
            {
                returnResult = SelectFromActivator();
            }
            else if (scriptFunctionId == "SelectFromDefender")
            {
                returnResult = SelectFromDefender();
            }
            else if (scriptFunctionId == "RewardLuckyStar")
            {
                LuckyStarReward();
            }
            else if (scriptFunctionId == "PrintText")
            {
                PrintText(text);
            }
            else if (scriptFunctionId == "SkullText")
            {
                SkullText(text);
            }
            else if (scriptFunctionId == "Intervention")
            {
                Intervention(characterMapObject);
            }
            else if (scriptFunctionId == "RollDialogue")
            {
                RollDialogue(characterMapObject, sides);
            }
            else if (scriptFunctionId == "RollDialogueResults")
            {
                RollDialogueResults(scriptFunction);
            }
            else if (scriptFunctionId == "GainGold")
            {
                GainGold(amount, characterMapObject);
            }
            else if (scriptFunctionId == "SingleRoll")
            {
                returnResult = SingleRoll(sides);
            }
            else if (scriptFunctionId == "DiceRoll")
            {
                returnResult = DiceRoll(winSides, sides, count);
            }
            else if (scriptFunctionId == "LaunchImpactProjectile")
            {
                LaunchImpactProjectile(attackerRef, defenderRef);
            }
            else if (scriptFunctionId == "LaunchBounceProjectile")
            {
                LaunchBounceProjectile(attackerRef, defenderRef, max_bounces, allowDiagonals);
            }
            else if (scriptFunctionId == "SelectFromActivatorForwardOffset")
            {
                returnResult = SelectFromActivatorForwardOffset(offset, mapObjectType);
            }
            else if (scriptFunctionId == "RaiseTrigger")
            {
                RaiseTrigger(tile);
            }
            else if (scriptFunctionId == "AzkallorAmuse")
            {
                AzkallorAmuse();
            }
            else if (scriptFunctionId == "IncreaseCounter")
            {
                IncreaseCounter(name);
            }
            else if (scriptFunctionId == "CenterCamera")
            {
                CenterCamera(gridPosition);
            }
            else if (scriptFunctionId == "RevealRoom")
            {
                RevealRoom(gridPosition);
            }
            else if (scriptFunctionId == "GetName")
            {
                returnResult = GetName(mapObjectReference);
            }
            else if (scriptFunctionId == "CompareValues")
            {
                CompareValues(valueA, valueB);
            }
            else if (scriptFunctionId == "CompareFunction")
            {
                CompareFunction(successOrFail);
            }
            else if (scriptFunctionId == "ShowUnhappy")
            {
                ShowUnhappy(characterMapObject);
            }
            else if (scriptFunctionId == "ShowHappy")
            {
                ShowHappy(characterMapObject);
            }
            else if (scriptFunctionId == "ShowAttack")
            {
                ShowAttack(characterMapObject);
            }
            else if (scriptFunctionId == "FinalBossDefeated")
            {
                FinalBossDefeated();
            }
            else if (scriptFunctionId == "IsBlockingAttacksThisTurn")
            {
                IsBlockingAttacksThisTurn(characterMapObject);
            }
            else if (scriptFunctionId == "IsBlockingMagicThisTurn")
            {
                IsBlockingMagicThisTurn(characterMapObject);
            }
            else if (scriptFunctionId == "IsCharmedThisTurn")
            {
                IsCharmedThisTurn(characterMapObject);
            }
            else if (scriptFunctionId == "IsBlindedThisTurn")
            {
                IsBlindedThisTurn(characterMapObject);
            }
            else if (scriptFunctionId == "ShowSuprised")
            {
                ShowSuprised(characterMapObject);
            }
            else if (scriptFunctionId == "PlaySound")
            {
                PlaySound(name);
            }
            else if (scriptFunctionId == "UseWeapon")
            {
                UseWeapon(characterMapObject);
            }
            else if (scriptFunctionId == "EndGame")
            {
                EndGame();
            }
            else if (scriptFunctionId == "PowerUp")
            {
                PowerUp(characterMapObject);
            }
            else if (scriptFunctionId == "LearnPower")
            {
                LearnPower(powerId, characterMapObject);
            }
            else if (scriptFunctionId == "SpawnCharacter")
            {
                SpawnCharacter(characterId, gridPosition);
            }
            else if (scriptFunctionId == "SpawnObjectOnTile")
            {
                SpawnObjectOnTile(name, tile);
            }
            else if (scriptFunctionId == "IsMapobjectEnemyWithTeam")
            {
                returnResult = IsMapobjectEnemyWithTeam(mapObjectReference, teamName);
            }
            else if (scriptFunctionId == "SelfPosition")
            {
                returnResult = SelfPosition();
            }

            return returnResult;
        }

        /// <summary>
        /// tileIsOnStack, sized to the area's tile count, serves as the per-call marker array for
        /// the traversal. The cell is converted to coordinates relative to the area first, because
        /// the visibility arrays are indexed per area.
        /// </summary>
        private void RevealRoom(GridCell position)
        {
            bool[] tileIsOnStack = new bool[MapAreaRef.Tiles.Length];
            GridCell relativePosition = AppHelpers.GetRelativePosition(position, MapAreaRef);
            AppSupportFunctions.TraverseVisibilityLoop(MapAreaRef, relativePosition, MapAreaRef.TilesVisible, MapAreaRef.TilesDiscovered, tileIsOnStack);

            // The start cell is marked explicitly after the traversal, using row-major indexing.
            // Example: Width 10 and relative cell (3,2) give index 2 * 10 + 3 = 23.
            MapAreaRef.TilesDiscovered[relativePosition.Y * MapAreaRef.Width + relativePosition.X] = true;
            MapAreaRef.TilesVisible[relativePosition.Y * MapAreaRef.Width + relativePosition.X] = true;
        }

        private void CompareValues(object valueA, object valueB)
        {
            // Equals compares the boxed values, so int 5 and int 5 match while int 5 and the
            // string "5" do not. The outcome raises OnCompareSuccess or OnCompareFailed on this
            // same component, and those handlers run before the current script continues.
            if (valueA.Equals(valueB))
            {
                RaiseEvent(AdvancedScriptEventId.OnCompareSuccess);
            }
            else
            {
                RaiseEvent(AdvancedScriptEventId.OnCompareFailed);
            }
        }

        private void CompareFunction(bool successOrFail)
        {
            if (successOrFail)
            {
                RaiseEvent(AdvancedScriptEventId.OnCompareSuccess);
            }
            else
            {
                RaiseEvent(AdvancedScriptEventId.OnCompareFailed);
            }
        }

        private void PlaySound(string name)
        {
            AppAudio.PlaySfx(name);
        }

        private void CenterCamera(GridCell position)
        {
            App.Singleton.MainPage.GameControl.MapControl.CenterToObject(position, CenterAnimationId.Default);
        }

        private void IncreaseCounter(string name)
        {
            // Every counter with this Id is incremented. Its script is reset with this run's
            // Activator and area before OnCounterChanged receives the new value, so counter
            // scripts see the activator that raised it.
            for (int i = 0; i < AppData.Session.Map.Counters.Count; i++)
            {
                if (AppData.Session.Map.Counters[i].Id == name)
                {
                    AppData.Session.Map.Counters[i].Value++;
                    AppData.Session.Map.Counters[i].Script.ClearValues(Activator, MapAreaRef);
                    AppData.Session.Map.Counters[i].Script.OnCounterChanged(AppData.Session.Map.Counters[i].Value);
                }
            }
        }

        private void AzkallorAmuse()
        {
            if (AppData.Session.State != InGameStateId.Dialogue)
            {
                string text = "Haha!";
                // Next(0, 4) gives 0..3. 0 picks "Pathetic!", 1 picks "Amusing!", and 2 or 3 keep
                // "Haha!", so the default line is twice as likely. Nothing is said while the game
                // is in the Dialogue state.
                int index = AppData.Session.Random.Next(0, 4);

                if (index == 0)
                {
                    text = "Pathetic!";
                }

                if (index == 1)
                {
                    text = "Amusing!";
                }

                AppData.Session.Azkallor.ParallelSpeech(text);
            }
        }

        //can be called by map entries, tiles, events, enemies, hero etc
        private void RollDialogueResults(XmlData function)
        {
            // Relies on Session.Data.RollNumbers being parallel to Rollers, as RollDialogue fills
            // them. For each RollNumber range, every roller whose number falls inside it becomes
            // Activator before the branch runs. Activator therefore remains the last matched
            // roller afterwards.
            for (int i = 0; i < function.Children.Count; i++)
            {
                if (function.Children[i].Type == "RollNumber")
                {
                    string rollMinValue = function.Children[i].GetValue("Min");
                    string rollMaxValue = function.Children[i].GetValue("Max");

                    int minValue = 1;
                    int maxValue = 1;

                    int.TryParse(rollMinValue, out minValue);
                    int.TryParse(rollMaxValue, out maxValue);

                    for (int j = 0; j < AppData.Session.Data.Rollers.Count; j++)
                    {
                        if (AppData.Session.Data.RollNumbers[j] >= minValue && AppData.Session.Data.RollNumbers[j] <= maxValue)
                        {
                            Activator = AppData.Session.Data.Rollers[j];
                            RecursiveFunctionCall(function.Children[i]);
                        }
                    }
                }
            }
        }

        private void FinalBossDefeated()
        {
            AppData.Session.State = InGameStateId.FinalBossDefeated;
        }

        private void PowerUp(MapObject character)
        {
            if (character == null)
                return;

            character.IsPowerUp = true;
        }

        private void IsBlindedThisTurn(MapObject character)
        {
            if (character == null)
                return;

            character.IsBlindedThisTurn = true;
        }

        private void IsCharmedThisTurn(MapObject character)
        {
            if (character == null)
                return;

            character.IsCharmedThisTurn = true;
        }

        private void IsBlockingMagicThisTurn(MapObject character)
        {
            if (character == null)
                return;

            // Adds charges instead of setting a flag, so two calls stack to 4 charges.
            character.BlockMagicCharges += 2;
        }

        private void IsBlockingAttacksThisTurn(MapObject character)
        {
            if (character == null)
                return;

            character.IsBlockingAttacksThisTurn = true;
        }

        private void ShowSuprised(MapObject character)
        {
            if (character == null)
                return;

            // These four Show* methods set a 1.2 timer on the character and skip null characters.
            // LuckyStarReward uses the same value for the heroes' HappyTimer.
            character.SuprisedTimer = 1.2f;
        }

        private void ShowHappy(MapObject character)
        {
            if (character == null)
                return;

            character.HappyTimer = 1.2f;
        }

        private void ShowAttack(MapObject character)
        {
            if (character == null)
                return;

            character.AttackingTimer = 1.2f;
        }

        private void ShowUnhappy(MapObject character)
        {
            if (character == null)
                return;

            character.UnhappyTimer = 1.2f;
        }

        private void UseWeapon(MapObject character)
        {
        }

        private void Intervention(MapObject character)
        {
            // This component is stored in Session.Data.Script before the intervention begins, so
            // the session keeps a reference to the script that started it.
            AppData.Session.Data.Script = this;
            AppSupportFunctions.BeginAzkallorIntervention(character, AzkallorInterventionId.Custom);
        }

        private void RollDialogue(MapObject character, int sides)
        {
            // Rollers always holds exactly the one character, so the loop draws a single number
            // from 1..sides. Switching to the Roll state and storing this script in
            // Session.Data.Script leaves the result for RollDialogueResults to consume through the
            // shared lists.
            AppData.Session.Data.Rollers.Clear();
            AppData.Session.Data.Rollers.Add(character);
            AppData.Session.Data.RollNumbers.Clear();
            AppData.Session.Data.Script = this;
            for (int i = 0; i < AppData.Session.Data.Rollers.Count; i++)
            {
                AppData.Session.Data.RollNumbers.Add(AppData.Session.Random.Next(1, sides + 1));
            }
            AppData.Session.State = InGameStateId.Roll;
        }

        private void PrintText(string text)
        {
            GridCell position = new GridCell(0, 0);

            // The position comes from Activator first, then from Owner. If Activator is null and
            // Owner is not a MapObject, the text still plays at (0,0). Only when both are null is
            // nothing shown.
            if (Activator != null)
            {
                position = Activator.Position;
            }
            else if (Owner != null)
            {
                MapObject obj = Owner as MapObject;

                if (obj != null)
                {
                    position = obj.Position;
                }
            }
            else
            {
                return;
            }

            App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(text, position);
        }

        private void SkullText(string text)
        {
            AppData.Session.Azkallor.CustomSkullRollText = text;
        }

        //can be called by map entries, tiles, events, enemies, hero etc
        private void ExecuteScript(string scriptName)
        {
            // Looks up a "ScriptRef" template by name and runs its root node like any function
            // node. An unknown name does nothing.
            XmlData scriptXml = AppData.Templates.FindTemplate("ScriptRef", scriptName);

            if (scriptXml != null)
            {
                RecursiveFunctionCall(scriptXml);
            }
        }

        //returns the component owner GameObject.
        private GameObject SelectFromSelf()
        {
            return Owner;
        }

        //returns the activator GameObject.
        private GameObject SelectFromActivator()
        {
            return Activator;
        }

        //returns first defender.
        private GameObject SelectFromDefender()
        {
            // Only the first entry of the shared Defenders list is returned. It is filled by
            // PickAttackTarget and the Launch* functions, and null is returned when the list is
            // empty.
            if (AppData.Session.Data.Defenders.Count < 1)
            {
                return null;
            }

            return AppData.Session.Data.Defenders[0];
        }

        //creates a GridCell from the activator position forward in the direction of the target by 'offset' element.
        private GameObject SelectFromActivatorForwardOffset(int offset, MapObjectType type)
        {
            GridCell direction, forwardPosition;
            // Needs at least one TargetLocation and a non-null Activator. Each axis of the
            // difference is clamped to -1..1, giving one of eight step directions. Example:
            // Activator (2,2) and target (5,3) give (3,1), which is clamped to (1,1).
            direction = TargetLocations[0] - Activator.Position;

            if (direction.X > 1)
            {
                direction.X = 1;
            }
            if (direction.Y > 1)
            {
                direction.Y = 1;
            }
            if (direction.X < -1)
            {
                direction.X = -1;
            }
            if (direction.Y < -1)
            {
                direction.Y = -1;
            }

            // With direction (1,1) and offset 2 from (2,2), the cell checked is (4,4). The first
            // object there of the requested type is returned, otherwise null.
            forwardPosition = Activator.Position + direction * offset;

            //vector is executed, we need to check for objects at the new position
            List<MapObject> tiles = AppSupportFunctions.TilesAt(forwardPosition, Activator.MapAreaRef);

            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].Type == type)
                {
                    return tiles[i];
                }
            }

            return null;
        }

        //mostly for discretemapobject
        private void SetVariableValue(MapObject mapObject, string variableName, string variableValue)
        {
            if (mapObject == null)
                return;

            //string names
            if (variableName == "IsOpen")
            {
                // bool.TryParse writes false to the field when parsing fails, so any value other
                // than "true" or "false" (ignoring case) clears the flag rather than leaving it
                // unchanged. Unrecognised variable names change nothing.
                bool.TryParse(variableValue, out mapObject.IsOpen);
            }
            if (variableName == "HasSearched")
            {
                bool.TryParse(variableValue, out mapObject.HasSearched);
            }
            if (variableName == "IsHidden")
            {
                bool.TryParse(variableValue, out mapObject.IsHidden);
            }
            if (variableName == "IsBroken")
            {
                bool.TryParse(variableValue, out mapObject.IsBroken);
            }
            if (variableName == "IsDead")
            {
                bool.TryParse(variableValue, out mapObject.IsDead);
            }
            if (variableName == "IsDisarmed")
            {
                bool.TryParse(variableValue, out mapObject.IsDisarmed);
            }
            if (variableName == "IsMonsterAwake")
            {
                bool.TryParse(variableValue, out mapObject.IsMonsterAwake);
            }
            if (variableName == "HasTriggered")
            {
                bool.TryParse(variableValue, out mapObject.HasTriggered);
            }

        }

        private void BeginDialogue()
        {
            // Clears the speech list and index so that Speech calls that follow in the same script
            // append a fresh dialogue in order. The dialogue is played only after this script
            // finishes its current pass.
            AppData.Session.State = InGameStateId.Dialogue;

            AppData.Session.Data.DialogueSpeeches.Clear();
            AppData.Session.Data.DialogueSpeechIndex = 0;
            AppData.Session.Data.SpeechStarted = false;
            AppData.Session.Data.Script = this;//set to call this script after dialogue
        }

        private void Speech(string speakerName, string text)
        {
            AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData { MapObjectName = speakerName, Text = text });
        }

        //returns a name from a giving MapObject GameObject
        private string GetName(MapObject mapObject)
        {
            if (mapObject == null)
                return null;

            return mapObject.Name;
        }

        private GameObject FindByName(string name)
        {
            // Returns null for a null or empty name, or when no area is set. Otherwise the search
            // runs across the whole map that owns the area.
            if (name == null || name == string.Empty || MapAreaRef == null)
                return null;

            return AppHelpers.FindGlobalMapObjectWithName(MapAreaRef.MapRef, name);
        }

        private void StartCutscene()
        {
            AppData.Session.IsPlayingCutscene = true;
        }

        private void EndCutscene()
        {
            AppData.Session.IsPlayingCutscene = false;
        }

        private object SelectRandomVariableValue(XmlData functionXml)
        {
            int variableCount = 0;

            for (int i = 0; i < functionXml.Children.Count; i++)
            {
                if (functionXml.Children[i].Type == "Variable")
                {
                    variableCount++;
                }
            }

            // Two passes: count the Variable children, then pick a uniform index and return that
            // Variable's raw Value string, unconverted. Example: three Variables and a draw of 1
            // return the second one's Value. With none, Next(0, 0) returns 0, no match is found,
            // and the result is null.
            int randomVariable = AppData.Session.Random.Next(0, variableCount);
            variableCount = 0;

            for (int i = 0; i < functionXml.Children.Count; i++)
            {
                if (functionXml.Children[i].Type == "Variable")
                {
                    if (randomVariable == variableCount)
                    {
                        return functionXml.Children[i].GetValue("Value");
                    }

                    variableCount++;
                }
            }

            return null;
        }

        private void EndGame()
        {
            AppData.Session.Data.GameEnded = true;
        }

        private void RandomEntry(int entryChance, XmlData functionXml)
        {
            // Next(1, 101) gives 1..100, so an entryChance of 25 passes on 25 of 100 outcomes. 100
            // or more always passes, and 0 or less never does.
            int diceRoll = AppData.Session.Random.Next(1, 101);

            if (diceRoll <= entryChance)
            {
                for (int i = 0; i < functionXml.Children.Count; i++)
                {
                    // Children go straight to ScriptFunction instead of RecursiveFunctionCall.
                    // Roll children, and Functions nested inside these Functions, are not reached
                    // from here.
                    if (functionXml.Children[i].Type == "Function")
                    {
                        ScriptFunction(functionXml.Children[i]);
                    }
                }
            }
        }

        private void LuckyStarReward()
        {
            // Each star adds 400. Only the star that brings the count to exactly 3 adds the 1000
            // bonus and plays the sound, so three stars total 2200.
            AppData.Session.Score += 400;
            AppData.Session.LuckyStarsFound++;
            App.Singleton.MainPage.GameControl.StarRewardScaleAnimator.Reset();

            if (AppData.Session.LuckyStarsFound == 3)
            {
                AppData.Session.Score += 1000;
                AppAudio.PlaySfx("3stars1");
            }

            for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
            {
                AppData.Session.HeroRefs[i].HappyTimer = 1.2f;
            }
        }

        private void HeroismPotion(MapObject character)
        {
            if (character == null)
                return;

            //add additional actions before discarding
            character.ActionsRemaining += 2;
        }


        /// <summary>
        /// Static, so it uses no per-run state. TraverseFind collects Trap objects reachable from
        /// the hero's position. A trap is revealed only if it is not disarmed, still hidden, and
        /// its tile lies in an already discovered part of its own area.
        /// </summary>
        public static void DetectTraps(MapObject hero)
        {
            List<GridCell> positions = new List<GridCell>();
            List<MapObject> traps = new List<MapObject>();

            AppSupportFunctions.TraverseFind(hero.MapAreaRef, hero.Position,
                                            6, hero.Position, positions, traps,
                                            MapObjectType.Trap);
            bool trapFound = false;

            for (int i = 0; i < traps.Count; i++)
            {
                if (traps[i].IsDisarmed)
                    continue;

                if (traps[i].IsHidden == false)
                    continue;

                //create relative search position from map position
                int index = AppHelpers.GetSingleMapRelativeIndex(traps[i]);
                //get area containing the map positions
                MapArea area = traps[i].MapAreaRef;

                //the item is outside of the discovered areas of the map
                if (area.TilesDiscovered[index] == false)
                    continue;

                traps[i].IsHidden = false;
                App.Singleton.MainPage.GameControl.MapControl.SignalAlpha(traps[i]);
                trapFound = true;
            }

            if (trapFound)
            {
                // One of the three lines is chosen with equal chance, and the line and sound play
                // once per call however many traps were revealed.
                int speechIndex = AppData.Session.Random.Next(0, 3);

                if (speechIndex == 0)
                {
                    CharacterTalk(hero, "A trap has been found!");
                }
                else if (speechIndex == 1)
                {
                    CharacterTalk(hero, "Carefull, there is a trap ahead!");
                }
                else if (speechIndex == 2)
                {
                    CharacterTalk(hero, "Another trap on our path!");
                }

                AppAudio.PlaySfx(SoundId.TrapDetected);
            }
        }

        private void RaiseTrigger(MapObject tile)
        {
            if (tile == null)
            {
                return;
            }
            ScriptComponent script = tile.GetComponent<ScriptComponent>();

            if (script != null)
            {
                // The tile's script is reset with this run's Activator and that activator's area,
                // and the tile's own cell becomes target slot 0 before OnTrigger runs. Activator
                // must therefore be non-null here.
                script.ClearValues(Activator, Activator.MapAreaRef);
                script.TargetLocations.Add(tile.Position);
                script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
            }
        }

        private void Disarm(MapObject tile)
        {
            if (tile == null)
                return;

            tile.IsDisarmed = true;
        }

        private void AlterPosition(MapObject character, MapObject newTile)
        {
            if (character == null)
                return;
            if (newTile == null)
                return;

            // After the grid move, the visual position is synced and hero visibility is recomputed
            // for the character's area, so fog of war follows the teleport.
            AppSupportFunctions.AlterPosition(character, newTile.Position);

            character.SetVisualPositionFromGridPosition();
            AppFunctionsManager.ComputeHeroVisibility(character.MapAreaRef);
        }

        private int ReadBaseAttribute(AttributeId attributeId, MapObject character)
        {
            if (character == null)
            {
                return 0;
            }

            if (attributeId == AttributeId.Attack)
            {
                return character.Attack;
            }
            else if (attributeId == AttributeId.Defense)
            {
                return character.Defense;
            }
            else if (attributeId == AttributeId.Life)
            {
                return character.Life;
            }
            else if (attributeId == AttributeId.Mind)
            {
                return character.Mind;
            }
            else if (attributeId == AttributeId.SaveVsDeath)
            {
                return character.SaveVsDeath;
            }
            else if (attributeId == AttributeId.Movement)
            {
                return character.Movement;
            }

            return 0;
        }

        private void GainGold(int amount, MapObject character)
        {
            if (character == null)
                return;

            // The gold goes to the shared party purse; the character is only required to be
            // non-null. The text shows "+5 gold" for 5, "0 gold" for 0 and "-5 gold" for -5.
            AppData.Session.PartyGold += amount;

            if (amount > 0)
            {
                PrintText("+" + amount.ToString() + " gold");
            }
            else
            {
                PrintText(amount.ToString() + " gold");
            }
        }

        private void AlterTemporaryAttribute(int amount, AttributeId attributeId, MapObject character, int length, TemporaryStatEffectUsageId usageId)
        {
            if (character == null)
                return;

            // length becomes the number of uses left, usageId governs how uses are counted, and
            // the script owner is recorded as the effect's source.
            TemporaryStatEffectData temporaryEffect = new TemporaryStatEffectData();
            temporaryEffect.Amount = amount;
            temporaryEffect.AttributeId = attributeId;
            temporaryEffect.ScriptOwner = Owner;
            temporaryEffect.UsesRemaining = length;
            temporaryEffect.UsageId = usageId;

            character.TemporaryStatEffects.Add(temporaryEffect);
        }

        public static void CharacterTalk(MapObject character, string text)
        {
            // Display time scales with length but has a floor of 1: 40 characters give 2.0 and 10
            // characters give 0.5, which is raised to 1.0. The talk is queued as a component
            // update, so it does not block the script.
            AppFunctionsManager.AddComponentUpdate(new CharacterParallelTalkUpdater() { Character = character, Text = text, Timer = Math.Max(1f, text.Length * 0.05f) });
        }

        public static void Damage(int amount, DamageType damageType, MapObject attacker, MapObject defender, bool allowDefenseRoll)
        {
            if (defender == null)
                return;

            // ReceiveDamage returns the damage actually applied. The floating "-N health!" text
            // and the hurt timer appear only when that amount is positive and the defender's
            // DeathCheatTimer is above zero.
            int actualDamageDone = AppSupportFunctions.ReceiveDamage(attacker, defender, amount, damageType, allowDefenseRoll);

            if (actualDamageDone > 0 && defender.DeathCheatTimer > 0f)
            {
                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format("-{0} health!", actualDamageDone), defender.Position);
                defender.HurtTimer = 0.75f;
            }
        }

        private void AlterHealth(int amount, MapObject character)
        {
            if (character == null)
                return;

            // Healing is capped at the character's Life value from GetAttributeValueFromMapObject.
            // Example: Health 8 with Life 10 and +5 ends at 10. Death is triggered only below
            // zero: Health 2 with -2 leaves 0 alive, while -3 gives -1 and kills.
            character.Health += amount;

            //should not stack above life
            int maxLifeAmount = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, character);

            if (character.Health > maxLifeAmount)
            {
                character.Health = maxLifeAmount;
            }

            if (character.Health < 0)
            {
                AppSupportFunctions.KillCharacter(character, null);
            }
        }

        private void AlterAttribute(int amount, AttributeId attributeId, MapObject character)
        {
            if (character == null)
                return;

            // Count is the default when no attributeId variable is given, so an unset attribute
            // does nothing. Changes go to the base fields permanently, unlike
            // AlterTemporaryAttribute, and attributes not listed below are left unchanged.
            if (attributeId == AttributeId.Count)
                return;
            
            if (attributeId == AttributeId.Attack)
            {
                character.Attack += amount;
            }
            else if (attributeId == AttributeId.Defense)
            {
                character.Defense += amount;
            }
            else if (attributeId == AttributeId.Life)
            {
                character.Life += amount;
            }
            else if (attributeId == AttributeId.SaveVsTraps)
            {
                character.SaveVsTraps += amount;
            }
            else if (attributeId == AttributeId.Mind)
            {
                character.Mind += amount;
            }
            else if (attributeId == AttributeId.Movement)
            {
                character.Movement += amount;
            }
            else if (attributeId == AttributeId.SaveVsDeath)
            {
                character.SaveVsDeath += amount;
            }
        }

        private int SelectFromAttribute(AttributeId attributeId, MapObject character)
        {
            if (character == null)
            {
                return 0;
            }

            if (attributeId == AttributeId.Count)
            {
                return 0;
            }

            // Count and a null character both yield 0, which lets a script use the result in
            // arithmetic without special cases.
            return AppSupportFunctions.GetAttributeValueFromMapObject(attributeId, character);
        }

        private MapObject SelectFromTargetGroupAlignmentSlot(TargetGroupId[] targetGroupIds, TargetAlignmentId[] targetAlignmentIds, int slot)
        {
            if (targetGroupIds == null)
                return null;

            if (targetAlignmentIds == null)
                return null;

            // Both filter arrays must be given. A slot at or beyond the number of targets yields
            // null, while a negative slot would fail on the list index.
            if (TargetLocations.Count <= slot)
                return null;

            MapObject selectTarget;

            AppSupportFunctions.GetValidTargetFromTile(Activator, TargetLocations[slot], MapAreaRef, targetAlignmentIds, targetGroupIds, out selectTarget);

            return selectTarget;
        }

        private MapObject SelectFromTargetGroupSlot(TargetGroupId [] targetGroup, int slot)
        {
            if (targetGroup == null)
                return null;

            if (TargetLocations.Count <= slot)
                return null;

            MapObject selectTarget;

            AppSupportFunctions.GetValidTargetFromTile(Activator, TargetLocations[slot], MapAreaRef, null, targetGroup, out selectTarget);

            return selectTarget;
        }

        private GridCell SelectFromTargetLocationSlot(int slot)
        {
            // An out-of-range slot yields (0,0) instead of failing, so a script that reads a
            // missing target works with the origin cell.
            if (TargetLocations.Count <= slot)
                return new GridCell(0, 0);

            return TargetLocations[slot];
        }

        private int Multiply(int firstNumber, int secondNumber)
        {
            return firstNumber * secondNumber;
        }

        private int Add(int firstNumber, int secondNumber)
        {
            return firstNumber + secondNumber;
        }

        private int Subtract(int firstNumber, int secondNumber)
        {
            return firstNumber - secondNumber;
        }

        private int Divide(int firstNumber, int secondNumber)
        {
            // Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives -3. A zero
            // secondNumber, which is also the default when the variable is missing, throws
            // DivideByZeroException.
            return firstNumber / secondNumber;
        }

        //can be called by tiles, enemies, hero etc
        public void LaunchBounceProjectile(MapObject attacker, MapObject defender, int maxBounces, bool allowDiagonals)
        {
            if (attacker == null)
            {
                return;
            }

            if (defender == null)
            {
                return;
            }

            // Switching to the Projectiles state and storing this script in Session.Data.Script
            // hands the attack to the projectile phase, with the defender registered as the only
            // target.
            AppData.Session.State = InGameStateId.Projectiles;
            AppData.Session.Data.Defenders.Clear();
            AppData.Session.Data.Attacker = attacker;
            AppData.Session.Data.Script = this;
            AppData.Session.Data.IsDefaultAttack = false;
            AppData.Session.Data.Defenders.Add(defender);

            Projectile projectile = AppSupportFunctions.LaunchProjectile(attacker.Position,
                                                                        defender.Position,
                                                                        attacker,
                                                                        defender,
                                                                        MapAreaRef,
                                                                        maxBounces);

            // The bounce count starts at 0, and the first defender is listed as already hit in
            // BouncedTargets.
            projectile.Bounces = 0;
            projectile.AllowDiagonalBounce = allowDiagonals;
            projectile.BouncedTargets = new List<MapObject>();
            projectile.BouncedTargets.Add(defender);
        }

        public void LaunchImpactProjectile(MapObject attacker, MapObject defender)
        {
            if (attacker == null)
            {
                return;
            }

            if (defender == null)
            {
                return;
            }

            AppData.Session.State = InGameStateId.Projectiles;
            
            AppData.Session.Data.Defenders.Clear();
            
            AppData.Session.Data.Attacker = attacker;
            
            AppData.Session.Data.Script = this;
            AppData.Session.Data.IsDefaultAttack = false;
            AppData.Session.Data.Defenders.Add(defender);

            // Same session setup as the bounce launch, but the last argument is 0 and no bounce
            // list is set up.
            AppSupportFunctions.LaunchProjectile(attacker.Position,
                                                defender.Position,
                                                attacker, 
                                                defender, 
                                                MapAreaRef, 
                                                0);
        }

        //can be called by tiles, enemies, hero etc
        public void LaunchProjectile(DamageType damageType, int damageAmount, MapObject attacker, MapObject defender)
        {
            if (attacker == null)
            {
                return;
            }

            if (defender == null)
            {
                return;
            }

            // Only prepares the session: Defenders is reset to this one defender and the state
            // becomes Projectiles with the damage type recorded. No projectile object is created
            // in this method.
            AppData.Session.Data.Defenders.Clear();

            AppData.Session.State = InGameStateId.Projectiles;
            
            AppData.Session.Data.AttackDamageType = damageType;
            AppData.Session.Data.Attacker = attacker;
            AppData.Session.Data.Defenders.Add(defender);
            AppData.Session.Data.Script = this;
        }

        //called by tiles, obects, enemies, hero etc
        public GridCell SelfPosition()
        {
            // Owner must be a MapObject, otherwise the as cast gives null and reading Position
            // throws.
            return (Owner as MapObject).Position;
        }

        //triggers an attack action initiated by a map event entry
        public void Attack(MapObject attacker)
        {
            if (attacker == null)
            {
                return;
            }
            // Defenders is cleared here, so PickAttackTarget calls must come after Attack in the
            // script for their targets to remain.
            AppData.Session.State = InGameStateId.BattleAttack;
            AppData.Session.Data.Attacker = attacker;
            AppData.Session.Data.Defenders.Clear();
        }

        //triggers a defend action initiated by a map event entry
        public void PickAttackTarget(MapObject defender)
        {
            if (defender == null)
            {
                return;
            }

            // Appends, so several calls build a multi-target list. Duplicates are not filtered.
            AppData.Session.Data.Defenders.Add(defender);
        }

        public int DiceRoll(int winSides, int sides, int count)
        {
            // The arguments are passed to RollDice in the order count, winSides, sides, which
            // differs from this method's own parameter order.
            return AppData.Session.RollDice(count, winSides, sides);
        }

        public int SingleRoll(int sides)
        {
            // Draws uniformly from 1..sides inclusive. For example, sides 20 gives 1..20.
            return AppData.Session.Random.Next(1, sides + 1);
        }

        public void DropCoins(int gold, GridCell position)
        {
            GridCell emptyTile = position;

            // The drop lands on an empty tile found around the position. If none is found, no
            // coins are created and the gold is not awarded.
            if (AppSupportFunctions.FindEmptyTileAroundPosition(position, MapAreaRef, ref emptyTile))
            {
                MapObject coins = AppSupportFunctions.CreateMapObjectFromTemplate("GoldCoins", MapAreaRef, emptyTile);
                coins.Gold = gold;
                coins.DisplayName = gold.ToString() + " gold";
                // Next(0, 5) gives 0..4, so the angle is one of 0, 90, 180, 270 or 360.
                coins.RenderAngle = AppData.Session.Random.Next(0, 5) * 90;
                App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(coins);
            }
        }

        public void LearnPower(string powerId, MapObject character)
        {
            AppSupportFunctions.CreateHolderPower(powerId, character);
        }

        public void DropItem(string powerId, GridCell position)
        {
        }

        public void SpawnCharacter(string characterId, GridCell position)
        {
            // The new character gets a script reference component, full movement, one action and
            // health equal to its Life value, and is awake at once. The map control is then told
            // about it so it is displayed.
            MapObject character = AppSupportFunctions.CreateMapObjectFromTemplate(characterId, MapAreaRef, position);
            AppSupportFunctions.CreateScriptRefComponent(character, character.MapAreaRef.MapRef);
            character.MovesRemaining = character.Movement;
            character.ActionsRemaining = 1;
            character.Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, character);
            character.IsMonsterAwake = true;
            App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(character);
        }

        public void SpawnObjectOnTile(string name, MapObject tile)
        {
            if (tile == null)
                return;

            // Same setup as SpawnCharacter, but the template is named by name and the object is
            // placed on the given tile's position. A null tile spawns nothing.
            MapObject character = AppSupportFunctions.CreateMapObjectFromTemplate(name, MapAreaRef, tile.Position);
            AppSupportFunctions.CreateScriptRefComponent(character, character.MapAreaRef.MapRef);
            character.MovesRemaining = character.Movement;
            character.ActionsRemaining = 1;
            character.Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, character);
            character.IsMonsterAwake = true;
            App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(character);
        }

        public void DropPower(string powerId, GridCell position)
        {
            GridCell emptyTile = position;

            if (AppSupportFunctions.FindEmptyTileAroundPosition(position, MapAreaRef, ref emptyTile))
            {
                // powerId doubles as the template name for the holder object, which gets a script
                // reference component before it is shown.
                MapObject powerHolder = AppSupportFunctions.CreateMapObjectFromTemplate(powerId, MapAreaRef, emptyTile);
                AppSupportFunctions.CreateScriptRefComponent(powerHolder, powerHolder.MapAreaRef.MapRef);
                App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(powerHolder);
            }
        }

        private void Activate(MapObject mapObject)
        {
            if (mapObject == null)
            {
                return;
            }

            AppData.Session.State = InGameStateId.ChangeCharacterTurn;
            AppData.Session.Data.NextCharacterTurn = mapObject;
        }

        private bool IsMapobjectEnemyWithTeam(MapObject mapObject, string teamName)
        {
            if (mapObject == null)
                return false;

            // A null object counts as not an enemy, so scripts get false instead of an error.
            return AppSupportFunctions.AreEnemies(mapObject.Team, teamName);
        }

        private void JoinTeam(MapObject mapObject, string newTeam)
        {
            if (mapObject == null)
                return;

            // Captured before the team change so the leader line can tell whether the party grew
            // from a single hero.
            bool showAdvice = (AppData.Session.HeroRefs.Count == 1);

            // Only members of "HeroesA" are removed from the hero list, so objects from any other
            // team are never removed here.
            if (mapObject.Team == "HeroesA")
            {
                AppData.Session.HeroRefs.Remove(mapObject);
            }

            mapObject.Team = newTeam;

            // The object joins the hero list if its new team matches any current hero's team.
            // Visibility is recomputed once, and break prevents adding it twice.
            for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
            {
                if (mapObject.Team == AppData.Session.HeroRefs[i].Team)
                {
                    AppData.Session.HeroRefs.Add(mapObject);
                    AppFunctionsManager.ComputeHeroVisibility(mapObject.MapAreaRef);
                    break;
                }
            }

            if (showAdvice && AppData.Session.HeroRefs.Count > 1)
            {
                CharacterTalk(AppData.Session.LeaderHeroRef, "I am the new party leader now");
            }

            // The leadership advice entry is added to the encyclopedia only once per checkpoint,
            // and it triggers the animation to the expanded item.
            if (!AppData.Checkpoint.EncyclopediaDiscovered.Contains(TutorialEncyclopediaId.AdviceLeadership))
            {
                AppData.Checkpoint.EncyclopediaDiscovered.Add(TutorialEncyclopediaId.AdviceLeadership);
                App.Singleton.MainPage.GameControl.IsEncyclopediaAnimating = true;
                App.Singleton.MainPage.GameControl.NextSelectedExpanedItem = TutorialEncyclopediaId.AdviceLeadership;
            }
        }

        private void GainItem(MapObject mapObject, string itemId)
        {
            if (mapObject == null)
                return;
        }

        private void GainPower(MapObject mapObject, string powerId)
        {
            if (mapObject == null)
                return;
        }

        private void AlterGold(MapObject mapObject, int gold)
        {
            if (mapObject == null)
                return;

            AppData.Session.PartyGold += gold;
        }

        private void AlterAttribute(MapObject mapObject, AttributeId attributeId, int amount)
        {


        }

        private void EndTurn(MapObject character)
        {
            if (character == null)
                return;

            // An action point is spent before the character is marked as having moved, so both
            // take effect for this character's turn.
            AppSupportFunctions.ReduceActionPoint(character);
            AppSupportFunctions.CharacterHasMadeHisMove(character);
        }
    }
}
