/*
 * Static helpers shared across the game: percentage and interpolation math, grid and tile lookups,
 * XML loading into XmlData trees, and reflection-driven reading and writing of public fields.
 * Packaged XML is fetched through Unity's Resources as a TextAsset, wrapped in a MemoryStream, and
 * parsed by LoadXmlDataFromFileContents into XmlData nodes whose attributes become name-value
 * pairs. SetObjectFields walks an object's public fields and hands matching name/value strings to
 * SetVariableFromField, which parses the text according to the field's type.
 * CreateMapObjectStringXml goes the other way and writes the fields that IsEditableType accepts.
 * Map queries scan MapArea.MapObjects linearly and return either the first match or a fresh list.
 * The only static state is the shared Random and the timer field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using System.IO;
using DarkQuestSilverlight;
using UnityEngine;
using XmlData = System.Windows.XmlData;
using NameValuePair = System.Windows.NameValuePair;

namespace DarkQuestSilverlight
{
/* static */ public static class AppHelpers
    {
        /// <summary>
        /// Holds the moment recorded by StartTimeLog and is overwritten on each call.
        /// </summary>
        static DateTime PerfomanceTimer;


        /// <summary>
        /// Masking with int.MaxValue keeps the low 31 bits of the tick count, so the seed is never
        /// negative.
        /// </summary>
        public static System.Random Random = new System.Random((int)(DateTime.Now.Ticks & int.MaxValue));

        /// <summary>
        /// Returns percent of value as a fraction of 100. For example, value 80 and percent 25 give
        /// 2000 / 100 = 20. Percents below 0 or above 100 are not clamped, so 150 gives one and a
        /// half times value.
        /// </summary>
        public static float Percent(float value, int percent)
        {
            return (percent * value) / 100f;
        }

        /// <summary>
        /// Computes in float and then truncates toward zero. Value 7 at 50 percent gives 3.5, which
        /// becomes 3, and value -7 at 50 percent gives -3.5, which becomes -3.
        /// </summary>
        public static int Percent(int value, int percent)
        {
            return (int)((float)(percent) * (float)value / 100f);
        }

        public static string RemoveNamespaceFromString(string value)
        {
            // Splitting on dots with empty entries removed makes the last entry the text after the
            // final dot. "A.B.Hero" gives "Hero", and a trailing dot as in "A.B." gives "B". An
            // empty string or one made only of dots yields no entries, so the index below throws.
            var list = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return list[list.Length - 1];
        }

        /// <summary>
        /// For each public field of the runtime type, every pair whose first element exactly equals
        /// the field name, case included, is applied through SetVariableFromField, with element 1
        /// as the text value. Duplicate names are applied in list order, so the last one wins.
        /// Names with no matching field are ignored, and fields whose type SetVariableFromField
        /// does not handle keep their value.
        /// </summary>
        public static void SetObjectFields(object setobject, List<string[]> namevaluepairs)
        {
            Type thetype = setobject.GetType();
            // GetFields with no binding flags returns public fields only, static ones included.
            var members = thetype.GetFields();

            foreach (var member in members)
            {
                for (int nameValCount = 0; nameValCount < namevaluepairs.Count; nameValCount++)
                {
                    if (namevaluepairs[nameValCount][0] == member.Name)
                    {
                        SetVariableFromField(member, setobject, namevaluepairs[nameValCount][1]);
                    }
                }
            }

        }


        /// <summary>
        /// Turns a screen position into a grid cell. The scroll offset is subtracted, then the
        /// result is divided by the scaled cell size on each axis.
        /// </summary>
        public static GridCell FindMapGridpointFromMouse(Vector2 mouseposition, Vector2 scrolling, Vector2 scale)
        {
            Vector2 offset = new Vector2((mouseposition.X - scrolling.X),
                                         (mouseposition.Y - scrolling.Y));
            float calcx = (offset.X) / (AppConstants.GridWidth * scale.X);
            float calcy = (offset.Y) / (AppConstants.GridHeight * scale.Y);
            // The int cast truncates toward zero, so a point half a cell left of the origin (-0.5)
            // and one half a cell right of it (0.5) would both land in column 0. Subtracting one
            // first gives -1.5, which truncates to -1, the cell left of the origin.
            if (offset.X < 0)
            {
                calcx--;
            }
            if (offset.Y < 0)
            {
                calcy--;
            }

            return new GridCell((int)calcx, (int)calcy);
        }


        /// <summary>
        /// Returns the Subscripts of the first top-level script whose Id is Event and whose
        /// "EventId" value equals id. The search does not descend into subscripts, and it returns
        /// null when nothing matches.
        /// </summary>
        public static AdvancedScript[] FindScriptNest(AdvancedScript[] scripts, string type, string id)
        {
        
            for (int scriptCount = 0; scriptCount < scripts.Length; scriptCount++)
            {
                if (scripts[scriptCount].Id == AdvancedScriptId.Event)
                {
                    string eventId = scripts[scriptCount].GetValue("EventId");
                    if (eventId == id)
                    {
                        return scripts[scriptCount].Subscripts;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Searches depth-first in pre-order: the node itself is tested before its children, and
        /// children are tested in order. The first match in document order is therefore returned,
        /// or null if none matches.
        /// </summary>
        public static XmlData FindXmlNodeWithType(string type, XmlData xml)
        {
            if (type == xml.Type)
            {
                return xml;
            }
            for (int nodeCount = 0; nodeCount < xml.Children.Count; nodeCount++)
            {
                XmlData tempXml = FindXmlNodeWithType(type, xml.Children[nodeCount]);
                if (tempXml != null)
                {
                    return tempXml;
                }
            }


            return null;
        }

        /// <summary>
        /// Maps a cell in the copied block to its rotated position. Example: height 5, cellX 2,
        /// cellY 1, copyFromX 4, copyFromY 3 gives (4 + 5 - 1 - 1, 3 + 2) = (7, 5).
        /// </summary>
        public static GridCell RotateCell(int cellX, int cellY,
                                 int copyFromX, int copyFromY,
                                 int copyFromWidth, int copyFromHeight)
        {
            // Row 0 of the source maps to the last column, copyFromX + copyFromHeight - 1, and the
            // source column becomes the row offset. This is a quarter turn clockwise when y grows
            // downward. The rotated block is copyFromHeight cells wide.
            int calcx = copyFromX + copyFromHeight - cellY - 1;
            int calcy = copyFromY + cellX;

            return new GridCell(calcx, calcy);
        }

        /// <summary>
        /// Depth-first search for a node whose Type and "Id" attribute both match exactly. A node
        /// with the right type but another Id is searched below just like a node of another type,
        /// so matches nested inside same-type nodes are still found. Returns the first match in
        /// document order, or null.
        /// </summary>
        public static XmlData FindXmlNodeWithTypeAndId(string type, string Id, XmlData xml)
        {
            if (type == xml.Type)
            {
                if (xml.GetValue("Id") == Id)
                {
                    return xml;
                }
                else
                {
                    for (int nodeCount = 0; nodeCount < xml.Children.Count; nodeCount++)
                    {
                        XmlData tempXml = FindXmlNodeWithTypeAndId(type, Id, xml.Children[nodeCount]);
                        if (tempXml != null)
                        {
                            return tempXml;
                        }
                    }
                }
            }
            else
            {
                for (int nodeCount = 0; nodeCount < xml.Children.Count; nodeCount++)
                {
                    XmlData tempXml = FindXmlNodeWithTypeAndId(type, Id, xml.Children[nodeCount]);
                    if (tempXml != null)
                    {
                        return tempXml;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Builds an XmlData tree from elements and their attributes only; text, comments and other
        /// node types are skipped. The first element read must be the root at depth 0, because parent
        /// stays null until root is set.
        /// </summary>
        public static XmlData LoadXmlDataFromFileContents(Stream stream)
        {
            XmlReader reader = XmlReader.Create(stream);

       

            XmlData root = null;
            XmlData parent = null; // Current parent node
            // Depth of the last element handled, used to tell a step down to a child from a
            // sibling at the same level.
            int previousDepth = 0;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                   
                    // A deeper element means the parent is now the element added last. On the
                    // first step to depth 1 the root has no children yet, so parent stays the root,
                    // which is already the right parent. Example: <A><B><C/></B></A> gives parent A
                    // for B, then parent B for C.
                    if (reader.Depth > previousDepth)
                    {
                        previousDepth = reader.Depth;
                        if (parent.Children.Count > 0)
                        {
                            parent = parent.Children[parent.Children.Count - 1];
                        }
                    }



                    // Each element becomes a node named by its tag, with its attributes copied in
                    // document order.
                    XmlData element = new XmlData();
                    element.Type = reader.Name;
                    element.Parent = parent;
                    for (int attCount = 0; attCount < reader.AttributeCount; attCount++)
                    {
                        // MoveToNextAttribute starts from the element itself, so each pass
                        // advances to the next attribute and AttributeCount passes read each
                        // attribute exactly once.
                        reader.MoveToNextAttribute();
                       
                        element.NameValues.Add(new NameValuePair(reader.Name, reader.Value));
                    }

                    // Only the first element has no parent, so every later element is attached to
                    // the current parent.
                    if (parent != null)
                    {
                        parent.Children.Add(element);
                    }

                    // The first element becomes the root and the parent for depth 1. Every later
                    // element gets Root set to it, while the root's own Root keeps its default.
                    if (root == null)
                    {
                        root = element;
                        parent = root;
                    }
                    else
                    {
                        element.Root = root;
                    }
                
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth < previousDepth) // Ending Element</>
                {
                    previousDepth = reader.Depth;
                    parent = parent.Parent;
                }
            }
            reader.Close();

            return root;
        }



        public static XmlData LoadXmlFromPackagedContents(string name)
        {
            // Drops the last four characters, taken to be ".xml", because Resources.Load expects a
            // path without extension. "Data/Items.xml" becomes "Data/Items". A name shorter than
            // four characters makes Remove throw.
            name = name.Remove(name.Length - 4);//Remove .xml



            // The as cast gives null when the resource is missing or is not a TextAsset, and
            // reading bytes then throws a NullReferenceException.
            var assetAtPath = Resources.Load(name) as TextAsset;
            Stream stream = new System.IO.MemoryStream(assetAtPath.bytes);


            XmlData xml = LoadXmlDataFromFileContents(stream);
            // The reader is closed inside the parser, but the stream is disposed here by the
            // caller.
            stream.Dispose();


            return xml;
        }


        public static XmlData LoadMapFromPackagedContents(string mapName)
        {

            // Unlike LoadXmlFromPackagedContents, no extension is stripped, so mapName is used as
            // the Resources path under Content/Maps as given.
            string path = string.Format("Content/Maps/{0}", mapName);

            var assetAtPath = Resources.Load(path) as TextAsset;
            Stream stream = new System.IO.MemoryStream(assetAtPath.bytes);



            XmlData xml = LoadXmlDataFromFileContents(stream);
            stream.Dispose();

            return xml;
        }

        /// <summary>
        /// Reads a small binary list: a 4-byte count, then for each entry a 4-byte length followed
        /// by that many UTF-8 bytes. A count of 2 followed by length 3 and "abc", then length 2 and
        /// "hi", yields {"abc", "hi"}. BitConverter uses the machine's byte order. A length over
        /// 1024 exceeds tempData, and Read throws.
        /// </summary>
        public static List<string> LoadMap(Stream stream)
        {
            byte[] tempData = new byte[1024];
            byte[] integerbytes = new byte[4];
            List<string> data = new List<string>();
            stream.Read(integerbytes, 0, 4);
            int numgroups = BitConverter.ToInt32(integerbytes, 0);
            for (int x = 0; x < numgroups; x++)
            {
                stream.Read(integerbytes, 0, 4);
                int stringlength = BitConverter.ToInt32(integerbytes, 0);
                stream.Read(tempData, 0, stringlength);
                string tempstring = System.Text.Encoding.UTF8.GetString(tempData, 0, stringlength);
                data.Add(tempstring);



            }

            return data;
        }



        /// <summary>
        /// Whitelist of field types written by CreateMapObjectStringXml, plus any enum. It differs
        /// from the types SetVariableFromField parses: double is listed here but not parsed there,
        /// while byte, Vector2, TargetAlignmentId[] and TargetGroupId[] are parsed there but not
        /// listed here.
        /// </summary>
        public static bool IsEditableType(FieldInfo Member)
        {
            if (Member.FieldType == typeof(int))
            {
                return true;
            }
            if (Member.FieldType == typeof(ushort))
            {
                return true;
            }
            if (Member.FieldType == typeof(uint))
            {
                return true;
            }
            if (Member.FieldType == typeof(double))
            {
                return true;
            }
            if (Member.FieldType == typeof(float))
            {
                return true;
            }
            if (Member.FieldType == typeof(bool))
            {
                return true;
            }
            if (Member.FieldType == typeof(string))
            {
                return true;
            }
            if (Member.FieldType == typeof(string[]))
            {
                return true;
            }

            if (Member.FieldType == typeof(GridCell))
            {
                return true;
            }
            if (Member.FieldType == typeof(ValueModifier))
            {
                return true;
            }




            if (Member.FieldType == typeof(SpellMultiplier))
            {
                return true;
            }

            if (Member.FieldType == typeof(DoubleValue))
            {
                return true;
            }




            if (Member.FieldType == typeof(DoubleValueModifier))
            {
                return true;
            }



            if (Member.FieldType == typeof(MultiTreasure))
            {
                return true;
            }

            if (Member.FieldType.IsEnum)
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Reads Experience straight off the given object, with no party lookup.
        /// </summary>
        public static int GetExperienceFromHeroOrPary(MapObject hero)
        {

            return hero.Experience;
        }

        public static int GetGoldFromHeroOrPary(MapObject hero)
        {

            return hero.Gold;
        }
        /// <summary>
        /// Adds a signed change to Gold with no clamp, so a large negative change can leave Gold
        /// below zero.
        /// </summary>
        public static void ChangeGoldFromHeroOrPary(MapObject hero, int goldChange)
        {

            hero.Gold += goldChange;
        }
        public static void SetGoldFromHeroOrPary(MapObject hero, int gold)
        {

            hero.Gold = gold;
        }


        /// <summary>
        /// Min is applied before max, so if min is greater than max the result is max. With value
        /// 4, min 5 and max 3, the value becomes 5 and then 3.
        /// </summary>
        public static void Clamp(ref double value, double min, double max)
        {
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
        }

        /// <summary>
        /// Same order as the double overload: the min check runs first, so max wins when the bounds
        /// are reversed.
        /// </summary>
        public static void Clamp(ref float value, float min, float max)
        {
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
        }

       
        /// <summary>
        /// Weight 0 gives x and weight 1 gives y. Weights are not clamped, so x 10, y 20 and weight
        /// 1.5 extrapolate to 25.
        /// </summary>
        public static float Lerp(float x, float y, float weight)
        {
            return x + (weight * (y - x));
        }

        /// <summary>
        /// The difference y - x is taken in int and then scaled in float, and the result is
        /// returned without rounding.
        /// </summary>
        public static float Lerp(int x, int y, float weight)
        {
            return x + (weight * (y - x));
        }

        /// <summary>
        /// The math runs in float and the cast truncates. With x 10, y 20 and weight 0.25, the
        /// result 12.5 becomes 12.
        /// </summary>
        public static byte Lerp(byte x, byte y, float weight)
        {
            return (byte)(x + (weight * (y - x)));
        }

        /// <summary>
        /// Multiplies by pi / 180, so 180 degrees gives pi.
        /// </summary>
        public static double ToRadians(float degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Builds "&lt;MapObject", then #Name="value" for each editable, non-null field in the
        /// order GetFields returns, and ends with "#/&gt;". The fields are separated by '#' rather
        /// than spaces. Scalars are formatted with the invariant culture, so a float 1.5 is written
        /// as "1.5" in any locale.
        /// </summary>
        public static string CreateMapObjectStringXml(MapObject mapboject)
        {
            string rows = "<MapObject";

            Type thetype = mapboject.GetType();



            var members = thetype.GetFields();

            foreach (var member in members)
            {
                if (AppHelpers.IsEditableType(member))
                {
                    object objectvalue = member.GetValue(mapboject);
                    if (objectvalue != null)
                    {
                        string membervalue = Convert.ToString(objectvalue, System.Globalization.CultureInfo.InvariantCulture);

                        // Convert.ToString on an array gives its type name, so the text is rebuilt
                        // from the elements joined with ", ". {"a","b"} becomes "a, b", which
                        // matches the single leading space that SetVariableFromField strips. The
                        // elements use their own ToString, not the invariant culture.
                        if (member.FieldType.IsArray)
                        {
                            var array = ((Array)objectvalue);
                            membervalue = string.Empty;
                            for (int arrayIndex = 0; arrayIndex < array.Length; arrayIndex++)
                            {

                                membervalue += array.GetValue(arrayIndex).ToString();
                                if (arrayIndex + 1 < array.Length)
                                {
                                    membervalue += ", ";
                                }
                            }
                        }

                        // Values equal to "0" or "False" are left out, so zero numbers, false
                        // bools and even a string field holding "0" are not written, and such
                        // fields keep whatever value they start with when read back.
                        if (membervalue != "0" && membervalue != "False")
                        {
                            rows += "#" + member.Name + "=\"" + membervalue + "\"";
                        }
                    }


                }
            }
            rows += "#/>";


            return rows;
        }


        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Any, so "1.5" gives 1.5 in every
        /// locale. When parsing fails, TryParse leaves 0 in the out value, so bad or null text
        /// returns 0 instead of throwing.
        /// </summary>
        public static float ParseCultureFloat(string value)
        {
            float tempfloat = 0f;
            float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tempfloat);
            return tempfloat;
        }

        /// <summary>
        /// Picks a parser by exact field type, and the first matching branch wins, with enums
        /// checked first. A field type that matches no branch is left untouched without error. Int,
        /// uint, byte and ushort use Parse with the current culture and throw on bad text, while
        /// floats fall back to 0 through ParseCultureFloat.
        /// </summary>
        public static void SetVariableFromField(FieldInfo member, object theobject, string value)
        {
            if (member.FieldType.IsEnum)
            {
                // Enum names are matched case-sensitively here, whereas the SpellMultiplierId and
                // target arrays below ignore case.
                member.SetValue(theobject, Enum.Parse(member.FieldType, value, false));
            }
            else
                if (member.FieldType == typeof(int))
                {
                    member.SetValue(theobject, int.Parse(value));
                }
                else
                    if (member.FieldType == typeof(uint))
                    {
                        member.SetValue(theobject, uint.Parse(value));
                    }
                    else
                        if (member.FieldType == typeof(byte))
                        {
                            member.SetValue(theobject, byte.Parse(value));
                        }
                        else
                            if (member.FieldType == typeof(ushort))
                            {
                                member.SetValue(theobject, ushort.Parse(value));
                            }
                            else
                                if (member.FieldType == typeof(float))
                                {
                                    member.SetValue(theobject, ParseCultureFloat(value));
                                }
                                else
                                    if (member.FieldType == typeof(bool))
                                    {
                                        member.SetValue(theobject, bool.Parse(value));
                                    }
                                    else
                                        if (member.FieldType == typeof(string))
                                        {
                                            member.SetValue(theobject, value);
                                        }
                                        else
                                            if (member.FieldType == typeof(GridCell))
                                            {
                                                member.SetValue(theobject, new GridCell(value));
                                            }
                                            else
                                                if (member.FieldType == typeof(Vector2))
                                                {
                                                    // Expects "x,y". Entries past the second are
                                                    // ignored, and fewer than two throw.
                                                    // NumberStyles.Any allows surrounding spaces, so
                                                    // "1.5, 2" also works.
                                                    string[] numlist = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                                    member.SetValue(theobject, new Vector2(ParseCultureFloat(numlist[0]),
                                                                                                  ParseCultureFloat(numlist[1])));
                                                }
                                                else
                                                    if (member.FieldType == typeof(string[]))
                                                    {
                                                        // Splits on commas only, then removes one leading
                                                        // space per item. "a, b,c" gives {"a","b","c"},
                                                        // while "a,  b" gives {"a"," b"} with one space
                                                        // kept.
                                                        string[] itemlist = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                                        for (int x = 0; x < itemlist.Length; x++)
                                                        {
                                                            if (itemlist[x][0] == ' ')
                                                            {
                                                                itemlist[x] = itemlist[x].Substring(1, itemlist[x].Length - 1);
                                                            }
                                                        }

                                                        member.SetValue(theobject, itemlist);
                                                    }

                                                    else
                                                        if (member.FieldType == typeof(ValueModifier))
                                                        {
                                                            member.SetValue(theobject, new ValueModifier(value));
                                                        }
                                                        else
                                                            if (member.FieldType == typeof(MultiTreasure))
                                                            {
                                                                member.SetValue(theobject, new MultiTreasure(value));
                                                            }
                                                            else
                                                                if (member.FieldType == typeof(DoubleValue))
                                                                {
                                                                    // Comma and space both separate the two ints, so
                                                                    // "3,5", "3 5" and "3, 5" all give (3, 5). Extra
                                                                    // tokens are ignored.
                                                                    string[] statvalues = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                                    member.SetValue(theobject, new DoubleValue(int.Parse(statvalues[0]), int.Parse(statvalues[1])));
                                                                }


                                                                else
                                                                    if (member.FieldType == typeof(DoubleValueModifier))
                                                                    {
                                                                        // Each of the two tokens may end in '%', but only
                                                                        // the first one's '%' switches the modifier to
                                                                        // Percentage; on the second it is just stripped.
                                                                        // "10%, 5" gives (10, 5, Percentage), and "10, 5%"
                                                                        // gives (10, 5, Additive).
                                                                        string[] statvalues = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                                        int primarymod;
                                                                        int secondarymod;


                                                                        ValueModifierId ValueModifierId = ValueModifierId.Additive;


                                                                        if (statvalues[0][statvalues[0].Length - 1] == '%')
                                                                        {
                                                                            ValueModifierId = ValueModifierId.Percentage;
                                                                            primarymod = int.Parse(statvalues[0].Substring(0, statvalues[0].Length - 1));
                                                                        }
                                                                        else
                                                                        {
                                                                            primarymod = int.Parse(statvalues[0]);
                                                                        }


                                                                        if (statvalues[1][statvalues[1].Length - 1] == '%')
                                                                        {
                                                                            secondarymod = int.Parse(statvalues[1].Substring(0, statvalues[1].Length - 1));
                                                                        }
                                                                        else
                                                                        {
                                                                            secondarymod = int.Parse(statvalues[1]);
                                                                        }



                                                                        member.SetValue(theobject, new DoubleValueModifier(primarymod, secondarymod,
                                                                                                                                           ValueModifierId));
                                                                    }


                                                                    else
                                                                        if (member.FieldType == typeof(SpellMultiplier))
                                                                        {
                                                                            // Expects a SpellMultiplierId name, matched ignoring
                                                                            // case, followed by an int, separated by a comma or
                                                                            // space.
                                                                            string[] statvalues = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                                            SpellMultiplierId SpellMultiplierId = (SpellMultiplierId)Enum.Parse(typeof(SpellMultiplierId), statvalues[0], true);
                                                                            int val = int.Parse(statvalues[1]);

                                                                            member.SetValue(theobject, new SpellMultiplier(SpellMultiplierId, val));
                                                                        }
                                                                        else
                                                                            if (member.FieldType == typeof(TargetAlignmentId[]))
                                                                            {
                                                                                // Each comma- or space-separated name is parsed
                                                                                // ignoring case, producing an array as long as the
                                                                                // token list. The TargetGroupId[] branch below works
                                                                                // the same way.
                                                                                string[] namelist = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                TargetAlignmentId[] tempalignments = new TargetAlignmentId[namelist.Length];
                                                                                for (int alignmentsCount = 0; alignmentsCount < tempalignments.Length; alignmentsCount++)
                                                                                {
                                                                                    tempalignments[alignmentsCount] = (TargetAlignmentId)Enum.Parse(typeof(TargetAlignmentId), namelist[alignmentsCount], true);
                                                                                }
                                                                                member.SetValue(theobject, tempalignments);
                                                                            }
                                                                            else
                                                                                if (member.FieldType == typeof(TargetGroupId[]))
                                                                                {
                                                                                    string[] namelist = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                                                                    TargetGroupId[] tempgroups = new TargetGroupId[namelist.Length];
                                                                                    for (int groupsCount = 0; groupsCount < tempgroups.Length; groupsCount++)
                                                                                    {
                                                                                        tempgroups[groupsCount] = (TargetGroupId)Enum.Parse(typeof(TargetGroupId), namelist[groupsCount], true);
                                                                                    }
                                                                                    member.SetValue(theobject, tempgroups);
                                                                                }
        }

        /// <summary>
        /// Exchanges the two variables through their refs. For reference types, the references are
        /// swapped and the objects themselves are left as they are.
        /// </summary>
        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Returns the first object on the given layer whose Position equals (x, y) exactly. Size
        /// is not considered, unlike in FindMapbojectsOnTile, so a multi-cell object is found only
        /// at its origin cell.
        /// </summary>
        public static MapObject FindMapLayerObjectOnTile(int x, int y, MapLayerId layer, MapArea map)
        {


            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Layer != layer)
                {
                    continue;
                }

   

                if (objects[objectCount].Position.X == x &&
                    objects[objectCount].Position.Y == y)
                {
                    return objects[objectCount];
                }
            }
            return null;
        }


        /// <summary>
        /// Same exact-origin match as FindMapLayerObjectOnTile, filtered by MapObjectType instead
        /// of layer.
        /// </summary>
        public static MapObject FindMapObjectTypeObjectOnTile(int x, int y, MapObjectType type, MapArea map)
        {


            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Type != type)
                {
                    continue;
                }

   

                if (objects[objectCount].Position.X == x &&
                    objects[objectCount].Position.Y == y)
                {
                    return objects[objectCount];
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every area in order and returns the first object whose InstanceId matches, or
        /// null.
        /// </summary>
        public static MapObject FindMapbojectWithUniqueId(Map map, uint id)
        {
            for (int areaCount = 0; areaCount < map.Areas.Count; areaCount++)
            {
                List<MapObject> objects = map.Areas[areaCount].MapObjects;
                for (int objectCount = 0; objectCount < objects.Count; objectCount++)
                {
                    if (objects[objectCount].InstanceId == id)
                    {
                        return objects[objectCount];
                    }
                }
            }
            return null;
        }




        /// <summary>
        /// Appends matching descendants in pre-order, but never the node passed in. The list is not
        /// cleared, so results accumulate across calls.
        /// </summary>
        public static void FindAllXmlTypes(string type, XmlData xml, List<XmlData> list)
        {
        
            for (int nodeCount = 0; nodeCount < xml.Children.Count; nodeCount++)
            {
                if (xml.Children[nodeCount].Type == type)
                {
                    list.Add(xml.Children[nodeCount]);
                }
                FindAllXmlTypes(type, xml.Children[nodeCount], list);
            }
        }




        /// <summary>
        /// Subtracts the owning area's origin. A position of (12, 7) in an area at (10, 5) gives
        /// (2, 2).
        /// </summary>
        public static GridCell GetRelativePosition(MapObject mapObject)
        {
            return new GridCell(mapObject.Position.X - mapObject.MapAreaRef.X,
                                mapObject.Position.Y - mapObject.MapAreaRef.Y);
        }

        public static int GetSingleMapRelativeIndex(MapObject mapObject)
        {
            GridCell pos = new GridCell(mapObject.Position.X - mapObject.MapAreaRef.X,
                                mapObject.Position.Y - mapObject.MapAreaRef.Y);
            // Row-major index into the area's tiles. Continuing the example with Width 8, the
            // index is 2 * 8 + 2 = 18. It is not range-checked here; IsMapIndexWithinBounds tests
            // it against Tiles.Length.
            return (pos.Y * mapObject.MapAreaRef.Width) + pos.X;
        }

        /// <summary>
        /// Valid indexes run from 0 to Tiles.Length - 1.
        /// </summary>
        public static bool IsMapIndexWithinBounds(int index, MapArea map)
        {
            if (index < 0)
            {
                return false;
            }
            if (index >= map.Tiles.Length)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Same row-major index as the MapObject overload, using the area passed in instead of
        /// MapAreaRef.
        /// </summary>
        public static int GetSingleMapRelativeIndex(GridCell position, MapArea map)
        {
            GridCell pos = new GridCell(position.X - map.X,
                                        position.Y - map.Y);
            return (pos.Y * map.Width) + pos.X;
        }

        public static GridCell GetRelativePosition(GridCell position, MapArea map)
        {
            return new GridCell(position.X - map.X,
                                position.Y - map.Y);
        }



        /// <summary>
        /// Team is compared as an exact string, and both team and type must match.
        /// </summary>
        public static List<MapObject> FindMapbojectInTeamAndType(MapArea map, string team, MapObjectType type)
        {
            List<MapObject> found = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Team == team && objects[objectCount].Type == type)
                {
                    found.Add(objects[objectCount]);
                }
            }
            return found;
        }

        /// <summary>
        /// Considers every Character in the area; no distance is tested. excludeSelf is compared by
        /// reference. The result holds enemies plus friends charmed this turn, so a charmed friend
        /// is also returned by FindAllTeamFriendsInRange.
        /// </summary>
        public static List<MapObject> FindAllTeamEnemiesInRange(MapArea map, string team, MapObject excludeSelf)
        {
            List<MapObject> found = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {


                if (objects[objectCount].Type != MapObjectType.Character)
                {
                    continue;
                }
                if (excludeSelf != null)
                {
                    if (excludeSelf == objects[objectCount])
                    {
                        continue;
                    }
                }

                if (AppSupportFunctions.AreEnemies(objects[objectCount].Team, team) ||
               (objects[objectCount].IsCharmedThisTurn == true && AppSupportFunctions.AreFriends(objects[objectCount].Team, team)))
                {
                    found.Add(objects[objectCount]);
                }
            }
            return found;
        }

        /// <summary>
        /// Characters whose team AreFriends with the given team, excluding excludeSelf by
        /// reference. Charm is not checked.
        /// </summary>
        public static List<MapObject> FindAllTeamFriendsInRange(MapArea map, string team, MapObject excludeSelf)
        {
            List<MapObject> found = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {

                if (objects[objectCount].Type != MapObjectType.Character)
                {
                    continue;
                }
                if (excludeSelf != null)
                {
                    if (excludeSelf == objects[objectCount])
                    {
                        continue;
                    }
                }
                if (AppSupportFunctions.AreFriends(objects[objectCount].Team, team))
                {
                    found.Add(objects[objectCount]);
                }
            }
            return found;
        }


        /// <summary>
        /// Every object whose Team exactly equals team, of any type.
        /// </summary>
        public static List<MapObject> FindMapbojectInTeam(MapArea map, string team)
        {
            List<MapObject> found = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Team == team)
                {
                    found.Add(objects[objectCount]);
                }
            }
            return found;
        }



        /// <summary>
        /// Returns the first condition whose Name matches exactly, or null.
        /// </summary>
        public static Condition FindConditionWithName(Map map, string name)
        {
            List<Condition> conditions = map.Conditions;
            for (int conditionCount = 0; conditionCount < conditions.Count; conditionCount++)
            {
                if (conditions[conditionCount].Name == name)
                {
                    return conditions[conditionCount];
                }
            }

            return null;
        }

        /// <summary>
        /// Matches objects whose footprint covers the tile, using half-open ranges. An object at
        /// (4,4) with Size (2,3) covers x 4 to 5 and y 4 to 6. A zero size on either axis never
        /// matches. The Contains check keeps a reference listed twice in MapObjects from being
        /// added twice.
        /// </summary>
        public static List<MapObject> FindMapbojectsOnTile(MapArea map, int x, int y)
        {
            List<MapObject> found = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                int tx = objects[objectCount].Position.X;
                int ty = objects[objectCount].Position.Y;


                if ((x >= tx && x < tx + objects[objectCount].Size.X) &&
                     (y >= ty && y < ty + objects[objectCount].Size.Y) &&
                     !found.Contains(objects[objectCount]))
                {
                    found.Add(objects[objectCount]);
                }
            }
            return found;
        }


        /// <summary>
        /// Gathers matches from every area in area order into one new list, using the overload
        /// below, which appends.
        /// </summary>
        public static List<MapObject> FindGlobalMapObjectsWithId(Map map, string id)
        {
            List<MapObject> found = new List<MapObject>();
            for (int a = 0; a < map.Areas.Count; a++)
            {
                FindGlobalMapObjectsWithId(map.Areas[a], id, found);
            }
            return found;
        }

        public static void FindGlobalMapObjectsWithId(MapArea map, string id, List<MapObject> list)
        {
            List<MapObject> objects = map.MapObjects;

        
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Id == id)
                {
                    list.Add(objects[objectCount]);
                }
            }
        }


        /// <summary>
        /// Single-area version that returns a new list instead of appending to one.
        /// </summary>
        public static List<MapObject> FindMapObjectsWithId(MapArea map, string id)
        {
            List<MapObject> found = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Id == id)
                {
                    found.Add(objects[objectCount]);
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the first name match found, checking areas in order and then objects in order
        /// within each area.
        /// </summary>
        public static MapObject FindGlobalMapObjectWithName(Map map, string name)
        {
            for (int a = 0; a < map.Areas.Count; a++)
            {
                MapObject mapObject = FindFirstMapObjectWithName(map.Areas[a], name);
                if (mapObject != null)
                {
                    return mapObject;
                }
            }
            return null;

        }


        public static MapObject FindFirstMapObjectWithName(MapArea map, string name)
        {
            List<MapObject> objects = map.MapObjects;
            for (int objectCount = 0; objectCount < objects.Count; objectCount++)
            {
                if (objects[objectCount].Name == name)
                {
                    return objects[objectCount];
                }
            }
            return null;
        }




        /// <summary>
        /// Returns the first region whose rectangle contains location, with each range including
        /// the start and excluding the end. Where regions overlap, the earlier region in the list
        /// wins.
        /// </summary>
        public static MapRegion FindRegionInLocation(MapArea map, GridCell location)
        {
            List<MapRegion> regions = map.Regions;

            for (int regionCount = 0; regionCount < regions.Count; regionCount++)
            {

                int x = regions[regionCount].Position.X;
                int y = regions[regionCount].Position.Y;

                if (location.X >= x && location.X < x + regions[regionCount].Size.X
               && location.Y >= y && location.Y < y + regions[regionCount].Size.Y)
                {

                    return regions[regionCount];


                }


            }

            return null;
        }


        /// <summary>
        /// Change of base: ln(a) / ln(newBase), so Log(8, 2) gives 3. It returns NaN when the base
        /// is 1, and when the base is 0 or positive infinity unless a is 1.
        /// </summary>
        public static double Log(double a, double newBase)
        {
            if (newBase != 1 && (a == 1 || (newBase != 0 && !double.IsPositiveInfinity(newBase))))
                return Math.Log(a) / Math.Log(newBase);
            return double.NaN;
        }

        /// <summary>
        /// Stores the current local time in PerfomanceTimer.
        /// </summary>
        public static void StartTimeLog()
        {
            PerfomanceTimer = DateTime.Now;
        }
        public static void ReportTimeLog(string name)
        {
        }








    }
}
