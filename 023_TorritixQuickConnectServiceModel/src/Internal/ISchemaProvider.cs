/*
 * Contract returning the attribute schema collection for one named object type.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public interface ISchemaProvider
	{
		AttributeSchemaCollection GetAttributes(string objectType);
	}
}
