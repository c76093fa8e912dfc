using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies
{
    /// <summary>
    /// Renames the object to the new name, or, while that name is taken, to the next of the
    /// alternative names in their order.
    /// </summary>
    public class MoveObjectWithAlternativeNamesStrategy : IMoveObjectStrategy
    {
        private readonly IMoveObjectStrategy strategy;

        private readonly IList<string> alternativeNames;

        public MoveObjectWithAlternativeNamesStrategy(IMoveObjectStrategy strategy, IList<string> alternativeNames)
        {
            this.strategy = strategy;
            this.alternativeNames = alternativeNames;
        }

        public SystemEntry MoveObject(BindingInfo bindingInfo, SystemEntry targetObject, string newParentPath, string newName, QcAttributeNameCollection attributesToLoad)
        {
            ObjectAlreadyExistException lastError;

            try
            {
                return this.strategy.MoveObject(bindingInfo, targetObject, newParentPath, newName, attributesToLoad);
            }
            catch (ObjectAlreadyExistException ex)
            {
                lastError = ex;
            }

            foreach (string alternativeName in this.alternativeNames)
            {
                try
                {
                    return this.strategy.MoveObject(bindingInfo, targetObject, newParentPath, alternativeName, attributesToLoad);
                }
                catch (ObjectAlreadyExistException ex)
                {
                    lastError = ex;
                }
            }

            throw new CanNotFitObjectNameException(newName, lastError);
        }
    }
}
