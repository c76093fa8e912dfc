using System.Collections.Generic;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Extension adapter interface.
    /// </summary>
    public interface IExtensionAdapter
    {
        /// <summary>
        /// Extension ID.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Extension Name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Extension Description.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Extension usage flags.
        /// </summary>
        ExtensionTargets ExtensionUsage { get; }

        /// <summary>
        /// Gets a string used to visually identify the extension in the extensions list.
        /// </summary>
        /// <returns>Disaplay name string.</returns>
        string GetDisplayView();

        /// <summary>
        /// Gets the names of the source object attributes used by the extension.
        /// </summary>
        QcAttributeNameCollection GetUsedSourceAttributes();

        /// <summary>
        /// Gets the names of the target object attributes used by the extension.
        /// </summary>
        QcAttributeNameCollection GetUsedTargetAttributes();

        /// <summary>
        /// Gets the extension's custom UI pages.
        /// </summary>
        IList<QcExtensionPage> GetUIPages();

        /// <summary>
        /// For internal use.
        /// </summary>
        IQcExtensionServices ExtensionServices { get; set; }

        /// <summary>
        /// For internal use.
        /// </summary>
        void BeginProcessing();

        /// <summary>
        /// For internal use.
        /// </summary>
        void EndProcessing();

        /// <summary>
        /// For internal use.
        /// </summary>
        void ProcessRecord();

        /// <summary>
        /// For internal use.
        /// </summary>
        void SetConfiguration(ExtensionCommand extensionCommand);

        /// <summary>
        /// For internal use.
        /// </summary>
        void SetPipelineConfiguration(object inputObject);

        /// <summary>
        /// For internal use.
        /// </summary>
        ExtensionCommand GetConfiguration();
    }
}
