/*
 * Reads XML documents into trees of XmlData nodes, each holding an element name, its attributes
 * and its child elements. Every loaded document's root is kept in Roots. FindTemplate and
 * FindAllTypes search below all of those roots by element name and, for templates, by Id
 * attribute. CreateGameObjectFromTemplate then builds an object of type T, and
 * SetTemplateValuesOnObject copies each attribute into the public field of the same name.
 * SetVariableFromField parses the attribute text into that field's type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace CyroRix
{
    /// <summary>
    /// One element as a node in a tree. It keeps only the element's attributes and child elements,
    /// not its text content.
    /// </summary>
    public class XmlData
    {
        public string Type; // this is the type the template is for
        public List<XmlNameValuePair> NameValues = new List<XmlNameValuePair>();
        public List<XmlData> Children = new List<XmlData>();
        /// <summary>
        /// Null on a document root. Root is set on every other node but is left null on the root
        /// itself.
        /// </summary>
        public XmlData Parent;
        public XmlData Root;

        public XmlData()
        {

        }

        /// <summary>
        /// Matches names without regard to case and removes only the first matching pair.
        /// </summary>
        public void Remove(string name)
        {
            name = name.ToLower();
            for (int a = 0; a < NameValues.Count; a++)
            {
                if (NameValues[a].Name.ToLower() == name)
                {
                    NameValues.RemoveAt(a);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares element names without regard to case, looks only at direct children, and
        /// returns null when none match.
        /// </summary>
        public XmlData GetFirstChildType(string type)
        {
            type = type.ToLower();
            for (int a = 0; a < Children.Count; a++)
            {
                if (Children[a].Type.ToLower() == type)
                    return Children[a];
            }

            return null;
        }

        /// <summary>
        /// Compares names without regard to case and returns the first match, or null when the
        /// attribute is absent.
        /// </summary>
        public string GetValue(string name)
        {
            name = name.ToLower();
            for (int a = 0; a < NameValues.Count; a++)
            {
                if (NameValues[a].Name.ToLower() == name)
                    return NameValues[a].Value;
            }

            return null;
        }
    }

    public class XmlDataManager
    {
        /// <summary>
        /// Holds one entry per LoadXmlFile call. Loading the same file twice adds a second tree,
        /// and searches find the earlier one first.
        /// </summary>
        List<XmlData> Roots = new List<XmlData>();

        /// <summary>
        /// Creates an empty XmlDataManager
        /// </summary>
        public XmlDataManager()
        {
        }

        /// <summary>
        /// Reads <paramref name="path"/> assuming it is an Xml file.
        /// </summary>
        /// <param name="path">The path</param>
        public void LoadXmlFile(string path)
        {
            // FileMode.Open throws if the file does not exist. The using block closes the file
            // once parsing ends.
            using (Stream theStream = System.IO.File.Open(path, System.IO.FileMode.Open))
            {
                LoadXmlFile(theStream);
            }
        }

        /// <summary>
        /// Reads <paramref name="stream"/> assuming it is an Xml file.
        /// </summary>
        /// <param name="stream">The stream</param>
        public void LoadXmlFile(Stream stream)
        {
            // Builds the tree by tracking element depth. When an element is deeper than the last
            // one, the parent becomes the last child added to the current parent. Each end tag at
            // a smaller depth moves the parent up one level. For example, in <R><A><C/></A></R>, C
            // at depth 2 makes A the parent, and the end tag of A returns to R.
            XmlReader reader = XmlReader.Create(stream);

            XmlData NewRoot = null;
            XmlData parentXmlData = null;
            int currentDepth = 0;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Depth > currentDepth)
                    {
                        currentDepth = reader.Depth;
                        // At the first step from depth 0 to depth 1 the root has no children yet,
                        // so the parent stays the root, which is already set.
                        if (parentXmlData.Children.Count > 0)
                            parentXmlData = parentXmlData.Children[parentXmlData.Children.Count - 1];
                    }

                    XmlData data = new XmlData();
                    data.Type = reader.Name;
                    data.Parent = parentXmlData;

                    // Each MoveToNextAttribute moves the reader onto the next attribute, so
                    // attributes are stored in document order.
                    for (int a = 0; a < reader.AttributeCount; a++)
                    {
                        reader.MoveToNextAttribute();
                        data.NameValues.Add(new XmlNameValuePair(reader.Name, reader.Value));
                    }

                    if (parentXmlData != null)
                        parentXmlData.Children.Add(data);

                    if (NewRoot == null)
                    {
                        NewRoot = data;
                        parentXmlData = NewRoot;
                    }
                    else
                        data.Root = NewRoot;
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Depth < currentDepth)
                    {
                        currentDepth = reader.Depth;
                        parentXmlData = parentXmlData.Parent;
                    }
                }
            }

            reader.Close();
            Roots.Add(NewRoot);
        }

        /// <summary>
        /// Returns the list of elements with {type}, or an empty list if none exist.
        /// </summary>
        public List<XmlData> FindAllTypes(string type)
        {
            // Element names must match exactly, including case. Results are gathered root by root
            // in depth-first, parent-before-child order. Root elements themselves are never
            // included.
            List<XmlData> list = new List<XmlData>();
            for (int a = 0; a < Roots.Count; a++)
            {
                RecursiveListSearchMaker(Roots[a], type, list);
            }
            return list;
        }

        /// <summary>
        /// Returns the template with {type} and {Id}, otherwise returns null.
        /// </summary>
        public XmlData FindTemplate(string type, string id)
        {
            // The type must match exactly, including case, but the Id attribute name is looked up
            // without regard to case. A null id matches the first element of that type with no Id
            // attribute.
            for (int a = 0; a < Roots.Count; a++)
            {
                XmlData fromsearch = RecursiveSearch(Roots[a], type, id);
                if (fromsearch != null)
                    return fromsearch;
            }
            return null;
        }

        /// <summary>
        /// Searches depth-first and stops at the first match. Elements inside a matching element
        /// are not examined.
        /// </summary>
        private XmlData RecursiveSearch(XmlData template, string type, string id)
        {
            for (int a = 0; a < template.Children.Count; a++)
            {
                XmlData ele = template.Children[a];

                string theid = ele.GetValue("Id");
                if (ele.Type == type && theid == id)
                {
                    return ele;
                }
                else
                {
                    XmlData fromsearch = RecursiveSearch(ele, type, id);
                    if (fromsearch != null)
                        return fromsearch;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps descending after a match, so elements nested inside a matching element are also
        /// added.
        /// </summary>
        private void RecursiveListSearchMaker(XmlData template, string type, List<XmlData> list)
        {
            for (int a = 0; a < template.Children.Count; a++)
            {
                XmlData ele = template.Children[a];

                if (ele.Type == type)
                {
                    list.Add(ele);
                }

                RecursiveListSearchMaker(ele, type, list);
            }
        }

        public void SetValuesOnObjectFromStringArray(object generalobject, string[] nameValuePair)
        {
            FieldInfo[] theFields = generalobject.GetType().GetFields();

            // start at 1 because 0 is the <Character, and end at min(length - 1, + 1) because there's always an empty string after the split
            for (int a = 1; a < nameValuePair.Length - 1; a++)
            {
                // An entry such as Name="Bob" splits into Name and Bob. An entry that yields fewer
                // than two pieces throws IndexOutOfRangeException.
                string[] nameValue = nameValuePair[a].Split(new char[] { '=', '"' }, StringSplitOptions.RemoveEmptyEntries);
                string name = nameValue[0];
                string value = nameValue[1];

                foreach (FieldInfo field in theFields)
                {
                    if (name == field.Name)
                    {
                        SetVariableFromField(field, generalobject, value);
                    }
                }
            }
        }

        /// <summary>
        /// GetFields returns only public fields. Attribute names must equal field names exactly,
        /// and attributes with no matching field are ignored.
        /// </summary>
        public void SetTemplateValuesOnObject(object generalobject, XmlData template)
        {
            FieldInfo[] theFields = generalobject.GetType().GetFields();

            foreach (FieldInfo member in theFields)
            {
                for (int a = 0; a < template.NameValues.Count; a++)
                {
                    if (template.NameValues[a].Name == (member.Name))
                        SetVariableFromField(member, generalobject, template.NameValues[a].Value);
                }
            }
        }

        /// <summary>
        /// Parses by field type. Enum names are case-sensitive, and bad text makes the Parse call
        /// throw. Fields of any type not listed here are left unchanged.
        /// </summary>
        public static void SetVariableFromField(FieldInfo member, object theobject, string value)
        {
            if (member.FieldType.IsEnum == true)
                member.SetValue(theobject, Enum.Parse(member.FieldType, value, false));
            else if (member.FieldType == typeof(int))
                member.SetValue(theobject, int.Parse(value));
            else if (member.FieldType == typeof(uint))
                member.SetValue(theobject, uint.Parse(value));
            else if (member.FieldType == typeof(byte))
                member.SetValue(theobject, byte.Parse(value));
            else if (member.FieldType == typeof(float))
                member.SetValue(theobject, DarkQuestSilverlight.AppHelpers.ParseCultureFloat(value));
            else if (member.FieldType == typeof(bool))
                member.SetValue(theobject, bool.Parse(value));
            else if (member.FieldType == typeof(string))
                member.SetValue(theobject, value);
            else if (member.FieldType == typeof(string[]))
            {
                // With "a, b,,c", empty entries are dropped and one leading space is removed from
                // each item, giving a, b and c. A second leading space would remain.
                string[] items = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int a = 0; a < items.Length; a++)
                {
                    if (items[a][0] == ' ')
                        items[a] = items[a].Substring(1, items[a].Length - 1);
                }

                member.SetValue(theobject, items);
            }
        }

        public void SetTemplateValuesOnObject(object generalobject, string type, string id)
        {
            XmlData template = FindTemplate(type, id);
            SetTemplateValuesOnObject(generalobject, template);
        }

        /// <summary>
        /// Creates a new object of type T. Plus the Id.
        /// </summary>
        public T CreateGameObjectFromTemplate<T>(string id)
        {
            // The element name is taken from T's name as returned by
            // AppHelpers.RemoveNamespaceFromString.
            string typeString = DarkQuestSilverlight.AppHelpers.RemoveNamespaceFromString(typeof(T).ToString());
            return CreateGameObjectFromTemplate<T>(typeString, id);
        }

        /// <summary>
        /// Creates a new object of type T from the type 'typeString'. Plus the Id.
        /// </summary>
        public T CreateGameObjectFromTemplate<T>(string typeString, string id)
        {
            // Returns default(T), which is null for reference types, when no template matches.
            // Activator.CreateInstance needs a public parameterless constructor on T.
            XmlData template = FindTemplate(typeString, id);

            if (template != null)
            {
                T theobject = (T)Activator.CreateInstance(typeof(T));
                SetTemplateValuesOnObject(theobject, template);
                return theobject;
            }

            return default(T);
        }
    }

    /// <summary>
    /// Attribute + Value = Name + Value
    /// Helper struct for XmlData.
    /// </summary>
    public struct XmlNameValuePair
    {
        public string Name;
        public string Value;

        public XmlNameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Assigns a new value to this pair.
        /// </summary>
        /// <param name="value">The new value</param>
        public void SetValue(string value)
        {
            // Because this is a struct, calling SetValue on a copy, such as a List element read
            // through its indexer, changes only that copy.
            Value = value;
        }
    }
}
