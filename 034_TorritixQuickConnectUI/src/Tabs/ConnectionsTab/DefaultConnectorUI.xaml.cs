/*
 * Shows a connector's connection parameters as editable rows and copies the edits back into
 * ConnectionParameters. LoadData builds one UIParameter per parameter definition in the
 * connector's configuration, prefilled from stored values. The text and password handlers write
 * each edit at once, and hiding the page writes every row. Validate checks required rows, writes
 * them and calls Connect. After a successful Validate, _shouldUpdateParameters blocks further
 * writes until the page is shown again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for DefaultConnectorUI
    /// </summary>
    public partial class DefaultConnectorUI : ConnectorPage
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters",
                                        typeof(ObservableCollection<UIParameter>),
                                        typeof(DefaultConnectorUI),
                                        new PropertyMetadata(new ObservableCollection<UIParameter>()));

        public ObservableCollection<UIParameter> Parameters
        {
            get { return (ObservableCollection<UIParameter>)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        /// <summary>
        /// While false, FillConnectionInfo leaves ConnectionParameters unchanged; Validate sets it
        /// after success and the visibility handler resets it when the page is shown.
        /// </summary>
        private bool _shouldUpdateParameters = true;

        public DefaultConnectorUI()
        {
            // Gives each page its own collection; otherwise every page would add rows to the
            // single collection registered as the default value.
            Parameters = new ObservableCollection<UIParameter>();
            InitializeComponent();
            // When the page is hidden, every row is written; this does nothing if a successful
            // Validate has turned updates off.
            IsVisibleChanged += (sender, e) =>
                                    {
                                        // refresh connection parameter binding
                                        if (IsVisible)
                                        {
                                            _shouldUpdateParameters = true;
                                        }
                                        else
                                        {
                                            FillConnectionInfo();
                                        }
                                    };
        }

        /// <summary>
        /// Shows one warning at the first required row whose value is null or empty and returns
        /// false; an empty Parameters list passes.
        /// </summary>
        private bool TestEmptyParams()
        {
            bool emptyParamsExist = false;
            foreach (var param in Parameters)
            {
                if (param.Required && string.IsNullOrEmpty(param.Value))
                {
                    QCMessageBox.Show(string.Empty, "One or more required parameters is not filled", InformationWindowType.Warning);
                    emptyParamsExist = true;
                    break;
                }
            }
            return (!emptyParamsExist);
        }
        
        private void InitializeConnectionParameters()
        {
            Parameters.Clear();

            // get info from the config
            var connectorInfo = LocalConfiguration.GetConnector((ConnectorProxy as IQcConnector).ConnectorId);
            foreach (var definition in connectorInfo.ConnectionParameterDefinitions)
            {
                var param = new UIParameter(definition.Name,
                                            definition.DefaultValue,
                                            definition.Description,
                                            definition.Required,
                                            definition.IsEncrypted);

                // update with existing credentials
                if (ConnectionParameters.Contains(definition.Name) &&
                    !string.IsNullOrEmpty(ConnectionParameters[definition.Name].Value) &&
                    !param.IsEncrypted)
                {
                    param.Value = ConnectionParameters[definition.Name].Value;
                }
                Parameters.Add(param);
            }
        }

        public override void LoadData()
        {
            // load connection parameters
            InitializeConnectionParameters();
            base.LoadData();
        }

        /// <summary>
        /// PasswordChanged event. 
        /// An event in the style to support two way binding from View to ViewModel
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="args">Event arguments</param>
        private void OnPasswordChanged(object sender, RoutedEventArgs args)
        {
            // The sender must be a PasswordBox whose DataContext is a UIParameter; otherwise the
            // dereference throws a NullReferenceException.
            var passwordBox = sender as PasswordBox;
            var param = passwordBox.DataContext as UIParameter;
            param.Value = passwordBox.Password;
            FillConnectionInfo(param);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            var textBox = sender as TextBox;
            var param = textBox.DataContext as UIParameter;
            param.Value = textBox.Text;
            FillConnectionInfo(param);
        }

        /// <summary>
        /// Fails without connecting if a required row is empty. A CommunicationException from
        /// Connect reaches the caller, and any other exception is shown in a message box and gives
        /// false.
        /// </summary>
        public override bool Validate()
        {
            bool result = TestEmptyParams();
            if (result)
            {
                // Writes every row before connecting, so Connect receives the values currently
                // shown.
                FillConnectionInfo();
                try
                {
                    ConnectorProxy.Connect(ConnectionParameters);
                }
                catch (CommunicationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    QCMessageBox.Show(ex.Message, "Connection failed");
                    result = false;
                }
            }
            // Once validation has succeeded, further edits stop changing ConnectionParameters until the
            // page is shown again.
            if (result)
            {
                _shouldUpdateParameters = false;
            }
            return result;
        }

        private void FillConnectionInfo()
        {
            foreach (UIParameter param in Parameters)
            {
                FillConnectionInfo(param);
            }
        }

        /// <summary>
        /// Updates the entry with the row's name or adds a new one. An encrypted row whose value is
        /// the empty string is skipped. For example, a stored password stays unchanged while its
        /// box is left blank.
        /// </summary>
        private void FillConnectionInfo(UIParameter param)
        {
            if (!_shouldUpdateParameters) return;

            if (ConnectionParameters.Contains(param.Name))
            {
                if (!param.IsEncrypted || (param.Value != string.Empty))
                {
                    ConnectionParameters[param.Name].Value = param.Value;
                }
            }
            else
            {
                if (!param.IsEncrypted || (param.Value != string.Empty))
                {
                    ConnectionParameters.Add(param.Name, param.Value, param.IsEncrypted);
                }
            }
        }

        /// <summary>
        /// Uses the same required check and write as Validate, but runs TestConnectionCommand with
        /// the button as target instead of connecting, and leaves _shouldUpdateParameters
        /// unchanged.
        /// </summary>
        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            if (TestEmptyParams())
            {
                FillConnectionInfo();
                TestConnectionCommand.Execute(null, btnTestConnection);
            }
        }
    }

    /// <summary>
    /// Parameter that is shown in the listbox
    /// </summary>
    public class UIParameter
    {
        /// <summary>
        /// Holds one editable row. In this code only Value changes after construction, set by the
        /// text and password handlers.
        /// </summary>
        public UIParameter(string name, string value, string description, bool required, bool encrypted)
        {
            Name = name;
            Value = value;
            Description = description;
            Required = required;
            IsEncrypted = encrypted;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public string Description { get; set; }

        public bool IsEncrypted { get; set; }

        public bool Required { get; set; }
    }
}
