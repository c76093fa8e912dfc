/*
 * Builds converters between service instance records and table records for the serviceInstances
 * table. Writing fills the service id, computer name and service version columns of a record
 * created with the table's columns. Reading casts each named field of the data record directly, so
 * a field holding another type, such as DBNull, throws InvalidCastException.
 */
namespace JalneBex.QcProjects.DbConfiguration
{
    using System;
    using System.Data;

    using JalneBex.QcProjects.Tables;
    using JalneBex.ServiceModel.DataContracts.ServiceDb;

    internal static class TableConverters
    {
        #region Converter methods for ServiceInstanceInfo

        public static Func<ServiceInstanceInfo, TableRecord> GetServiceInstanceInfoToTableRecordConverter(Tables.ServiceInstancesTable table)
        {
            return entry =>
            {
                var retVal = new TableRecord(table.Columns);

                retVal.SetColumnValue(Tables.ServiceInstancesTable.ServiceIdColumn, entry.ServiceId);
                retVal.SetColumnValue(Tables.ServiceInstancesTable.ComputerNameColumn, entry.ComputerName);
                retVal.SetColumnValue(Tables.ServiceInstancesTable.ServiceVersionColumn, entry.ServiceVersion);

                return retVal;
            };
        }

        public static Func<IDataRecord, ServiceInstanceInfo> GetTableRecordToServiceInstanceInfoConverter()
        {
            // Fields are looked up by the column names declared on the table, so renaming a column
            // there changes both directions.
            return record => new ServiceInstanceInfo
                             {
                                 ServiceId = (Guid)record[Tables.ServiceInstancesTable.ServiceIdColumn.Name],
                                 ComputerName = (string)record[Tables.ServiceInstancesTable.ComputerNameColumn.Name],
                                 ServiceVersion = (string)record[Tables.ServiceInstancesTable.ServiceVersionColumn.Name]
                             };
        }

        #endregion
    }
}
