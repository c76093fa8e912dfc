/*
 * Resolves an object type to its naming attribute, reporting success through a bool.
 */
namespace Torritix.QuickConnect.Migration.GenericLDAP
{
    public interface INamingAttributeLookuper
    {
        bool TryGetNamingAttributeForObjectType(string objectType, out string value);
    }
}
