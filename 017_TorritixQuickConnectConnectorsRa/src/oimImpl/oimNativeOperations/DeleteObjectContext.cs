namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    /// <summary>
    /// Adds no state of its own; target and fullSync pass straight to ObjectOperationContext.
    /// </summary>
    public class DeleteObjectContext : ObjectOperationContext
    {
        /// <summary>
        ///  delete object by id.
        /// </summary>
        /// <param name="target">Target object id</param>
        /// <param name="fullSync">Whether the operation is part of a full synchronization</param>
        public DeleteObjectContext(OimObjectId target, bool fullSync) : base(target, fullSync)
        {

        }
    }
}
