/*
 * Builds converters that turn test-mode operations, and their reference attribute values, into
 * table rows. The first converter writes one OperationsTable row per operation. The second writes
 * one OperationReferencesTable row per reference value, tied to a single root operation and
 * attribute name.
 */
using System;
using JalneBex.Common;
using JalneBex.Common.Operations;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	internal static class OperationsConverter {
		public static Converter<IOperation, TableRecord> GetConveter(OperationsTable table) {
			return forObject => {
				                    var operation = forObject as TestModeOperation;
				                    // Only TestModeOperation instances are accepted; anything
				                    // else, including null, throws.
				                    if (operation == null) throw new InvalidOperationException();
				                    var record = new TableRecord(table.Columns);
				                    record.SetColumnValue(OperationsTable.IdColumn, operation.OperationId);
				                    record.SetColumnValue(OperationsTable.SourceIdColumn, operation.SourceObjectId);
				                    record.SetColumnValue(OperationsTable.TargetIdColumn, operation.TargetObjectId);
				                    // The request is stored as its xml text in the xml column.
				                    record.SetColumnValue(OperationsTable.RequestColumn, XmlTools.GetXmlRepresentation(operation.OperationRequest));
				                    return record;
			                    };
		}

		public static Converter<IRefAttributeOperationValue, TableRecord> GetReferenceConveter(
			OperationReferencesTable table, IOperation rootOperation, string refAttrName) {
			// The type check runs once, when the converter is built, rather than for each entry.
			// The captured operation id then goes into every reference row it produces.
			var operation = rootOperation as TestModeOperation;
			if (operation == null) throw new InvalidOperationException();
			int operationId = operation.OperationId;
			return refEntry => {
				                   var record = new TableRecord(table.Columns);
				                   record.SetColumnValue(OperationReferencesTable.OperationIdColumn, operationId);
				                   record.SetColumnValue(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName);
				                   // The attribute operation is cast to byte so it fits the
				                   // tinyint operation column.
				                   record.SetColumnValue(OperationReferencesTable.OperationColumn, (byte) refEntry.AttributeOperation);
				                   record.SetColumnValue(OperationReferencesTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(refEntry.ValueSystemEntry));
				                   return record;
			                   };
		}
	}
}
