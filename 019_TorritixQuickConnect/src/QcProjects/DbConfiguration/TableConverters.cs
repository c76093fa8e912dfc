/*
 * Converts service instance records to and from table rows. The forward converter closes over the
 * given table and builds a record from its columns. The reverse converter reads columns by name
 * from any IDataRecord.
 */
using System;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Data;
using Torritix.QuickConnect.QcProjects.DbConfiguration.Tables;

namespace Torritix.QuickConnect.QcProjects.DbConfiguration
{
    internal static class TableConverters
    {
        /// <summary>
        /// Each call returns a new delegate; every record it makes uses this table's column set.
        /// </summary>
        public static Func<ServiceInstanceInfo, TableRecord> GetServiceInstanceInfoToTableRecordConverter(ServiceInstancesTable table)
        {
            return entry =>
               {
                   var record = new TableRecord(table.Columns);
                   record.SetColumnValue(ServiceInstancesTable.ServiceIdColumn, entry.ServiceId);
                   record.SetColumnValue(ServiceInstancesTable.ComputerNameColumn, entry.ComputerName);
                   record.SetColumnValue(ServiceInstancesTable.ServiceVersionColumn, entry.ServiceVersion);
                   return record;
               };
        }

        public static Func<IDataRecord, ServiceInstanceInfo> GetTableRecordToServiceInstanceInfoConverter()
        {
            // The string casts throw InvalidCastException if computer name or service version is
            // stored as NULL, so both columns must hold values.
            return record =>
            {
                return new ServiceInstanceInfo
                           {
                               ServiceId = (Guid)record[ServiceInstancesTable.ServiceIdColumn.Name],
                               ComputerName = (string)record[ServiceInstancesTable.ComputerNameColumn.Name],
                               ServiceVersion = (string)record[ServiceInstancesTable.ServiceVersionColumn.Name],
                           };
            };
        }
    }
}
