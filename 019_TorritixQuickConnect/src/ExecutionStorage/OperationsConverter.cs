/*
 * Supplies converters that turn test-mode operations and their parts into table records. Top-level
 * operations become OperationsTable rows, reference attribute changes become
 * OperationReferencesTable rows, and nested operations become NestedOperationsTable rows. Each
 * operation handed in must be a TestModeOperation; anything else, null included, throws
 * InvalidOperationException. Objects and requests are stored as the XML that XmlTools produces.
 * The reference and nested converters capture the owning operation's id once, so every row they
 * produce points back to it.
 */
using System;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal static class OperationsConverter
    {

        public static Converter<IOperation, Torritix.QuickConnect.QcProjects.Tables.TableRecord> GetConverter(OperationsTable table)
        {
            return delegate(IOperation forObject)
                {
                    // The as cast yields null both for a null operation and for any other
                    // IOperation type, so both cases throw here when a row is converted.
                    TestModeOperation op = forObject as TestModeOperation;
                    if (op == null)
                    {
                        throw new InvalidOperationException();
                    }
                    Torritix.QuickConnect.QcProjects.Tables.TableRecord row = new Torritix.QuickConnect.QcProjects.Tables.TableRecord(table.Columns);

                    row.SetColumnValue(OperationsTable.IdColumn, op.OperationId);
                    row.SetColumnValue(OperationsTable.SourceIdColumn, op.SourceObjectId);
                    row.SetColumnValue(OperationsTable.TargetIdColumn, op.TargetObjectId);
                    // The request and the back sync request are each written as their XML
                    // representation.
                    row.SetColumnValue(OperationsTable.RequestColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(op.OperationRequest));
                    row.SetColumnValue(OperationsTable.BackSyncRequestColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(op.BackSyncRequest));

                    return row;
                };
        }

        public static Converter<IRefAttributeOperationValue, Torritix.QuickConnect.QcProjects.Tables.TableRecord>
            GetReferenceConverter(OperationReferencesTable table, IOperation rootOperation, string refAttrName, bool isBackSync)
        {
            // The root operation is checked when the converter is built, not when it runs, so a
            // wrong root fails before any reference is converted.
            TestModeOperation rootOp = rootOperation as TestModeOperation;
            if (rootOp == null)
            {
                throw new InvalidOperationException();
            }
            // This is captured once, so every row from this converter carries the same operation
            // id and attribute name.
            int operationId = rootOp.OperationId;

            return delegate(IRefAttributeOperationValue refEntry)
            {
                Torritix.QuickConnect.QcProjects.Tables.TableRecord row = new Torritix.QuickConnect.QcProjects.Tables.TableRecord(table.Columns);

                row.SetColumnValue(OperationReferencesTable.OperationIdColumn, operationId);
                // The back sync flag is written only when true; for a forward reference the column
                // is left unset in the record.
                if (isBackSync)
                {
                    row.SetColumnValue(OperationReferencesTable.IsBackSyncColumn, true);
                }
                row.SetColumnValue(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName);
                // The attribute operation enum is stored as its byte value.
                row.SetColumnValue(OperationReferencesTable.OperationColumn, (byte)refEntry.AttributeOperation);
                row.SetColumnValue(OperationReferencesTable.SystemEntryColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(refEntry.ValueSystemEntry));
                // Both the new and the replaced system entry are stored as XML, so one row holds
                // the reference before and after the change.
                row.SetColumnValue(OperationReferencesTable.ReplacedSystemEntryColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(refEntry.ReplacedValueSystemEntry));

                return row;
            };
        }

        public static Converter<IOperation, Torritix.QuickConnect.QcProjects.Tables.TableRecord>
            GetNestedObjectsConverter(NestedOperationsTable table, IOperation parentOperation, string cookie)
        {
            // As with references, the parent is validated up front and only its id is kept.
            TestModeOperation rootOp = parentOperation as TestModeOperation;
            if (rootOp == null)
            {
                throw new InvalidOperationException();
            }
            int operationId = rootOp.OperationId;

            return delegate(IOperation forObject)
            {
                // Each nested operation is checked on its own at the time it is converted.
                TestModeOperation op = forObject as TestModeOperation;
                if (op == null)
                {
                    throw new InvalidOperationException();
                }
                Torritix.QuickConnect.QcProjects.Tables.TableRecord row = new Torritix.QuickConnect.QcProjects.Tables.TableRecord(table.Columns);

                // Each row carries the nested operation's own id, its parent's id and the given
                // cookie.
                row.SetColumnValue(NestedOperationsTable.IdColumn, op.OperationId);
                row.SetColumnValue(NestedOperationsTable.ParentOperationIdColumn, operationId);
                row.SetColumnValue(NestedOperationsTable.CookieColumn, cookie);
                row.SetColumnValue(NestedOperationsTable.SourceObjectColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(op.SourceObject));
                row.SetColumnValue(NestedOperationsTable.TargetObjectColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(op.TargetObject));
                row.SetColumnValue(NestedOperationsTable.RequestColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(op.OperationRequest));
                row.SetColumnValue(NestedOperationsTable.BackSyncRequestColumn, UnifiedConnectorModel.Internal.XmlTools.GetXmlRepresentation(op.BackSyncRequest));
                // The operation type enum is stored as its byte value.
                row.SetColumnValue(NestedOperationsTable.OperationTypeColumn, (byte)op.Type);

                return row;
            };
        }

    }
}
