namespace Torritix.QuickConnect.ServiceModel.Internal
{
    ///<summary>
    /// Anchor handling strategy
    ///</summary>
    public enum AnchorStrategy
    {
        ///<summary>
        /// Error
        ///</summary>
        Error,
        ///<summary>
        /// Merge
        ///</summary>
        Merge,
        ///<summary>
        /// Last
        ///</summary>
        Last
    }
}
