/*
 * Wraps the shared object-creation path so that one specific COM error code raised while creating
 * an entry surfaces as ObjectAlreadyExistException carrying the requested name, while every other
 * error passes through unchanged.
 */
using System.Runtime.InteropServices;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies;
using Torritix.QuickConnect.Connectors.AdConnectorBase;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    class AdamCommonObjectCreationStrategy : CommonObjectCreationStrategy
    {
        public override SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                return base.CreateObject(bindingInfo, objectType, parentPath, name, attributes, namingAttribute, attributesToLoad);
            }
            catch (COMException e)
            {
                if (e.ErrorCode == -2147019886)
                    throw new ObjectAlreadyExistException(name, e);

                // A bare throw keeps the original COM exception and its stack trace for all other
                // error codes.
                throw;
            }
        }
    }
}
