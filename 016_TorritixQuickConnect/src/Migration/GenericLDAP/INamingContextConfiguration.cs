/*
 * Describes one naming context by its DN and origin, and whether it is selected.
 */
namespace Torritix.QuickConnect.Migration.GenericLDAP
{
    public interface INamingContextConfiguration
    {
        string Dn { get; }
        bool IsManuallyAdded { get; }
        bool IsChecked { get; set; }
    }
}
