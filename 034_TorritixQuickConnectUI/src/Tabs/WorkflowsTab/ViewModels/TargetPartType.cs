namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels {
    /// <summary>
    /// An enumeration of the possible types of a synchronization 
    /// workflow target part.
    /// </summary>
    public enum TargetPartType {
        /// <summary>
        /// A part that specifies syncing <see cref="DbObject"/> fields
        /// or object attributes.
        /// </summary>
        DirectSync,

        /// <summary>
        /// A part that specifies syncing dislay name system
        /// attributes of referenced objects.
        /// </summary>
        ReferencedObject,

        /// <summary>
        /// A part that specifies syncing to a target parent object.
        /// </summary>
        ParentObject
    }
}
