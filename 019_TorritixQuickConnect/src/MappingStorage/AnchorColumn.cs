/*
 * Defines a non-null uniqueidentifier column tied to one connection, named "anchor_" plus the
 * connection id as 32 hex digits without hyphens.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.MappingStorage
{
	internal class AnchorColumn : TableColumn
	{
		public readonly Guid ConnectionId;

		public AnchorColumn(Guid connectionId)
			: base(ColumnName(connectionId), "uniqueidentifier not null", SqlDbType.UniqueIdentifier)
		{
			ConnectionId = connectionId;
		}

		static string ColumnName(Guid connectionId)
		{
			return "anchor_" + connectionId.ToString("N");
		}
	}
}
