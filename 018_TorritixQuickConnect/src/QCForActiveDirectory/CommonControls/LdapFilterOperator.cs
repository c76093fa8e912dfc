/*
 * Lists the ten kinds of LDAP search-filter operator, each numbered explicitly from 0 to 9.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.QCForActiveDirectory.CommonControls
{
	internal enum LdapFilterOperator
	{
		And = 0,
		Or = 1,
		Not = 2,
		EqualityMatch = 3,
		Substrings = 4,
		GreaterOrEqual = 5,
		LessOrEqual = 6,
		Present = 7,
		ApproximateMatch = 8,
		ExtensibleMatch = 9
	}
}
