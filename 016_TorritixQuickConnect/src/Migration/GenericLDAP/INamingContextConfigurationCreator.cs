/*
 * Creates naming context configurations: defaults with an initial checked state, or manually added
 * ones given only a DN.
 */
namespace Torritix.QuickConnect.Migration.GenericLDAP
{
    public interface INamingContextConfigurationCreator
    {
        INamingContextConfiguration CreateDefaultNamingContext(string dn, bool isChecked);
        INamingContextConfiguration CreateManuallyAddedNamingContext(string dn);
    }
}
