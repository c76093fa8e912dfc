/*
 * Converts a whole parameter collection. A subclass registers converters by parameter name, then
 * Convert runs the registered converter for each input parameter, in the input's enumeration
 * order.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torritix.QuickConnect.Migration
{
    internal abstract class ConnectionParametersConverter : IConnectionParametersConverter
    {
        public void Convert(IConnectionParameterCollection input, IConnectionParameterCollection output)
        {
            var converters = new Dictionary<string, IConnectionParameterConverter>();
            CreateConverters(input, output, converters);
            foreach (var inputParameter in input)
            {
                IConnectionParameterConverter converter = null;
                // Names match exactly, case-sensitive. Input parameters without a converter are
                // skipped, and a converter whose name is absent from the input never runs.
                if (converters.TryGetValue(inputParameter.Name, out converter))
                {
                    converter.Convert();
                }
            }
        }

        public abstract void CreateConverters(IConnectionParameterCollection input, IConnectionParameterCollection output, IDictionary<string, IConnectionParameterConverter> result);
    }
}
