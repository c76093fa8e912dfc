/*
 * Runs the shared move-or-rename logic and converts one specific COM error code into
 * ObjectAlreadyExistException, the same way the create strategy does; other failures are rethrown
 * as they are.
 */
using System.Runtime.InteropServices;

using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    class AdamMoveObjectStrategy : CommonMoveObjectStrategy
    {
        public override SystemEntry MoveObject(BindingInfo bindingInfo, SystemEntry targetObject, string newParentPath, string newName, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                return base.MoveObject(bindingInfo, targetObject, newParentPath, newName, attributesToLoad);
            }
            catch (COMException e)
            {
                // The exception reports newName, the name the entry was to receive, not its
                // current name.
                if (e.ErrorCode == -2147019886)
                    throw new ObjectAlreadyExistException(newName, e);

                throw;
            }
        }
    }
}
