// File : IEmailConfigBase.cs
// Desc : QC Email Configuration Interface Definition

using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// An interface that allows extracting secure parameters.
    /// </summary>
    public interface IEmailConfigBase
    {
        /// <summary>
        /// Returns the collection of the secure parameters.
        /// </summary>
        IEnumerable<SecureParameter> GetSecureParameters();
    }
}
