/*
 * Declares a conversion that reads one parameter collection and writes its results into another.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Migration
{
    internal interface IConnectionParametersConverter
    {
        void Convert(IConnectionParameterCollection input, IConnectionParameterCollection output);
    }
}
