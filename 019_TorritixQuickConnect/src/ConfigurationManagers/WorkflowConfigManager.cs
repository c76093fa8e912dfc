/*
 * Keeps workflows in a database table, one row per workflow, holding its Id and its full XML form,
 * and turns rows back into Workflow objects when they are read. Each method opens a short-lived
 * connection from the provider and disposes it before returning. Deleting a workflow notifies the
 * schedule manager. Deleting and saving both raise VersionChanged so versioning listeners know the
 * configuration has changed.
 */
using System;
using System.Data;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ConfigurationManagers
{
  public class WorkflowConfigManager : IWorkflowConfigManager, IVersioningItem
  {
    /// <summary>
    /// Static, so every instance of this manager shares one table definition.
    /// </summary>
    internal static readonly WorkflowsTable workflowsTable = new WorkflowsTable();

    private readonly IQcDbConnectionProvider connectionProvider;
    private readonly WorkflowScheduleConfigManager scheduleManager;

    public WorkflowConfigManager(IQcDbConnectionProvider connectionProvider, WorkflowScheduleConfigManager scheduleManager)
    {
      this.connectionProvider = connectionProvider;
      this.scheduleManager = scheduleManager;
    }

    public void DeleteWorkflow(Guid id)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
        dbConnection.DeleteFrom(workflowsTable.TableName, new EqualColumnFilter(WorkflowsTable.IdColumn, id));
      // The schedule manager is notified first, and only then are version listeners told.
      scheduleManager.OnWorkflowDeleted(id);

      // Raised on every delete call; the number of rows removed is never checked.
      RaiseVersionChanged();
    }

    public Workflow[] EnumerateWorkflows()
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        return dbConnection.Select(workflowsTable.TableName, WorkflowsTable.WorkflowConfigColumn)
          .Select(CreateWorkflow).ToArray();
      }
    }

    public Workflow GetWorkflowById(Guid id)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        return dbConnection.Select(workflowsTable.TableName, WorkflowsTable.WorkflowConfigColumn,
          new EqualColumnFilter(WorkflowsTable.IdColumn, id)).Select(CreateWorkflow).FirstOrDefault();
      }
    }
    
    public Workflow[] GetWorkflowsByNameFilter(string nameFilter)
    {
      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
      {
        // The name filter is applied to the XML config column, so the match is made against the
        // stored workflow XML; if nothing matches, an empty array is returned.
        return dbConnection.Select(workflowsTable.TableName, WorkflowsTable.WorkflowConfigColumn,
          new WorkflowNameColumnFilter(WorkflowsTable.WorkflowConfigColumn, nameFilter, false)).Select(CreateWorkflow).ToArray();
      }
    }

    public void SaveWorkflow(Workflow workflow)
    {
      TableRecord tableRecord = new TableRecord(workflowsTable.Columns);
      tableRecord.SetColumnValue(WorkflowsTable.IdColumn, workflow.Id);
      tableRecord.SetColumnValue(WorkflowsTable.WorkflowConfigColumn, workflow.XmlRepresentation);

      using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
        dbConnection.UpdateOrInsertTableRecord(workflowsTable.TableName, tableRecord, WorkflowsTable.IdColumn);

      // Raised after the connection has been disposed, so handlers that read the table see the
      // saved row.
      RaiseVersionChanged();
    }

    /// <summary>
    /// Has no payload; handlers only learn that some workflow was saved or deleted.
    /// </summary>
    public event Action VersionChanged;

    private static Workflow CreateWorkflow(IDataRecord record)
    {
      string xmlData = (string)record[WorkflowsTable.WorkflowConfigColumn.Name];
      return XmlTools.CreateFromXmlString<Workflow>(xmlData);
    }

    private void RaiseVersionChanged()
    {
      // Copying the delegate to a local means a handler that unsubscribes between the null check
      // and the call cannot cause a null invocation.
      Action changedEvent = VersionChanged;
      if (changedEvent != null)
        changedEvent();
    }
  }
}
