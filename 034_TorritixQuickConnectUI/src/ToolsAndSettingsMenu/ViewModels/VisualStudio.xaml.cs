using System.Linq;

namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels
{
    /// <summary>
    /// Implements ViewModel functionality of the service port selection dialog
    /// </summary>
    class ServicePortSelectionDialogViewModel : Torritix.QuickConnect.UI.UICommon.MVVMCommon.ViewModelBase
    {
        /// <summary>
        /// Null until a port has been read or entered; an empty ServicePortString also sets it to
        /// null.
        /// </summary>
        public int? ServicePort
        {
            get { return _servicePort; }
        }

        /// <summary>
        /// Service port represented as a string
        /// </summary>
        public string ServicePortString
        {
            get
            {
                // A null port yields an empty string, so the text box shows blank instead of a
                // number.
                return _servicePort.ToString();
            }
            set
            {
                // An invalid string never reaches _servicePort, so the field keeps the last valid
                // port while the error message stays shown.
                if (CheckValidationState(SERVICE_PORT_STRING, value))
                {
                    _servicePort = GetPortFromString(value);
                    Notify(SERVICE_PORT_STRING);
                }
            }
        }

        public ServicePortSelectionDialogViewModel(Torritix.QuickConnect.ServiceModel.Internal.IQcServiceHostConfiguration localClient, bool needRestart = false)
        {
            _localClient = localClient;
            _needRestart = needRestart;

            // The dialog starts from the port the host is bound to now, so Validate sees no change
            // until the user edits it.
            _servicePort = localClient.GetNetTcpBindingPort();
        }

        /// <summary>
        /// Do CheckValidationState for the service port
        /// </summary>
        /// <param name="propertyName">The name of property being checked</param>
        /// <param name="proposedValue">The proposed value for current property</param>
        /// <returns>True if validation rule was successfully implemented</returns>
        /// <remarks>
        /// 1. For service port property
        ///     True value means that the porperty accepts the specified value
        ///     That value is limited to positive integer not more then 65535
        /// </remarks>
        protected override bool CheckValidationState(string propertyName, string proposedValue)
        {
            // Any property other than the port passes with no check and has its error cleared.
            bool result = true;
            UICommon.MVVMCommon.ValidationErrorMessage errorMessage = null;
            if (propertyName == SERVICE_PORT_STRING)
            {
                // TCP Port number must be greater then 0 and less then 65536
                UICommon.RegexValidationRule rule = new UICommon.RegexValidationRule(UICommon.RegexValidationRule.POSITIVE_NUMBER_RULE_EMPTY);

                // The regex check alone allows an empty string; the range check below still treats
                // empty as valid.
                result = rule.Validate(proposedValue, System.Globalization.CultureInfo.CurrentUICulture).IsValid;

                if (result)
                {
                    int? newPort = GetPortFromString(proposedValue);
                    // Empty text gives null and counts as valid; otherwise 1 to 65535 passes, so
                    // "0" and "65536" fail.
                    result = newPort == null || (newPort > 0 && newPort < 0x10000);
                }

                if (!result)
                {
                    errorMessage = new UICommon.MVVMCommon.ValidationErrorMessage("You have specified an invalid port number",
                                                        "Specify a number between 1 and 65535.");
                    SetError(propertyName, errorMessage);
                }
            }

            // Clears an earlier error once a later value passes, so a stale message does not stay
            // on the field.
            if (result)
            {
                // remove any error on this property
                SetError(propertyName, null); 
            }
                                            
            return result;
        }

        /// <summary>
        /// Validate overridden to apply the selected port to the service host
        /// </summary>
        /// <returns></returns>
        public override bool Validate()
        {
            // Nothing is applied unless the base validation passes; otherwise the dialog stays
            // open.
            if (base.Validate())
            {
                Torritix.QuickConnect.ServiceModel.Internal.ServiceHostOpeningStatus status = null;

                // New port set check if service host is running on the new port
                int? current = _localClient.GetNetTcpBindingPort();
                // The host is rebound only when the port differs; an unchanged port just queries
                // the current host status.
                if (current != _servicePort)
                {
                    // Trying to move this operation to separate thread
                    LongOperation.ParamlessDelegate startChangePort =
                        () =>
                        {
                            status = _localClient.ChangeNetTcpBindingPort(_servicePort);
                        };

                    // The change runs under a splash control, and status is read right after
                    // Process returns, so the call has to finish before that point.
                    LongOperation.Process(startChangePort, new UI.SplashControl());
                }
                else
                {
                    status = _localClient.GetServiceHostStatus();
                }

                // When a restart is pending the result of the change is not shown and the dialog
                // closes anyway.
                if (_needRestart)
                {
                    return true;
                }

                // Only Success returns true; a port in use or any other failure shows a message
                // and keeps the dialog open.
                switch (status.Result)
                {
                    case Torritix.QuickConnect.ServiceModel.Internal.ServiceHostOpeningResult.Success:
                        Torritix.QuickConnect.UnifiedConnectorModel.UI.QCMessageBox.Show("Quick Connect Sync Engine is now connected to Quick Connect Service on the port you have specified.",
                                    "Connection succeeded",
                                    Torritix.QuickConnect.UnifiedConnectorModel.UI.InformationWindowType.Information);
                        return true;

                    case Torritix.QuickConnect.ServiceModel.Internal.ServiceHostOpeningResult.AddressAlreadyInUse:
                        string inuse = string.Format("The port you have specified is currently in use. Specify an available TCP port.\r\n\nDetails: {0}",
                            status.ErrorDetails);
                        Torritix.QuickConnect.UnifiedConnectorModel.UI.QCMessageBox.Show(inuse,
                                    "Cannot connect on the specified TCP port");
                        break;

                    // All other cases
                    default:
                        string text = string.Format("Specify an available TCP port.\r\n\nDetails: {0}",
                            status.ErrorDetails);
                        Torritix.QuickConnect.UnifiedConnectorModel.UI.QCMessageBox.Show(text,
                                    "Cannot connect on the specified TCP port");
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Return port value from the string
        /// </summary>
        /// <param name="portString">The port string</param>
        /// <returns>null if string is empty or contains an integer number</returns>
        private int? GetPortFromString(string portString)
        {
            // Empty input means "no port" (null) and is not treated as an error.
            if (string.IsNullOrEmpty(portString))
            {
                return null;
            }

            int result;
            // A string that will not parse gives 0, which the range check rejects, so the field
            // still shows an error.
            if (!int.TryParse(portString, out result))
            {
                // Actually must not hit here
                // Should return invalid value for generating error state for current string value
                return 0;
            }
            return result;
        }

        private const string SERVICE_PORT_STRING = "ServicePortString";

        Torritix.QuickConnect.ServiceModel.Internal.IQcServiceHostConfiguration _localClient;
        int? _servicePort = null;

        private bool _needRestart;
    }
}
