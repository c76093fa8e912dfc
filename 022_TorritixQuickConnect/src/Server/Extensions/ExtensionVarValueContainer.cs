using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Holds the values of extension variables by their names; a variable never set reads as its
    /// description's default value.
    /// </summary>
    internal class ExtensionVarValueContainer
    {
        private readonly Dictionary<String, Object> values = new Dictionary<String, Object>();

        public void SetValue<T>(ExtensionVarDescription<T> description, T value)
        {
            values[description.Name] = value;
        }

        public T GetValue<T>(ExtensionVarDescription<T> description)
        {
            Object value;
            return values.TryGetValue(description.Name, out value) ? (T)value : description.DefaultValue;
        }
    }
}
