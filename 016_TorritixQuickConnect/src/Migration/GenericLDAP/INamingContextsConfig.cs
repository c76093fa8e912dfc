using System.Collections.Generic;

namespace Torritix.QuickConnect.Migration.GenericLDAP
{
    /// <summary>
    /// The naming contexts of a 5.x Generic LDAP connection: the stored list, and the factory of
    /// new entries for it.
    /// </summary>
    public interface INamingContextsConfig : ICollection<INamingContextConfiguration>, INamingContextConfigurationCreator
    {
    }
}
