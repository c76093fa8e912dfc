/*
 * Defines the base for the data shown for one side of a sync: every subclass must supply an icon,
 * while connection, connector, schema classes and connector config return null unless a subclass
 * overrides them. The attribute lookup depends only on the connector, so it yields nothing for
 * subclasses that leave the connector null.
 */
using Torritix.QuickConnect.ServiceModel;
using System.Windows.Media;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.DataContexts
{
    public abstract class ConnectionData : ISchemaProvider
    {
        public abstract ImageSource ConnectorIcon { get; }

        public virtual Connection Connection
        {
            get { return null; }
        }

        public virtual IQcConnector Connector
        {
            get { return null; }
        }

        public virtual ClassSchemaCollection ConnectorSchemaClasses
        {
            get
            {
                return null;
            }
        }

        public virtual QcConnectorInfo ConnectorConfig
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null without any call when there is no connector or the object type is empty.
        /// Otherwise the connector fetch runs inside LongOperation.Process with a new
        /// SplashControl, and the lambda writes into the local that is returned once Process comes
        /// back.
        /// </summary>
        public AttributeSchemaCollection GetAttributes(string objectType)
        {
            AttributeSchemaCollection retVal = null;

            if (Connector != null && !string.IsNullOrEmpty(objectType))
            {
                LongOperation.Process(()=>
                {
                    retVal = Connector.GetAttributesCollection(objectType);
                }, new SplashControl());
            }

            return retVal;
        }
    }
}
