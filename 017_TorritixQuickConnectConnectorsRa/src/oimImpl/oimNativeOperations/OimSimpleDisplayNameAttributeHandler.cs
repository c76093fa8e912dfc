/*
 * Adds an object's display text to a fetched result under this handler's attribute name, using one
 * shared handler instance.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using VI.Base;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    public class OimSimpleDisplayNameAttributeHandler : AttributeHandler
    {
        private static OimSimpleDisplayNameAttributeHandler _instance;

        private OimSimpleDisplayNameAttributeHandler()
            : base("__oimDisplayName__")
        {
        }

        public static OimSimpleDisplayNameAttributeHandler Instance
        {
            // The instance is created on first access and reused afterwards.
            get { return _instance ?? (_instance = new OimSimpleDisplayNameAttributeHandler()); }
        }
        
        public override void HandlePostGet(QcAttributeNameCollection requestedAttributes, IValueProvider dbObj,
            OimSimpleObject result)
        {
            LogUtils.DebugLog(Log, "[OimSimpleDisplayNameAttributeHandler.HandlePostGet]: Begin...");

            // Does nothing unless the caller asked for this attribute and both dbObj and result
            // pass the base class checks.
            if (!IsAttributePresent(requestedAttributes))
                return;
            if (!IsParametersValid(dbObj, result))
                return;

            // Copies dbObj.Display into the result, keyed by the handler's Name.
            result[this.Name] = dbObj.Display;

            LogUtils.DebugLog(Log, "[OimSimpleDisplayNameAttributeHandler.HandlePostGet]: ...End");
        }
    }
}
