/*
 * Backs the first page of a wizard that adds or edits a connection extension handler. It lists the
 * extensions available for the connection handler target, tracks which one is chosen and decides
 * which page comes next. Each extension's adapter is created on first selection and cached in
 * Extensions. That adapter supplies both the follow-on wizard pages and the final configuration.
 * In edit mode the constructor preloads the handler's settings and an adapter configured from its
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard.ViewModels
{
    public class Page1_ChooseExtensionViewModel : UI.UICommon.MVVMCommon.ViewModelBase
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();
        private WizardPage _nextPage = _defaultNextPage;
        /// <summary>
        /// Maps each available extension to its adapter. Values start as null and are filled on
        /// first selection, so a null value means no adapter has been created yet.
        /// </summary>
        private Dictionary<ExtensionInfo, IExtensionAdapter> _extensions;

        public Dictionary<ExtensionInfo, IExtensionAdapter> Extensions
        {
            get
            {
                // Built once, on first read. The constructor reads Extensions before setting any
                // selection, and UpdateExtensionUICache depends on that because it indexes the
                // field directly.
                if (_extensions == null)
                {
                    _extensions = LocalConfiguration.ExtensionsManager.GetExtensionInfos(ExtensionTargets.ConnectionHandler).
                                                ToDictionary<ExtensionInfo, ExtensionInfo, IExtensionAdapter>(w => w, w => null);
                }
                return _extensions;
            }
        }

        /// <summary>
        /// Fallback page used when the chosen extension supplies no pages. Static fields are
        /// initialized before any instance exists, so _nextPage can start from it.
        /// </summary>
        private static WizardPage _defaultNextPage = new WizardPage() { Content = "Click Finish to close wizard" };

        public WizardPage NextPage
        {
            get { return _nextPage; }
            set
            {
                _nextPage = value;
                Notify("NextPage");
            }
        }

        public bool IsNextPageEnabled
        {
            get
            {
                return _selectedExtension != null;
            }
        }

        private ExtensionInfo _selectedExtension;
        public ExtensionInfo SelectedExtension
        {
            get { return _selectedExtension; }
            set
            { 
                _selectedExtension = value;
                Notify("IsNextPageEnabled");
                UpdateExtensionUICache();
            }
        }

        public ExtensionCommand SelectedConnectionExtensionCommand
        {
            get
            {
                // Reads the configuration from the cached adapter, which exists once an extension
                // has been selected because selecting it creates the adapter.
                return _selectedExtension == null ? null : _extensions[_selectedExtension].GetConfiguration();
            }
        }

        private HandlingMethods _selectedHandlingMethod;
        public HandlingMethods SelectedHandlingMethod
        {
            get { return _selectedHandlingMethod; }
            set { _selectedHandlingMethod = value; }
        }

        private HandlingMethodsSeq _selectedHandlingMethodSeq;
        public HandlingMethodsSeq SelectedHandlingMethodSeq
        {
            get { return _selectedHandlingMethodSeq; }
            set { _selectedHandlingMethodSeq = value; }
        }

        private string _handlerName;
        public string HandlerName
        {
            get { return _handlerName; }
            set { _handlerName = value; }
        }

        private bool _isEdit;
        public bool IsEdit
        {
            get { return _isEdit; }
        }

        private bool _toHideExtensionSelection;
        public bool ToHideExtensionSelection
        {
            get { return _toHideExtensionSelection; }
        }

        public Page1_ChooseExtensionViewModel(ConnectionExtensionHandler handler)
        {
            _isEdit = handler != null;
            if (_isEdit)
            {
                _handlerName = handler.Name;
                _selectedHandlingMethod = handler.HandlingMethod;
                _selectedHandlingMethodSeq = handler.HandlingMethodSeq;
                // The handler's command id must match one of the listed extensions; otherwise
                // construction fails with an ApplicationException.
                var ext = Extensions.Keys.FirstOrDefault(ext1 => ext1.Id.Equals(handler.ExtensionCommand.Id));
                if (ext != null)
                {                    
                    var extension = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(ext.Id);
                    extension.SetConfiguration(handler.ExtensionCommand);
                    // The configured adapter is stored before SelectedExtension is set, so
                    // UpdateExtensionUICache finds a non-null entry and keeps it instead of
                    // creating a fresh, unconfigured one.
                    Extensions[ext] = extension;
                    SelectedExtension = ext;
                    _toHideExtensionSelection = true;
                }
                else
                {
                    throw new ApplicationException("Couldn't find extension with Id = " + handler.ExtensionCommand.Id);
                }
            }
            else
            {
                // With exactly one extension there is nothing to choose, so it is selected and the
                // chooser is hidden. With zero or several, the user picks.
                if (Extensions.Count == 1)
                {
                    SelectedExtension = Extensions.First().Key;
                    _toHideExtensionSelection = true;
                }
            }           
        }

        public override bool Validate()
        {
            if (!_isEdit)
            {
                // Only new handlers get a generated name. For an extension named "Audit" whose
                // method prints as "Connect" and whose sequence prints as "Before", the result is
                // "Audit on Connect (before)". Edited handlers keep their name.
                HandlerName = string.Format("{0} on {1} ({2})", _selectedExtension.Name, _selectedHandlingMethod, _selectedHandlingMethodSeq.ToString().ToLower());
            }
            return true;
        }

        private void UpdateExtensionUICache()
        {
            if (_extensions[_selectedExtension] == null)
            {
                var extension = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(_selectedExtension.Id);
                _extensions[_selectedExtension] = extension;
            }

            var pages = _extensions[_selectedExtension].GetUIPages();

            if (pages == null || pages.Count == 0)
            {
                NextPage = _defaultNextPage;
            }
            else
            {
                // Cast throws InvalidCastException if any page is not a SimpleDialogPage. Only the
                // first converted page becomes NextPage.
                var vmPages = WizardPageFactory.CreatePages(pages.Cast<UnifiedConnectorModel.UI.SimpleDialogPage>());
                NextPage = vmPages[0];
            }
        }
    }
}
