using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    /// <summary>
    /// Lets the connector choose between reading display specifiers from the directory and skipping
    /// them; results are keyed by class name.
    /// </summary>
    public abstract class DisplaySpecifiersStrategy
    {
        /// <summary>
        /// Prepare dictionary containing display specifiers for all classes
        /// </summary>
        /// <param name="bindingInfo">Binding information object</param>
        /// <returns>Dictionary containing display specifiers for all classes</returns>
        public abstract Dictionary<string, ClassDisplaySpecifiers> GetDisplaySpecifiers(
            BindingInfo bindingInfo);
    }
}
