using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies
{
    /// <summary>
    /// Creates the object under its name, or, while that name is taken, under the next of the
    /// alternative names in their order.
    /// </summary>
    public class ObjectCreationWithAlternativeNamesStrategy : IObjectCreationStrategy
    {
        private readonly IObjectCreationStrategy strategy;

        private readonly IList<string> alternativeNames;

        public ObjectCreationWithAlternativeNamesStrategy(IObjectCreationStrategy strategy, IList<string> alternativeNames)
        {
            this.strategy = strategy;
            this.alternativeNames = alternativeNames;
        }

        public SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            ObjectAlreadyExistException lastError;

            try
            {
                return this.strategy.CreateObject(bindingInfo, objectType, parentPath, name, attributes, namingAttribute, attributesToLoad);
            }
            catch (ObjectAlreadyExistException ex)
            {
                lastError = ex;
            }

            foreach (string alternativeName in this.alternativeNames)
            {
                try
                {
                    return this.strategy.CreateObject(bindingInfo, objectType, parentPath, alternativeName, attributes, namingAttribute, attributesToLoad);
                }
                catch (ObjectAlreadyExistException ex)
                {
                    lastError = ex;
                }
            }

            throw new CanNotFitObjectNameException(name, lastError);
        }
    }
}
