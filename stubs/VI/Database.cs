// Stand-in for the identity-manager database and its client library (VI.DB, VI.DB.Entities):
// tables and rows held in memory, a connection that opens them by connection string, single
// objects (load, insert, update, delete by primary key) and collections (query by example plus a
// where clause, order by). Written from the calls part 017 makes; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using VI.Base;

namespace VI.DB
{
    /// <summary>One in-memory database, found by its server and database name.</summary>
    public class InMemoryDatabase
    {
        private static readonly Dictionary<string, InMemoryDatabase> _registry = new Dictionary<string, InMemoryDatabase>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        public InMemoryDatabase(string server, string database)
        {
            Server = server;
            Name = database;
            Translations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            lock (_registry) { _registry[server + "/" + database] = this; }
        }

        public string Server { get; private set; }
        public string Name { get; private set; }

        /// <summary>When set, SQL logins must give this user and password.</summary>
        public string User { get; set; }
        public string Password { get; set; }

        /// <summary>Localized texts, keyed "table|column|key".</summary>
        public Dictionary<string, string> Translations { get; private set; }

        public static InMemoryDatabase Find(string server, string database)
        {
            InMemoryDatabase db;
            lock (_registry)
            {
                if (_registry.TryGetValue(server + "/" + database, out db)) return db;
                // the example database, where no caller has defined one under its name
                return string.Equals(server, ExampleDatabase.Server, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(database, ExampleDatabase.Name, StringComparison.OrdinalIgnoreCase) ? ExampleDatabase.Create() : null;
            }
        }

        /// <summary>Defines a table; displayColumn gives an object's display text (else its key).</summary>
        public Table DefineTable(string name, string[] primaryKey, string displayColumn, params string[] columns)
        {
            var t = new Table(name, primaryKey, displayColumn, primaryKey.Concat(columns));
            _tables[name] = t;
            return t;
        }

        public Table this[string table]
        {
            get
            {
                Table t;
                if (!_tables.TryGetValue(table, out t)) throw new InvalidOperationException("Table '" + table + "' does not exist.");
                return t;
            }
        }
    }

    public class Table
    {
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();

        internal Table(string name, string[] pk, string displayColumn, IEnumerable<string> columns)
        {
            Name = name;
            PrimaryKey = pk;
            DisplayColumn = displayColumn;
            Columns = new List<string>(columns.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        public string Name { get; private set; }
        public string[] PrimaryKey { get; private set; }
        public string DisplayColumn { get; private set; }
        public List<string> Columns { get; private set; }

        internal IList<Dictionary<string, object>> Rows { get { return _rows; } }

        public bool HasColumn(string column) { return Columns.Contains(column, StringComparer.OrdinalIgnoreCase); }

        /// <summary>Inserts a row as it stands (for filling a database); returns its object key.</summary>
        public DbObjectKey Insert(params object[] columnValuePairs)
        {
            var row = NewRow();
            for (int i = 0; i + 1 < columnValuePairs.Length; i += 2)
            {
                var col = (string)columnValuePairs[i];
                if (!HasColumn(col)) throw new ArgumentException("Column '" + col + "' does not exist in table '" + Name + "'.");
                row[col] = columnValuePairs[i + 1];
            }
            return Add(row);
        }

        public int Count { get { return _rows.Count; } }

        /// <summary>The value of a column of the row with this primary key (null when there is no such row).</summary>
        public object Get(string[] key, string column)
        {
            var row = Find(key);
            object v = null;
            return row != null && row.TryGetValue(column, out v) ? v : null;
        }

        /// <summary>The time of a change, in UTC and to the millisecond, as the database keeps it.</summary>
        internal static DateTime Now()
        {
            var t = DateTime.UtcNow;
            return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        }

        internal Dictionary<string, object> NewRow() { return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); }

        internal string[] KeyOf(Dictionary<string, object> row)
        {
            return PrimaryKey.Select(c => { object v; return row.TryGetValue(c, out v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : null; }).ToArray();
        }

        internal Dictionary<string, object> Find(string[] key)
        {
            if (key == null || key.Length != PrimaryKey.Length) return null;
            return _rows.FirstOrDefault(r => KeyOf(r).Zip(key, (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase)).All(x => x));
        }

        internal DbObjectKey Add(Dictionary<string, object> row)
        {
            var key = KeyOf(row);
            if (key.Any(string.IsNullOrEmpty)) throw new InvalidOperationException("Primary key of '" + Name + "' is not filled.");
            if (Find(key) != null) throw new InvalidOperationException("An object with key '" + string.Join("|", key) + "' already exists in '" + Name + "'.");
            var oid = new DbObjectKey(Name, key);
            // A view's rows bring the object key of the row they show.
            if (HasColumn("XObjectKey") && !row.ContainsKey("XObjectKey")) row["XObjectKey"] = oid.ToXmlString();
            if (HasColumn("XDateUpdated")) row["XDateUpdated"] = Table.Now();
            _rows.Add(row);
            return oid;
        }
    }

    /// <summary>Opens a connection to an in-memory database named by a SQL-style connection string.</summary>
    public class ConnectData
    {
        public ConnectData(string connectionString)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var server = Get(b, "Data Source");
            var database = Get(b, "Initial Catalog");
            var db = InMemoryDatabase.Find(server, database);
            if (db == null) throw new InvalidOperationException("Cannot open database '" + database + "' on server '" + server + "'.");
            bool integrated = string.Equals(Get(b, "Integrated Security"), "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(Get(b, "Integrated Security"), "SSPI", StringComparison.OrdinalIgnoreCase);
            if (!integrated && db.User != null
                && (!string.Equals(Get(b, "User ID"), db.User, StringComparison.OrdinalIgnoreCase) || Get(b, "Password") != db.Password))
            {
                throw new UnauthorizedAccessException("Login failed for user '" + Get(b, "User ID") + "'.");
            }
            Connection = new Connection(db);
        }

        private static string Get(DbConnectionStringBuilder b, string key)
        {
            object v;
            return b.TryGetValue(key, out v) ? Convert.ToString(v) : null;
        }

        public IConnection Connection { get; private set; }
    }

    public interface IConnection : IDisposable
    {
        void Authenticate(string authString);
        IDictionary<string, object> Variables { get; }
        ISingleDbObject CreateSingle(string tableName);
        ISingleDbObject CreateSingle(DbObjectKey key);
        IColDbObject CreateCol(string tableName);
        ISqlFormatter SqlFormatter { get; }
        MultiLanguage MultiLanguage { get; }
    }

    /// <summary>Localized texts; a key without a translation is shown as it is.</summary>
    public class MultiLanguage
    {
        private readonly InMemoryDatabase _db;
        internal MultiLanguage(InMemoryDatabase db) { _db = db; }

        public string this[string table, string column, string key]
        {
            get
            {
                string v;
                if (key == null) return null;
                return _db.Translations.TryGetValue(table + "|" + column + "|" + key, out v) ? v : key;
            }
        }
    }

    internal class Connection : IConnection
    {
        private readonly InMemoryDatabase _db;
        private bool _disposed;

        public Connection(InMemoryDatabase db)
        {
            _db = db;
            Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public string Module { get; private set; }

        /// <summary>Signs the session in with an authentication module ("Module=NAME").</summary>
        public void Authenticate(string authString)
        {
            Check(false);
            var b = new DbConnectionStringBuilder { ConnectionString = authString };
            object module;
            if (!b.TryGetValue("Module", out module) || string.IsNullOrEmpty(Convert.ToString(module)))
                throw new UnauthorizedAccessException("No authentication module given.");
            Module = Convert.ToString(module);
        }

        public IDictionary<string, object> Variables { get; private set; }

        public ISqlFormatter SqlFormatter { get { return new SqlFormatter(); } }

        public MultiLanguage MultiLanguage { get { return new MultiLanguage(_db); } }

        public ISingleDbObject CreateSingle(string tableName) { Check(true); return new SingleDbObject(_db[tableName], null); }

        public ISingleDbObject CreateSingle(DbObjectKey key)
        {
            Check(true);
            if (key == null || key.IsEmpty) throw new ArgumentException("key");
            return new SingleDbObject(_db[key.Tablename], key.Keys);
        }

        public IColDbObject CreateCol(string tableName) { Check(true); return new ColDbObject(_db[tableName]); }

        private void Check(bool signedIn)
        {
            if (_disposed) throw new ObjectDisposedException("Connection");
            if (signedIn && Module == null) throw new InvalidOperationException("The session is not authenticated.");
        }

        public void Dispose() { _disposed = true; }
    }

    /// <summary>Wraps a value read from a column.</summary>
    public struct DbVal
    {
        private readonly object _value;
        public DbVal(object value) { _value = value; }
        public string String { get { return _value == null ? string.Empty : Convert.ToString(_value, CultureInfo.InvariantCulture); } }
        public object Value { get { return _value; } }
    }

    public interface IColumn
    {
        string Name { get; }
        bool IsDisplayItem { get; set; }
        object NewValue { get; set; }
        void ClearValue();
    }

    public interface IColumnCollection
    {
        bool Contains(string name);
        IColumn this[string name] { get; }
    }

    public interface ISingleDbObject : IValueProvider
    {
        string Tablename { get; }
        string[] PrimaryKeyColumns { get; }
        IColumnCollection Columns { get; }
        IColumn this[string name] { get; }
        void FillPrimaryKey();
        void Load();
        void Save();
        void Delete();
        DbVal GetValue(string name);
        object GetRaw(string name);
        void PutValue(string name, object value);
        string WhereClause { get; set; }
        string OrderBy { get; set; }
    }

    public interface IColElem : IValueProvider
    {
        DbVal GetValue(string name);
        object GetRaw(string name);
        object this[string name] { get; }
    }

    public interface IColDbObject : IEnumerable
    {
        ISingleDbObject Prototype { get; }
        void Load();
        int Count { get; }
    }

    internal class SingleDbObject : ISingleDbObject, IColumnCollection
    {
        private readonly Table _table;
        private string[] _key;
        private Dictionary<string, object> _loaded;
        private readonly Dictionary<string, Column> _columns = new Dictionary<string, Column>(StringComparer.OrdinalIgnoreCase);
        private bool _deleted;

        public SingleDbObject(Table table, string[] key)
        {
            _table = table;
            _key = key;
            foreach (var c in table.Columns) _columns[c] = new Column(c);
        }

        internal Table Table { get { return _table; } }
        internal IEnumerable<Column> AllColumns { get { return _columns.Values; } }

        public string Tablename { get { return _table.Name; } }
        public string[] PrimaryKeyColumns { get { return _table.PrimaryKey; } }
        public IColumnCollection Columns { get { return this; } }
        public string WhereClause { get; set; }
        public string OrderBy { get; set; }

        public bool Contains(string name) { return name != null && _columns.ContainsKey(name); }

        public IColumn this[string name]
        {
            get
            {
                Column c;
                if (name == null || !_columns.TryGetValue(name, out c)) throw new ArgumentException("Column '" + name + "' does not exist in table '" + _table.Name + "'.");
                return c;
            }
        }

        /// <summary>A new object of a one-column key gets a new unique id.</summary>
        public void FillPrimaryKey()
        {
            if (_table.PrimaryKey.Length != 1) return;
            var c = (Column)this[_table.PrimaryKey[0]];
            if (c.NewValue == null) c.NewValue = Guid.NewGuid().ToString();
        }

        public void Load()
        {
            var row = _key == null ? null : _table.Find(_key);
            if (row == null) throw new InvalidOperationException("The object does not exist: " + new DbObjectKey(_table.Name, _key ?? new string[0]).ToXmlString());
            _loaded = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
        }

        public void Delete() { _deleted = true; }

        public void PutValue(string name, object value) { this[name].NewValue = value; }

        public object GetRaw(string name)
        {
            Column c = (Column)this[name];
            if (c.Changed) return c.NewValue;
            object v = null;
            if (_loaded != null) _loaded.TryGetValue(name, out v);
            else if (_key != null && _table.PrimaryKey.Contains(name, StringComparer.OrdinalIgnoreCase)) v = _key[Array.FindIndex(_table.PrimaryKey, p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase))];
            return v;
        }

        public DbVal GetValue(string name) { return new DbVal(GetRaw(name)); }

        public string Display
        {
            get { return _table.DisplayColumn != null ? new DbVal(GetRaw(_table.DisplayColumn)).String : string.Join("|", _table.PrimaryKey.Select(p => new DbVal(GetRaw(p)).String)); }
        }

        /// <summary>Writes the object: delete, insert (no key yet) or update of the changed columns.</summary>
        public void Save()
        {
            if (_deleted)
            {
                var row = _table.Find(_key);
                if (row == null) throw new InvalidOperationException("The object to delete does not exist.");
                _table.Rows.Remove(row);
                return;
            }
            if (_key == null)
            {
                var row = _table.NewRow();
                foreach (var c in _columns.Values.Where(c => c.Changed)) row[c.Name] = c.NewValue;
                _table.Add(row);
                _key = _table.KeyOf(row);
                _loaded = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                var row = _table.Find(_key);
                if (row == null) throw new InvalidOperationException("The object to change does not exist.");
                foreach (var c in _columns.Values.Where(c => c.Changed)) row[c.Name] = c.NewValue;
                var newKey = _table.KeyOf(row);
                if (_table.HasColumn("XObjectKey")) row["XObjectKey"] = new DbObjectKey(_table.Name, newKey).ToXmlString();
                if (_table.HasColumn("XDateUpdated")) row["XDateUpdated"] = Table.Now();
                _key = newKey;
                _loaded = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
            }
            foreach (var c in _columns.Values) c.Reset();
        }
    }

    internal class Column : IColumn
    {
        private object _newValue;
        public Column(string name) { Name = name; }
        public string Name { get; private set; }
        public bool IsDisplayItem { get; set; }
        public bool Changed { get; private set; }
        public object NewValue { get { return _newValue; } set { _newValue = value; Changed = true; } }
        public void ClearValue() { NewValue = null; }
        internal void Reset() { _newValue = null; Changed = false; }
    }

    internal class ColDbObject : IColDbObject
    {
        private readonly SingleDbObject _prototype;
        private List<ColElem> _elements = new List<ColElem>();

        public ColDbObject(Table table) { _prototype = new SingleDbObject(table, null); }

        public ISingleDbObject Prototype { get { return _prototype; } }

        public int Count { get { return _elements.Count; } }

        /// <summary>Reads the rows whose values equal the prototype's put values and that meet the where clause.</summary>
        public void Load()
        {
            var table = _prototype.Table;
            var byExample = _prototype.AllColumns.Where(c => c.Changed).ToList();
            var rows = table.Rows.Where(r =>
                byExample.All(c => { object v; r.TryGetValue(c.Name, out v); return v == null ? c.NewValue == null : c.NewValue != null && WhereClause.Compare(v, c.NewValue) == 0; })
                && WhereClause.Matches(_prototype.WhereClause, col =>
                {
                    if (!table.HasColumn(col)) throw new InvalidOperationException("Invalid column name '" + col + "'.");
                    object v; r.TryGetValue(col, out v); return v;
                }));
            if (!string.IsNullOrEmpty(_prototype.OrderBy))
            {
                IOrderedEnumerable<Dictionary<string, object>> ordered = null;
                foreach (var part in _prototype.OrderBy.Split(','))
                {
                    var words = part.Trim().Split(' ');
                    var col = words[0];
                    bool desc = words.Length > 1 && string.Equals(words[1], "desc", StringComparison.OrdinalIgnoreCase);
                    Func<Dictionary<string, object>, object> sel = r => { object v; r.TryGetValue(col, out v); return v; };
                    IComparer<object> cmp = Comparer<object>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : WhereClause.Compare(a, b));
                    ordered = ordered == null ? (desc ? rows.OrderByDescending(sel, cmp) : rows.OrderBy(sel, cmp))
                                              : (desc ? ordered.ThenByDescending(sel, cmp) : ordered.ThenBy(sel, cmp));
                }
                rows = ordered;
            }
            _elements = rows.Select(r => new ColElem(table, new Dictionary<string, object>(r, StringComparer.OrdinalIgnoreCase))).ToList();
        }

        public IEnumerator GetEnumerator() { return _elements.GetEnumerator(); }
    }

    internal class ColElem : IColElem
    {
        private readonly Table _table;
        private readonly Dictionary<string, object> _row;

        public ColElem(Table table, Dictionary<string, object> row) { _table = table; _row = row; }

        public object GetRaw(string name)
        {
            if (!_table.HasColumn(name)) throw new ArgumentException("Column '" + name + "' does not exist in table '" + _table.Name + "'.");
            object v;
            return _row.TryGetValue(name, out v) ? v : null;
        }

        public DbVal GetValue(string name) { return new DbVal(GetRaw(name)); }

        public object this[string name] { get { return GetRaw(name); } }

        public string Display
        {
            get { return _table.DisplayColumn != null ? GetValue(_table.DisplayColumn).String : string.Join("|", _table.KeyOf(_row)); }
        }
    }
}
