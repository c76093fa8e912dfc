/*
 * Reads table, column and column-reference metadata from the OIM store through OimOperations
 * searches and builds in-memory indexes that answer schema questions for the connector. The
 * constructor runs everything once: LoadRefs collects column-to-column references, LoadSchemaDef
 * and then LoadSchemaDefEx load tables and their columns, and the three Build methods derive
 * per-table column lists, the class/attribute schema and table-level relations from that data. All
 * later public calls only read the dictionaries filled there, and every dictionary compares keys
 * ignoring case. Results are returned as the stored lists, or as fresh AeColumnDef copies for key
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    /// <summary>
    /// The schema is immutable after construction in the sense that no public member adds or
    /// removes entries. GetParentsForChild, GetChildrenForParent and GetQCSchemaAttributes hand out
    /// the stored lists themselves rather than copies, so a caller that modifies them changes the
    /// schema for every later caller.
    /// </summary>
    public class OimSchema : IMnOimSchema
    {
        /// <summary>
        /// One Dialogcolumn row as filled by LoadTable; Id holds UID_DialogColumn and is the key
        /// used in _columnDefs, _ptcRefs and _ctpRefs.
        /// </summary>
        private class _AeColumnDef
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string DisplayName { get; set; }
            /// <summary>
            /// A dynamic foreign key makes the column an object reference even when it has no
            /// DialogColumnRelation row.
            /// </summary>
            public bool IsDynamicFK { get; set; }
            /// <summary>
            /// Copied into AeRelation.IsParentChildRelation when this column is the child side of a
            /// relation.
            /// </summary>
            public bool IsParentConnectColumn { get; set; }
            public bool IsMultiValued { get; set; }
            public bool IsPKMember { get; set; }
            /// <summary>
            /// Numeric type code translated in GetQcAttributeType.
            /// </summary>
            public int DataType { get; set; }
            public string TableName { get; set; }
            /// <summary>
            /// GetExplicitRelation treats a value above zero as a NOT NULL column; a missing value
            /// converts to 0.
            /// </summary>
            public int MinLen { get; set; }
        }

        /// <summary>
        /// IsTotalTable is set only for tables accepted by LoadSchemaDefEx.
        /// </summary>
        private class _AeTableDef
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public bool IsMNTable { get; set; }
            public bool IsTotalTable { get; set; }
        }

        /// <summary>
        /// Keyed by table name; holds tables from both LoadSchemaDef and LoadSchemaDefEx.
        /// </summary>
        private readonly Dictionary<string, _AeTableDef> _tableDefs;
        /// <summary>
        /// Keyed by column Id across all loaded tables, so columns from different tables share one
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, _AeColumnDef> _columnDefs;

        // parent table -> nested table
        private readonly Dictionary<string, _AeTableDef> _nestedTablesByRoot;

        /// <summary>
        /// Keyed by a referenced (parent) column Id, listing the Ids of columns that reference it,
        /// without duplicates.
        /// </summary>
        private readonly Dictionary<string, List<string>> _ptcRefs;
        /// <summary>
        /// The reverse of _ptcRefs: keyed by a referencing column Id, listing the Ids of the
        /// columns it points to.
        /// </summary>
        private readonly Dictionary<string, List<string>> _ctpRefs;
        /// <summary>
        /// Filled by BuildAeSchema with one entry per loaded table, possibly an empty list.
        /// </summary>
        private readonly Dictionary<string, List<_AeColumnDef>> _columnsByTable;

        /// <summary>
        /// Holds only tables that are not MN tables; keyed by table name.
        /// </summary>
        private readonly Dictionary<string, ClassSchemaDefinition> _qcSchemaClasses;
        /// <summary>
        /// Keyed by class name; each list holds the class's column attributes plus the link
        /// attributes added from MN tables.
        /// </summary>
        private readonly Dictionary<string, List<AttributeSchemaDefinition>> _qcSchemaAttributes;

        /// <summary>
        /// Keyed by the table owning the relation's Parent column; _ctpRelation is keyed by the
        /// table owning the Child column.
        /// </summary>
        private readonly Dictionary<string, List<AeRelation>> _ptcRelation;
        private readonly Dictionary<string, List<AeRelation>> _ctpRelation;

        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Column names excluded from the column search for tables loaded by LoadSchemaDef.
        /// </summary>
        private static readonly string[] _ignoredColumns = new[]
            {
                "XUserInserted",
                "XUserUpdated",
                "XDateInserted",
                "XDateUpdated",
                "vi_Synchronize",
                "viInherite",
                "XProxyContext"
            };

        /// <summary>
        /// Used for Total tables, which keep vi_Synchronize and viInherite.
        /// </summary>
        private static readonly string[] _ignoredColumnsEx = new[]
            {
                "XUserInserted",
                "XUserUpdated",
                "XDateInserted",
                "XDateUpdated",
                "XProxyContext"
            };


        private const string TotalTableSuffix = "Total";
        /// <summary>
        /// Requires at least one character before the suffix, so "InInAdressTotal" matches while a
        /// table named just "Total" does not.
        /// </summary>
        private const string TotalTableTemplate = "^.+" + TotalTableSuffix + "$";


        /// <summary>
        /// Loads and derives the whole schema synchronously; any failing search or duplicate key
        /// propagates out of the constructor.
        /// </summary>
        public OimSchema(OimOperations op)
        {
            this._ptcRefs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            this._ctpRefs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            this._tableDefs = new Dictionary<string, _AeTableDef>(StringComparer.OrdinalIgnoreCase);
            this._columnDefs = new Dictionary<string, _AeColumnDef>(StringComparer.OrdinalIgnoreCase);

            this._nestedTablesByRoot = new Dictionary<string, _AeTableDef>(StringComparer.OrdinalIgnoreCase);

            this._columnsByTable = new Dictionary<string, List<_AeColumnDef>>(StringComparer.OrdinalIgnoreCase);
            this._qcSchemaClasses = new Dictionary<string, ClassSchemaDefinition>(StringComparer.OrdinalIgnoreCase);
            this._qcSchemaAttributes = new Dictionary<string, List<AttributeSchemaDefinition>>(StringComparer.OrdinalIgnoreCase);

            this._ptcRelation = new Dictionary<string, List<AeRelation>>(StringComparer.OrdinalIgnoreCase);
            this._ctpRelation = new Dictionary<string, List<AeRelation>>(StringComparer.OrdinalIgnoreCase);

            // The order matters: LoadSchemaDefEx looks up base tables in _tableDefs, BuildQcSchema
            // reads _columnsByTable through GetTableColumns, and both BuildQcSchema and
            // BuildRelations rely on _ctpRefs and _columnDefs.
            this.LoadRefs(op);
            this.LoadSchemaDef(op);
            this.LoadSchemaDefEx(op);

            this.BuildAeSchema();
            this.BuildQcSchema();
            this.BuildRelations();
        }

        /// <summary>
        /// Returns null, not an empty list, when no relation has its Child column in the given
        /// table.
        /// </summary>
        public List<AeRelation> GetParentsForChild(string child)
        {
            List<AeRelation> ret;
            this._ctpRelation.TryGetValue(child, out ret);
            return ret;
        }

        /// <summary>
        /// Returns null, not an empty list, when no relation has its Parent column in the given
        /// table.
        /// </summary>
        public List<AeRelation> GetChildrenForParent(string parent)
        {
            List<AeRelation> ret;
            this._ptcRelation.TryGetValue(parent, out ret);
            return ret;
        }

        /// <summary>
        /// Chooses one relation for the child table toward the given parent table. Every
        /// parent-child relation of the child table is a candidate whatever its parent table, as is
        /// every relation whose parent table matches.
        /// </summary>
        public AeRelation GetExplicitRelation(string child, string parent)
        {
            List<AeRelation> relations;
            if (!this._ctpRelation.TryGetValue(child, out relations))
                return null;

            var parentChildRelations = new List<AeRelation>();
            foreach (var relation in relations)
            {
                if (relation.IsParentChildRelation)
                {
                    parentChildRelations.Add(relation);
                }
                else if (string.Equals(parent, relation.Parent.TableName, StringComparison.OrdinalIgnoreCase))
                {
                    parentChildRelations.Add(relation);
                }
            }

            if (parentChildRelations.Count == 0)
                return null;

            if (parentChildRelations.Count == 1)
                return parentChildRelations[0];

            // Tie-breakers run in fixed order: exactly one candidate with the matching parent
            // table, then exactly one parent-child candidate, then a child column named "UID_"
            // plus the parent name, then the first NOT NULL child column.
            var maybeRelations = parentChildRelations.Where(a => string.Equals(parent, a.Parent.TableName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (maybeRelations.Count == 1)
                return maybeRelations[0];

            maybeRelations = parentChildRelations.Where(a => a.IsParentChildRelation).ToList();
            if (maybeRelations.Count == 1)
                return maybeRelations[0];

            // Example: child table with two candidates toward Department whose child columns are
            // UID_Department and UID_Manager, neither parent-child; the parent-table filter yields
            // 2 and the parent-child filter yields 0, so this step picks the UID_Department
            // relation.
            var parentUid = string.Format("UID_{0}", parent);
            foreach (var relation in parentChildRelations)
            {
                if (string.Equals(relation.Child.Name, parentUid, StringComparison.OrdinalIgnoreCase))
                    return relation;
            }

            foreach (var relation in parentChildRelations)
            {
                if (relation.Child.MinLen > 0) // "NOT NULL" for column
                    return relation;
            }

            // Several equally plausible nullable relations give null rather than an arbitrary
            // pick.
            return null;
        }

        /// <summary>
        /// Returns the first relation flagged as parent-child among those whose Parent column lies
        /// in the table, in the order BuildRelations added them; null if none.
        /// </summary>
        public AeRelation GetParentChildRelation(string parent)
        {
            List<AeRelation> relations;
            if (!this._ptcRelation.TryGetValue(parent, out relations))
                return null;

            foreach (var relation in relations)
            {
                if (relation.IsParentChildRelation)
                    return relation;
            }
            return null;
        }

        /// <summary>
        /// Returns every PK member column of the table, each as a new AeColumnDef carrying only Id,
        /// Name, TableName and MinLen. An unknown table gives an empty list, while a null or empty
        /// name gives null.
        /// </summary>
        List<AeColumnDef> IMnOimSchema.GetPKsForTable(string table)
        {
            if (string.IsNullOrEmpty(table))
                return null;

            var tableColumns = this.GetTableColumns(table);
            var pks = GetPks(tableColumns);
            var ret = new List<AeColumnDef>();
            foreach (var pk in pks)
            {
                ret.Add(new AeColumnDef { Id = pk.Id, Name = pk.Name, TableName = pk.TableName, MinLen = pk.MinLen });
            }
            return ret;
        }

        /// <summary>
        /// Get direct pk for fk (for example UID_AccProduct in Person for UID_Person in Person; FullPath in Department for UID_ParentDepartment in Department).
        /// </summary>
        List<AeColumnDef> IMnOimSchema.GetPKsForFK(AeColumnDef fk)
        {
            // Returns an empty list, never null. Referenced Ids whose columns were not loaded
            // (their tables were filtered out) are dropped without notice.
            var pks = new List<AeColumnDef>();

            if (fk == null || fk.Id == null)
                return pks;

            List<string> temp;
            if (!this._ctpRefs.TryGetValue(fk.Id, out temp))
                return pks;

            foreach (var id in temp)
            {
                _AeColumnDef pk;
                if (this._columnDefs.TryGetValue(id, out pk))
                {
                    pks.Add(new AeColumnDef { Id = pk.Id, Name = pk.Name, TableName = pk.TableName, MinLen = pk.MinLen });
                }
            }
            return pks;
        }

        // For example: InInAdress -> InInAdressTotal
        bool IMnOimSchema.TryGetNestedTable(string table, out string nestedTableName, out List<string> nestedTableAttributes)
        {
            // Resolves a base table to the Total table that LoadSchemaDefEx registered for it.
            // Because BuildAeSchema gives every loaded table a column entry, a found Total table
            // yields an attribute list, possibly empty.
            if (table == null)
                throw new ArgumentNullException("table");

            nestedTableName = null;
            nestedTableAttributes = null;
            _AeTableDef nestedTableDef;
            if (!this._nestedTablesByRoot.TryGetValue(table, out nestedTableDef))
                return false;

            nestedTableName = nestedTableDef.Name;

            List<_AeColumnDef> cols;
            if (this._columnsByTable.TryGetValue(nestedTableName, out cols))
            {
                nestedTableAttributes = new List<string>(cols.Select(a => a.Name));
            }

            return true;
        }

        /// <summary>
        /// Only non-MN tables appear here; MN and Total tables are never classes.
        /// </summary>
        public IEnumerable<ClassSchemaDefinition> GetQCSchemaClasses()
        {
            return this._qcSchemaClasses.Values;
        }

        public IEnumerable<AttributeSchemaDefinition> GetQCSchemaAttributes(string objectClass)
        {
            if (objectClass == null || !this._qcSchemaClasses.ContainsKey(objectClass))
                return null;
            // The stored class's Name is used as the attribute key, so the caller's casing of
            // objectClass does not matter. Returns null for an unknown class.
            return this._qcSchemaAttributes[this._qcSchemaClasses[objectClass].Name];
        }

        public AttributeSchemaDefinition GetQcAttributeSchema(string objectClass, string attributeName)
        {
            if (objectClass == null || !this._qcSchemaClasses.ContainsKey(objectClass))
                return null;
            // Returns the first attribute whose name matches ignoring case, or null if none
            // matches.
            return this._qcSchemaAttributes[this._qcSchemaClasses[objectClass].Name].FirstOrDefault(a => string.Equals(attributeName, a.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get primary key for table.
        /// </summary>
        /// <remarks>Pk must be single column. If pk consist from multiple columns or pk cannot be find or zero row matched filter then NULL is returned. <see cref="IMnOimSchema.GetPKsForTable"/> for method which returns PK column list.</remarks>
        public AeColumnDef GetPKForTable(string table)
        {
            // Composite keys (two or more PK columns) give null, as does a table with no PK column
            // or an unknown table.
            if (string.IsNullOrEmpty(table))
                return null;

            var tableColumns = this.GetTableColumns(table);
            var pks = this.GetPks(tableColumns);
            if (pks.Count != 1)
                return null;

            var col = pks[0];
            var ret = new AeColumnDef { Id = col.Id, Name = col.Name, TableName = col.TableName, MinLen = col.MinLen };
            return ret;
        }

        /// <summary>
        /// Reads every DialogColumnRelation row and records each link in both directions, so one
        /// pass fills _ctpRefs and _ptcRefs. A row repeated by the search adds nothing new because
        /// of the Contains checks.
        /// </summary>
        private void LoadRefs(OimOperations op)
        {
            var context = new SearchObjectContext("DialogColumnRelation", op.DefaultFullSync);
            context.RequestedAttributes.Add("UID_ChildColumn");
            context.RequestedAttributes.Add("UID_ParentColumn");

            List<string> temp;
            foreach (var o in op.Search(context))
            {
                var child = o["UID_ChildColumn"] as string;
                var parent = o["UID_ParentColumn"] as string;

                // ctp
                if (!this._ctpRefs.TryGetValue(child, out temp))
                    this._ctpRefs.Add(child, temp = new List<string>());

                if (!temp.Contains(parent))
                    temp.Add(parent);

                // ptc
                if (!this._ptcRefs.TryGetValue(parent, out temp))
                    this._ptcRefs.Add(parent, temp = new List<string>());

                if (!temp.Contains(child))
                    temp.Add(child);
            }
        }

        private void LoadSchemaDef(OimOperations op)
        {
            // Selects active user-data tables of type T, V or P that are not part of the Dialog
            // system itself.
            var context = new SearchObjectContext("Dialogtable", op.DefaultFullSync);
            context.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And
                , OimSearchCondition.CreateComparison("IsDialogpart", OimSearchOperator.Equal, false, OimValType.Bool)
                , OimSearchCondition.CreateComparison("IsDeactivatedByPreProcessor", OimSearchOperator.Equal, false, OimValType.Bool)
                , OimSearchCondition.CreateComparison("UsageType", OimSearchOperator.Equal, "USERDATA", OimValType.String)
                 ,OimSearchCondition.CreateClause("TableType", OimSearchOperator.In, OimValType.String, "T", "V", "P")
            );
            context.RequestedAttributes.Add("DisplayName");
            context.RequestedAttributes.Add("TableName");
            context.RequestedAttributes.Add("IsMNTable");
            foreach (var o in op.Search(context))
            {
                var tableName = o["TableName"] as string;
                if (string.IsNullOrEmpty(tableName))
                {
                    // logging issue: automatic parameter replacement inside brackets
                    LogUtils.DebugLog(this._log, "[OimSchema.LoadSchemaDef]: TableName is empty. Skip it.");
                    continue;
                }
                var tableDef = new _AeTableDef();
                tableDef.Name = tableName;
                tableDef.IsMNTable = Convert.ToBoolean(o["IsMNTable"]);
                tableDef.DisplayName = op.Localize("DialogTable", "DisplayName", o["DisplayName"] as string);
                // Add throws if the search returns the same table name twice, ignoring case.
                this._tableDefs.Add(tableDef.Name, tableDef);

                // Columns are loaded right after each table is registered, one extra search per
                // table.
                this.LoadTable(tableDef, op, this._columnDefs, _ignoredColumns);
            }
        }

        /// <summary>
        /// Runs the same filters without the UsageType condition, plus IsMNTable = true. It accepts
        /// only tables not yet loaded whose names end in "Total" and whose base table LoadSchemaDef
        /// already loaded, with at most one Total table per base table.
        /// </summary>
        private void LoadSchemaDefEx(OimOperations op)
        {
            // the same query and then additional filtering
            var context = new SearchObjectContext("Dialogtable", op.DefaultFullSync);
            context.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And
                , OimSearchCondition.CreateComparison("IsDialogpart", OimSearchOperator.Equal, false, OimValType.Bool)
                , OimSearchCondition.CreateComparison("IsDeactivatedByPreProcessor", OimSearchOperator.Equal, false, OimValType.Bool)
                , OimSearchCondition.CreateClause("TableType", OimSearchOperator.In, OimValType.String, "T", "V", "P")
                // there is no condition by UsageType; 
                // IsMNTable instead of Usage type check in SchemaDef
                // don't export bad tables like "HelpDesk" (without "Total" at the end and actually with total meaning)
                , OimSearchCondition.CreateComparison("IsMNTable", OimSearchOperator.Equal, true, OimValType.Bool)
            );
            context.RequestedAttributes.Add("DisplayName");
            context.RequestedAttributes.Add("TableName");
            context.RequestedAttributes.Add("IsMNTable");
            foreach (var o in op.Search(context))
            {
                var tableName = o["TableName"] as string;
                if (string.IsNullOrEmpty(tableName))
                {
                    // logging issue: automatic parameter replacement inside brackets
                    LogUtils.DebugLog(this._log, "[OimSchema.LoadSchemaDefEx]: TableName is empty. Skip it.");
                    continue;
                }

                // already processed (the same tables can present in SchemaDef and SchemaDefEx).
                if (this._tableDefs.ContainsKey(tableName))
                {
                    LogUtils.DebugLog(this._log, "[OimSchema.LoadSchemaDefEx]: Table is already present in schema. Skip it.");
                    continue;
                }

                if (!Regex.IsMatch(tableName, TotalTableTemplate, RegexOptions.IgnoreCase | RegexOptions.Singleline))
                {
                    // Not nested table - (example: HelpDeskTicket/HelpDesk)
                    LogUtils.DebugLog(this._log, "[OimSchema.LoadSchemaDefEx]: TableName doesn't match *Total template. TableName: '{0}', Template: '{1}'. Skip it.", tableName, TotalTableTemplate);
                    continue;
                }

                // get and check parentTableName
                var parentTableName = tableName.Substring(0, tableName.Length - TotalTableSuffix.Length);

                if (!this._tableDefs.ContainsKey(parentTableName))
                {
                    LogUtils.DebugLog(this._log
                        , "[OimSchema.LoadSchemaDefEx]: Direct table doesn't exist for Total table. TotalTableName: '{0}', DirectTableName: '{1}'. Skip it."
                        , tableName, parentTableName);
                    continue;
                }
                if (this._nestedTablesByRoot.ContainsKey(parentTableName))
                {
                    LogUtils.DebugLog(this._log
                        , "[OimSchema.LoadSchemaDefEx]: Total table has been already loaded for the same Direct table. TotalTableName: '{0}', DirectTableName: '{1}'. Skip it."
                        , tableName, parentTableName);
                    continue;
                }

                var tableDef = new _AeTableDef();
                tableDef.Name = tableName;
                tableDef.IsMNTable = Convert.ToBoolean(o["IsMNTable"]);
                // Since the query requires IsMNTable, these tables are skipped by both passes of
                // BuildQcSchema: the first because they are MN, the second because they are Total.
                tableDef.IsTotalTable = true;
                tableDef.DisplayName = op.Localize("DialogTable", "DisplayName", o["DisplayName"] as string);
                this._tableDefs.Add(tableDef.Name, tableDef);
                // This mapping is what TryGetNestedTable reads.
                this._nestedTablesByRoot[parentTableName] = tableDef;

                this.LoadTable(tableDef, op, this._columnDefs, _ignoredColumnsEx);
            }
        }

        /// <summary>
        /// Loads the active columns of one table, excluding the given names, into the shared
        /// rawColumns dictionary keyed by column Id. Convert turns a missing value into false or 0,
        /// so such a column becomes a nullable, single-valued, non-key column with type code 0.
        /// </summary>
        private void LoadTable(_AeTableDef table, OimOperations op, IDictionary<string, _AeColumnDef> rawColumns, string[] ignoredColumns)
        {
            var context = new SearchObjectContext("Dialogcolumn", op.DefaultFullSync);
            context.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And
                , OimSearchCondition.CreateComparison("Tablename", OimSearchOperator.Equal, table.Name, OimValType.String)
                , OimSearchCondition.CreateComparison("IsDeactivatedByPreProcessor", OimSearchOperator.Equal, false, OimValType.Bool)
                , OimSearchCondition.CreateClause("ColumnName", OimSearchOperator.NotIn, OimValType.String, ignoredColumns)
            );
            context.RequestedAttributes.Add("ColumnName");
            context.RequestedAttributes.Add("Caption");
            context.RequestedAttributes.Add("IsMultiValued");
            context.RequestedAttributes.Add("DataType");

            context.RequestedAttributes.Add("IsDynamicFK");
            context.RequestedAttributes.Add("IsParentConnectColumn");

            context.RequestedAttributes.Add("UID_DialogColumn");

            context.RequestedAttributes.Add("IsPKMember");
            context.RequestedAttributes.Add("MinLen");
            foreach (var o in op.Search(context))
            {
                var colId = o["UID_DialogColumn"] as string;
                if (string.IsNullOrEmpty(colId))
                {
                    // logging issue: automatic parameter replacement inside brackets
                    LogUtils.DebugLog(this._log, "[OimSchema.LoadTable]: ColumnId is empty. Skip it.");
                    continue;
                }
                var colDef = new _AeColumnDef();
                colDef.Name = o["ColumnName"] as string;
                colDef.TableName = table.Name;
                colDef.Id = colId;
                colDef.DisplayName = op.Localize("Dialogcolumn", "Caption", o["Caption"] as string);
                colDef.DataType = Convert.ToInt32(o["DataType"]);

                colDef.IsDynamicFK = Convert.ToBoolean(o["IsDynamicFK"]);
                colDef.IsParentConnectColumn = Convert.ToBoolean(o["IsParentConnectColumn"]);
                colDef.IsMultiValued = Convert.ToBoolean(o["IsMultiValued"]);

                colDef.IsPKMember = Convert.ToBoolean(o["IsPKMember"]);
                colDef.MinLen = Convert.ToInt32(o["MinLen"]);

                // Add throws on a repeated column Id.
                rawColumns.Add(colDef.Id, colDef);
            }
        }

        /// <summary>
        /// Groups columns by owning table by scanning all columns once per table. Column order
        /// within a table follows _columnDefs enumeration, which later fixes the order of PK
        /// columns in GetPks.
        /// </summary>
        private void BuildAeSchema()
        {
            foreach (var table in this._tableDefs)
            {
                var columns = new List<_AeColumnDef>();

                foreach (var column in this._columnDefs)
                {
                    if (string.Equals(column.Value.TableName, table.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        columns.Add(column.Value);
                    }
                }
                this._columnsByTable.Add(table.Key, columns);
            }
        }

        /// <summary>
        /// The first pass makes a class with one attribute per column for each non-MN table. The
        /// second pass turns link tables into multi-valued reference attributes on both linked
        /// classes, so it must run after every class exists.
        /// </summary>
        private void BuildQcSchema()
        {
            foreach (var tableDef in this._tableDefs.Values)
            {
                if (tableDef.IsMNTable)
                    continue;

                var qcTableDef = new ClassSchemaDefinition { Name = tableDef.Name, DisplayName = tableDef.DisplayName };
                this._qcSchemaAttributes.Add(qcTableDef.Name, new List<AttributeSchemaDefinition>());
                this._qcSchemaClasses.Add(qcTableDef.Name, qcTableDef);

                foreach (var columnDef in this.GetTableColumns(tableDef.Name))
                {
                    this._qcSchemaAttributes[qcTableDef.Name].Add(this.AeColumnToAttributeSchema(columnDef));
                }
            }

            foreach (var tableDef in this._tableDefs.Values)
            {
                if (!tableDef.IsMNTable || tableDef.IsTotalTable)
                    continue;

                var pks = this.GetPks(this.GetTableColumns(tableDef.Name));
                // Only link tables with exactly two PK columns qualify. Each of those columns must
                // reference exactly one column, and that column must belong to a class table;
                // otherwise the table is skipped.
                if (pks.Count != 2)
                    continue;

                List<string> refs1, refs2;
                if (!this._ctpRefs.TryGetValue(pks[0].Id, out refs1) || !this._ctpRefs.TryGetValue(pks[1].Id, out refs2))
                    continue;

                if (refs1.Count != 1 || refs2.Count != 1)
                    continue;

                _AeColumnDef ref1Def, ref2Def;
                if (!this._columnDefs.TryGetValue(refs1[0], out ref1Def) || !this._columnDefs.TryGetValue(refs2[0], out ref2Def))
                    continue;

                ClassSchemaDefinition ref1Class, ref2Class;
                if (!this._qcSchemaClasses.TryGetValue(ref1Def.TableName, out ref1Class) || !this._qcSchemaClasses.TryGetValue(ref2Def.TableName, out ref2Class))
                    continue;

                // set 1
                var attr1 = new AttributeSchemaDefinition();
                // Each side receives an attribute named after the link table and the other side's
                // key column. Example: in link table PersonInOrg, if pks[0] is UID_Person pointing
                // into Person and pks[1] is UID_Org pointing into Org, then Person gains
                // "PersonInOrg.UID_Org" and Org gains "PersonInOrg.UID_Person".
                attr1.Name = string.Concat(tableDef.Name, ".", pks[1].Name);
                attr1.DisplayName = tableDef.DisplayName;
                attr1.IsSingleValued = false;
                attr1.IsObjectReference = true;
                attr1.Type = QcAttributeType.ObjectReference;
                this._qcSchemaAttributes[ref1Class.Name].Add(attr1);

                // set 2
                var attr2 = new AttributeSchemaDefinition();
                attr2.Name = string.Concat(tableDef.Name, ".", pks[0].Name);
                attr2.DisplayName = tableDef.DisplayName;
                attr2.IsSingleValued = false;
                attr2.IsObjectReference = true;
                attr2.Type = QcAttributeType.ObjectReference;
                this._qcSchemaAttributes[ref2Class.Name].Add(attr2);
            }
        }

        /// <summary>
        /// Turns the column-level maps into table-level relations. A relation is built only when
        /// both columns were loaded, and a table gets an entry only when it has at least one
        /// relation.
        /// </summary>
        private void BuildRelations()
        {
            // Here the key is the referenced column, so the local named childDef actually holds
            // the Parent side; it is passed as GetAeRelation's parent argument, and the list is
            // filed under the parent column's table.
            foreach (var ptc in this._ptcRefs)
            {
                _AeColumnDef childDef;
                if (!this._columnDefs.TryGetValue(ptc.Key, out childDef))
                    continue;

                var aeRelations = new List<AeRelation>();
                foreach (var refId in ptc.Value)
                {
                    _AeColumnDef parentDef;
                    if (this._columnDefs.TryGetValue(refId, out parentDef))
                    {
                        aeRelations.Add(this.GetAeRelation(childDef, parentDef));
                    }
                }

                if (aeRelations.Count > 0)
                {
                    List<AeRelation> temp;
                    if (!this._ptcRelation.TryGetValue(childDef.TableName, out temp))
                        this._ptcRelation.Add(childDef.TableName, temp = new List<AeRelation>());

                    temp.AddRange(aeRelations);
                }
            }

            // Here the key really is the referencing column; each relation keeps it as Child and
            // is filed under the child column's table.
            foreach (var ptc in this._ctpRefs)
            {
                _AeColumnDef childDef;
                if (!this._columnDefs.TryGetValue(ptc.Key, out childDef))
                    continue;

                var aeRelations = new List<AeRelation>();
                foreach (var refId in ptc.Value)
                {
                    _AeColumnDef parentDef;
                    if (this._columnDefs.TryGetValue(refId, out parentDef))
                    {
                        aeRelations.Add(this.GetAeRelation(parentDef, childDef));
                    }
                }

                if (aeRelations.Count > 0)
                {
                    List<AeRelation> temp;
                    if (!this._ctpRelation.TryGetValue(childDef.TableName, out temp))
                        this._ctpRelation.Add(childDef.TableName, temp = new List<AeRelation>());

                    temp.AddRange(aeRelations);
                }
            }
        }

        /// <summary>
        /// Unknown tables yield a new empty list, so callers can iterate without a null check;
        /// known tables yield the stored list.
        /// </summary>
        private IList<_AeColumnDef> GetTableColumns(string table)
        {
            List<_AeColumnDef> result;
            if (!this._columnsByTable.TryGetValue(table, out result))
                result = new List<_AeColumnDef>();
            return result;
        }

        /// <summary>
        /// IsSingleValued is the inverse of the column's multi-valued flag.
        /// </summary>
        private AttributeSchemaDefinition AeColumnToAttributeSchema(_AeColumnDef colDef)
        {
            var qcAttrDef = new AttributeSchemaDefinition
                                {
                                    Name = colDef.Name,
                                    DisplayName = colDef.DisplayName,
                                    IsSingleValued = !colDef.IsMultiValued,
                                    IsObjectReference = IsObjectReferenceAttr(colDef),
                                    Type = GetQcAttributeType(colDef)
                                };

            return qcAttrDef;
        }

        private QcAttributeType GetQcAttributeType(_AeColumnDef colDef)
        {
            // Reference detection wins over the declared data type. A foreign key column of any
            // type becomes an ObjectReference attribute.
            if (this.IsObjectReferenceAttr(colDef))
                return QcAttributeType.ObjectReference;

            // Apart from the reference case, only codes 0 and 5 produce non-string types, plus 2
            // for Binary; for example DataType 7 yields String and DataType 5 yields Integer.
            switch (colDef.DataType)
            {
                case 0: //General Boolean value
                    return QcAttributeType.Boolean;
                case 1: //Simple text with up to 255 chars.
                case 9: //Formatted text.
                    return QcAttributeType.String;
                case 2: //Arbitrary binary data in hexadecimal format.
                    return QcAttributeType.Binary;
                case 3: //Image column with any length.
                case 4: //DML
                case 6: //Other text or numerical data with more than 255 chars.
                case 8: //Definition of a dynamic foreign key.
                case 10: //Arbitrary data from a sub-DML query.

                    return QcAttributeType.String;
                case 5: //Integer number.
                    return QcAttributeType.Integer;
                case 7: //Decimal number.
                    return QcAttributeType.String;
            }

            // Unknown DataType values fall back to String (the value is read as its text), the same as the opaque types above.
            return QcAttributeType.String;
        }

        /// <summary>
        /// A column counts as a reference when it is a dynamic foreign key or appears as the
        /// referencing column in any DialogColumnRelation row.
        /// </summary>
        private bool IsObjectReferenceAttr(_AeColumnDef colDef)
        {
            return colDef.IsDynamicFK || this._ctpRefs.ContainsKey(colDef.Id);
        }

        /// <summary>
        /// Keeps the input order, which is what fixes pks[0] and pks[1] in BuildQcSchema.
        /// </summary>
        private IList<_AeColumnDef> GetPks(IList<_AeColumnDef> columns)
        {
            var temp = new List<_AeColumnDef>();
            foreach (var column in columns)
            {
                if (column.IsPKMember)
                    temp.Add(column);
            }
            return temp;
        }

        /// <summary>
        /// The nested initializers set properties on the Parent and Child objects AeRelation
        /// already holds rather than creating new ones. Only Id, Name, TableName and MinLen are
        /// copied. The parent-child flag comes from the child column alone.
        /// </summary>
        private AeRelation GetAeRelation(_AeColumnDef parent, _AeColumnDef child)
        {
            var relation = new AeRelation
            {
                Parent = { Id = parent.Id, Name = parent.Name, TableName = parent.TableName, MinLen = parent.MinLen },
                Child = { Id = child.Id, Name = child.Name, TableName = child.TableName, MinLen = child.MinLen },
                IsParentChildRelation = child.IsParentConnectColumn
            };

            return relation;
        }
    }
}
