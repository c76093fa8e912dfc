// Stand-in for VI.DB.DbObjectKey of the identity-manager client library: a table name plus the
// primary key values of one row, written as <Key><T>table</T><P>value</P>...</Key> (the XObjectKey).
// Written from the calls part 017 makes; not the vendor's code.
using System;
using System.Linq;
using System.Xml.Linq;

namespace VI.DB
{
    public class DbObjectKey
    {
        private string _table;
        private string[] _keys = new string[0];

        public DbObjectKey() { }

        public DbObjectKey(string tableName, string pk) : this(tableName, new[] { pk }) { }

        public DbObjectKey(string tableName, string[] keys)
        {
            _table = tableName;
            _keys = (string[])keys.Clone();
        }

        public string Tablename { get { return _table; } }

        public string[] Keys { get { return (string[])_keys.Clone(); } }

        /// <summary>The key values without the table; several values are joined by '|'.</summary>
        public string KeyWithoutTable { get { return string.Join("|", _keys); } }

        public bool IsEmpty { get { return string.IsNullOrEmpty(_table) || _keys.Length == 0; } }

        public void FillFromXml(string xml)
        {
            var root = XElement.Parse(xml);
            if (root.Name.LocalName != "Key") throw new FormatException("Not an object key: " + xml);
            var t = root.Element("T");
            _table = t == null ? null : t.Value;
            _keys = root.Elements("P").Select(p => p.Value).ToArray();
        }

        /// <summary>Takes the table and primary key values of the object.</summary>
        public void Fill(ISingleDbObject obj)
        {
            _table = obj.Tablename;
            _keys = obj.PrimaryKeyColumns.Select(c => Convert.ToString(obj.GetRaw(c))).ToArray();
        }

        public string ToXmlString()
        {
            if (IsEmpty) return string.Empty;
            var root = new XElement("Key", new XElement("T", _table));
            foreach (var k in _keys) root.Add(new XElement("P", k));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        public override string ToString() { return ToXmlString(); }
    }
}
