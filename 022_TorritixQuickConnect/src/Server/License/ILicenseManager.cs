/*
 * Supplies license information as a sequence of per-connection entries.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.License
{
    interface ILicenseManager
    {
        IEnumerable<ConnectionLicenseInformation> GetLicenseInformation();
    }
}
