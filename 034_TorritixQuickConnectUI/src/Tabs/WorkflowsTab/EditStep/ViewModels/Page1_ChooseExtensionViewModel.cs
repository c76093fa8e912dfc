/*
 * Backs the first page of the add or edit step handler wizard: it lists the extensions registered
 * for workflow step handlers, tracks the chosen one, and decides which wizard page comes next. The
 * extension list is loaded lazily into a dictionary whose values start as null and get an adapter
 * the first time that extension is selected. That adapter then supplies both the follow-on pages
 * and the configured command. The constructor either restores an existing handler's values or
 * auto-selects a lone extension, and either way hides the selection list; Validate derives a name
 * only for new handlers.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using Torritix.QuickConnect.UI.UICommon.Wizard;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using NLog;

    public class Page1_ChooseExtensionViewModel : ViewModelBase
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keys are the available extensions; a null value means no adapter has been created yet
        /// for that extension.
        /// </summary>
        private Dictionary<ExtensionInfo, IExtensionAdapter> _extensions;        
        private WizardPage _nextPage = _defaultNextPage;

        /// <summary>
        /// One static page object shared by every instance, used whenever the selected extension
        /// offers no UI pages of its own.
        /// </summary>
        private static WizardPage _defaultNextPage = new WizardPage
        {
            Content = "Click Finish to close wizard"
        };
        
        private ExtensionInfo _selectedExtension;
        private HandlingMethodsSeq _selectedHandlingMethodSeq = HandlingMethodsSeq.Pre;
        private string _handlerName;        
        private bool _isEdit;

        // if there is no need to display/choose extension, use this flag as indicator that we use default value
        private bool _toHideExtensionSelection;        

        public Dictionary<ExtensionInfo, IExtensionAdapter> Extensions
        {
            get
            {
                if (_extensions == null)
                {
                    // Filled on first access, which can happen inside the constructor;
                    // ToDictionary throws if the same ExtensionInfo appears twice.
                    _extensions = LocalConfiguration.ExtensionsManager
                        .GetExtensionInfos(ExtensionTargets.WorkflowStepHandler)
                        .ToDictionary(w => w, w => (IExtensionAdapter) null);
                }

                return _extensions;
            }
        }

        public WizardPage NextPage
        {
            get { return _nextPage; }
            set
            {
                _nextPage = value;
                Notify("NextPage");
            }
        }

        public string PageDescription
        {
            get
            {
                return _toHideExtensionSelection ? "Specify criteria for running your PowerShell script" : "Specify criteria for activating your plugin";
            }
        }

        // Enabled if a plugin is selected
        public bool IsNextPageEnabled
        {
            get { return _selectedExtension != null; }
        }

        public ExtensionInfo SelectedExtension
        {
            get { return _selectedExtension; }
            set
            {
                _selectedExtension = value;
                Notify("IsNextPageEnabled");
                // Creates the adapter on first selection and recomputes NextPage; the value must
                // be non-null because it is used as a dictionary key there.
                UpdateExtensionUICache();
            }
        }

        public ExtensionCommand SelectedExtensionCommand
        {
            // Reads the command from the cached adapter, so it reflects whatever the extension's
            // pages configured.
            get { return _selectedExtension == null ? null : Extensions[_selectedExtension].GetConfiguration(); }
        }

        public HandlingMethodsSeq SelectedHandlingMethodSeq
        {
            get { return _selectedHandlingMethodSeq; }
            set { _selectedHandlingMethodSeq = value; }
        }

        public string HandlerName
        {
            get { return _handlerName; }
            set { _handlerName = value; }
        }

        public bool IsEdit
        {
            get { return _isEdit; }
        }

        public bool ToHideExtensionSelection
        {
            get { return _toHideExtensionSelection; }
        }

        public Page1_ChooseExtensionViewModel(WorkflowStepExtensionHandler handler)
        {
            // A null handler means a new handler is being added.
            _isEdit = handler != null;

            if (_isEdit)
            {
                _handlerName = handler.Name;
                _selectedHandlingMethodSeq = handler.HandlingMethodSeq; 

                // Matching is by extension Id, so a handler whose extension is no longer available
                // leaves this null, nothing gets selected and the list stays visible.
                ExtensionInfo extensionInfoForEdit = Extensions.Keys.FirstOrDefault(ext => ext.Id.Equals(handler.ExtensionCommand.Id));

                //Load Existing values
                if (extensionInfoForEdit != null)
                {
                    // The adapter is created, primed with the saved command and stored before
                    // SelectedExtension is set, so UpdateExtensionUICache finds it and reuses it
                    // instead of creating an unconfigured one.
                    IExtensionAdapter extAdapter = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(extensionInfoForEdit.Id);
                    extAdapter.SetConfiguration(handler.ExtensionCommand);
                    Extensions[extensionInfoForEdit] = extAdapter;
                    SelectedExtension = extensionInfoForEdit;

                    _toHideExtensionSelection = true;
                }
            }
            else
            {
                // Exactly one available extension is auto-selected; with zero or several, the user
                // must choose.
                if (Extensions.Count == 1)
                {
                    SelectedExtension = Extensions.First().Key;
                    _toHideExtensionSelection = true;
                }
                
            }
        }

        public override bool Validate()
        {
            // In edit mode the name loaded from the existing handler is kept.
            if (!_isEdit)
            {
                // Maps the sequence to a label, e.g. extension "Logger" with Post gives the name
                // "Logger (post)".
                var s = _selectedHandlingMethodSeq == HandlingMethodsSeq.Pre
                            ? "pre"
                            : _selectedHandlingMethodSeq == HandlingMethodsSeq.Post
                                  ? "post"
                                  : "unknown";
                HandlerName = string.Format(
                    "{0} ({1})", _selectedExtension.Name, s);
            }

            return true;
        }
        
        private void UpdateExtensionUICache()
        {
            if (_extensions[_selectedExtension] == null)
            {
                var extAdapter = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(_selectedExtension.Id);
                _extensions[_selectedExtension] = extAdapter;
            }

            var extensionPages = _extensions[_selectedExtension].GetUIPages();

            // With no extension pages, the default page follows, so the wizard can finish after
            // this page.
            if (extensionPages == null || extensionPages.Count == 0)
            {                
                NextPage = _defaultNextPage;
                return;
            }

            // The cast requires every returned page to be a SimpleDialogPage; only the first
            // created page is assigned as the next page.
            var pages = WizardPageFactory.CreatePages(extensionPages.Cast<SimpleDialogPage>());
            NextPage = pages[0];
        }
    }
}
