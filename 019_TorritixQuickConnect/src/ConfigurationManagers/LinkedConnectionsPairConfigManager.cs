/*
 * Keeps linked connection pairs in a database table, one row per pair, holding its Id and its full
 * XML form, and turns rows back into objects when they are read. Each method opens its own
 * connection from the provider and disposes it before returning, so no connection is shared
 * between calls. Deleting and saving also notify the schedule manager. A save writes the row and
 * calls OnLinkedConnectionsPairChanging inside one transaction, then calls
 * OnLinkedConnectionsPairChanged once that transaction has committed.
 */
using System;
using System.Data;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ConfigurationManagers
{
  public class LinkedConnectionsPairConfigManager : ILinkedConnectionsPairConfigManager
  {
    /// <summary>
    /// Static, so every instance of this manager uses the same table definition for names and
    /// columns.
    /// </summary>
    internal static readonly LinkedConnectionsPairsTable mappingConfigTable = new LinkedConnectionsPairsTable();

    private readonly IQcDbConnectionProvider connectionProvider;
    private readonly MappingScheduleConfigManager scheduleManager;

    public LinkedConnectionsPairConfigManager(IQcDbConnectionProvider connectionProvider, MappingScheduleConfigManager scheduleManager)
    {
      this.connectionProvider = connectionProvider;
      this.scheduleManager = scheduleManager;
    }

    public void DeleteLinkedConnectionsPair(Guid id)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
        dbConnection.DeleteFrom(mappingConfigTable.TableName, new EqualColumnFilter(LinkedConnectionsPairsTable.IdColumn, id));
      // The schedule manager is told only after the delete has run and the connection has been
      // disposed.
      scheduleManager.OnLinkedConnectionsPairDeleted(id);
    }

    public LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs()
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        // ToArray reads every stored pair while the connection is still open, so the caller never
        // enumerates rows from a disposed connection.
        return dbConnection.Select(mappingConfigTable.TableName, LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn)
          .Select(CreateLinkedConnectionsPair).ToArray();
      }      
    }

    public LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        // FirstOrDefault returns null when no row has this id.
        return dbConnection.Select(mappingConfigTable.TableName, LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn,
          new EqualColumnFilter(LinkedConnectionsPairsTable.IdColumn, id)).Select(CreateLinkedConnectionsPair).FirstOrDefault();
      }
    }

    public void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig)
    {
      // Only the Id and the XML form are written; every other property of the pair is held inside
      // the XML.
      TableRecord tableRecord = new TableRecord(mappingConfigTable.Columns);
      tableRecord.SetColumnValue(LinkedConnectionsPairsTable.IdColumn, mappingConfig.Id);
      tableRecord.SetColumnValue(LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn, mappingConfig.XmlRepresentation);

      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        using (IQcDbTransaction transaction = dbConnection.BeginTransaction())
        {
          // This is an upsert keyed on the Id column: an existing row with the same id is updated,
          // otherwise a new row is inserted.
          dbConnection.UpdateOrInsertTableRecord(mappingConfigTable.TableName, tableRecord, LinkedConnectionsPairsTable.IdColumn);
          // The schedule manager gets the same connection inside the open transaction; if it
          // throws, Commit is never reached.
          scheduleManager.OnLinkedConnectionsPairChanging(dbConnection, mappingConfig);
          transaction.Commit();
        }
      }
      // Runs after the commit and after the connection has been disposed.
      scheduleManager.OnLinkedConnectionsPairChanged(mappingConfig);
    }

    private static LinkedConnectionsPair CreateLinkedConnectionsPair(IDataRecord record)
    {
      // The stored XML is read by the column's name and cast to string before it is turned back
      // into a pair.
      string xmlData = (string)record[LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn.Name];
      return XmlTools.CreateFromXmlString<LinkedConnectionsPair>(xmlData);
    }
  }
}
