/*
 * A mutable name and value string pair, stored in XmlData.NameValues.
 */
namespace System.Windows
{
    public struct NameValuePair
    {
        public string Name;
        public string Value;

        public NameValuePair(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
