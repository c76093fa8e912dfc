// File : IMappingOperation.cs
// Desc : QC Mapping Operation Interface Definition

using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Represents a manual mapping/unmapping operation.
	/// </summary>
	public interface IMappingOperation
	{
		/// <summary>
		/// First connection ID.
		/// </summary>
		Guid Connection1Id { get; }

		/// <summary>
		/// Second connection ID.
		/// </summary>
		Guid Connection2Id { get; }

		/// <summary>
		/// Generic connected system object.
		/// </summary>
		ISystemEntryAccessor Object { get; }

		/// <summary>
		/// The kind of the operation.
		/// </summary>
		QcMappingType MappingType { get; }
	}
}
