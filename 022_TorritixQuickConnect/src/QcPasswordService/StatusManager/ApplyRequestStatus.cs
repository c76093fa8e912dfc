using System.Linq;
using Torritix.QuickConnect.QcPasswordService.RequestAppliers;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
    /// <summary>
    /// Status of one applied entry. The copy constructor shares the entry and context references
    /// instead of copying those objects.
    /// </summary>
    internal class ApplyRequestStatus : Status
    {
        /// <summary>
        /// PassswordOperationEntyr for which the ApplyRequestStatus is created
        /// Never null.
        /// </summary>
        public PasswordOperationEntry PasswordOperationEntry { get; private set; }   // PasswordOperattionEntry for which changes are applied

        /// <summary>
        /// Context for given rule
        /// Can be null
        /// </summary>
        public RequestApplierContext Context { get; private set; }

        /// <summary>
        /// Initialice new instance.
        /// </summary>
        public ApplyRequestStatus(PasswordOperationEntry passwordOperationEntry, RequestApplierContext context)
        {
            PasswordOperationEntry = passwordOperationEntry;
            Context = context;
        }

        /// <summary>
        /// Initialice new instance.
        /// </summary>
        /// <param name="errorMessage">Error message if the changed was not applied</param>
        public ApplyRequestStatus(PasswordOperationEntry passwordOperationEntry, RequestApplierContext context, string errorMessage)
            : this(passwordOperationEntry, context)
        {
            // Sets the inherited ErrorMessage. The other constructor leaves it null.
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Used by Clone so that the copy keeps this runtime type.
        /// </summary>
        public ApplyRequestStatus(ApplyRequestStatus from)
            : base(from)
        {
            PasswordOperationEntry = from.PasswordOperationEntry;
            Context = from.Context;
        }

        public override Status Clone()
        {
            return new ApplyRequestStatus(this);
        }
    }
}
