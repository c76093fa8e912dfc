/*
 * Property name constants for run history; AttributeOperation and OperationType hold the same
 * string, so they cannot be told apart by value.
 */
namespace JalneBex.RunHistory
{
	public static class PropertyNames
	{
		public const string Name = "Name";
		public const string ObjectType = "ObjectType";
		public const string ParentPath = "ParentPath";
		public const string AttributeOperation = "Operation";
		public const string OperationTime = "Completed";
		public const string OperationType = "Operation";
		public const string OperationService = "Quick Connect Service";
	}
}
