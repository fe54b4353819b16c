/*
 * A tree node with a type name, name/value pairs, child nodes, and parent and root links. Remove,
 * GetValue and GetFirstChildType lower both sides before comparing, so matching ignores case. Each
 * acts on the first match only: Remove deletes just one pair when a name appears twice, and the
 * lookups return null when nothing matches. A null name or type argument throws when it is
 * lowered.
 */
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public class XmlData
    {
        public string Type;
        public List<NameValuePair> NameValues = new List<NameValuePair>();
        public List<XmlData> Children = new List<XmlData>();
        public XmlData Parent;
        public XmlData Root;
        public bool IsProperty;

        public XmlData()
        {
        }

        public void Remove(string name)
        {
            name = name.ToLower();
            for (int i = 0; i < this.NameValues.Count; i++)
            {
                if (this.NameValues[i].Name.ToLower() == name)
                {
                    this.NameValues.RemoveAt(i);
                    break;
                }
            }
        }

        public string GetValue(string name)
        {
            name = name.ToLower();
            for (int i = 0; i < this.NameValues.Count; i++)
            {
                if (this.NameValues[i].Name.ToLower() == name)
                {
                    return this.NameValues[i].Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Matching ignores case. Returns the first child of that type, or null if none is found.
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
    }
}
