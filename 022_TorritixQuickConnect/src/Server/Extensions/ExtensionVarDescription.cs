using System;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Describes an extension variable.
    /// </summary>
    internal class ExtensionVarDescription<T>
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The default value.
        /// </value>
        public T DefaultValue { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public String Name { get; private set; }


        /// <summary>
        /// Private so instances come only from Create, which keeps Name and DefaultValue fixed once
        /// set.
        /// </summary>
        private ExtensionVarDescription()
        {
        }


        /// <summary>
        /// Creates the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        public static ExtensionVarDescription<T> Create(String name, T defaultValue = default(T))
        {
            // When no default is passed, the default value is default(T), which is null for
            // reference and nullable types.
            return new ExtensionVarDescription<T> { Name = name, DefaultValue = defaultValue };
        }
    }
}
