/*
 * Contract for filling an output parameter collection from an input collection.
 */
using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Migration
{
    internal interface IConnectionParametersConverter
    {
        void Convert(IConnectionParameterCollection input, IConnectionParameterCollection output);
    }
}
