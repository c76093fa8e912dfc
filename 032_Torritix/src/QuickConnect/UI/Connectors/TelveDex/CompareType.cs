/*
 * Lists the comparison kinds: name, display name, type, object type and attribute.
 */
using System;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
	public enum CompareType { Name, DisplayName, Type, ObjectType, Attribute }
}
