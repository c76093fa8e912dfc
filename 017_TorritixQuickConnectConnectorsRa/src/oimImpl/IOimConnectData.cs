/*
 * Exposes a VI.DB IConnection through a read-only property for database access.
 */
using VI.DB;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl {
    public interface IOimConnectData {
        IConnection Connection { get; }
    }
}
