/*
 * Hosts an editor supplied through IUpdateEditDialogFunctions inside a wizard-style navigation
 * page and turns Ok and Cancel into a bool passed to the caller's exit callback. The main
 * constructor calls SaveData before anything else is read from the content. It then sets the
 * header and shows either the content's own element or its data context rendered by a named
 * template. Ok validates, applies changes only when the content reports some, then passes true;
 * Cancel passes false without applying anything. The two other constructors chain to the main one,
 * then change the button caption or the presenter's bottom margin.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.UICommon
{
    public delegate void SaveOnExitHandler(bool saveOnExit);

    /// <summary>
    /// Contract the dialog drives: GetContent or GetTemplateName supply the view, IsDataReady gates
    /// the Ok command, and ValidateData, DataIsChanged and ApplyDataChange run when Ok is executed.
    /// </summary>
    public interface IUpdateEditDialogFunctions
    {
        string GetHeaderText();
        string GetTitleText();
        DependencyObject GetContent();
        string GetTemplateName();
        object GetDataContext();
        void SaveData();
        bool DataIsChanged(); //Check if data is changed
        bool IsDataReady();
        void ApplyDataChange();
        bool ValidateData();
    }

    /// <summary>
    /// Interaction logic for UpdateEditDialog.xaml
    /// </summary>
    public partial class UpdateEditDialog : NavigationPage
    {
        /// <summary>
        /// Holds one caption per button type and is filled by the static constructor;
        /// SaveButtonText indexes it, so an enum value without an entry would make the lookup
        /// throw.
        /// </summary>
        private static Dictionary<SaveButtonTypes, string> SaveButtonTexts = new Dictionary<SaveButtonTypes, string>();
        public enum SaveButtonTypes
        {
            OkButton,
            SaveButton
        }

        private NLog.Logger _log = LogManager.GetCurrentClassLogger();
        private IUpdateEditDialogFunctions _contentClass;
        /// <summary>
        /// Defaults to SaveButton, so the caption is "Save and Continue" unless the constructor
        /// that takes a SaveButtonTypes changes it.
        /// </summary>
        private SaveButtonTypes _saveButtonType = SaveButtonTypes.SaveButton;
        /// <summary>
        /// Receives true after a successful Ok and false on Cancel; when null, both commands skip
        /// the callback.
        /// </summary>
        private Action<bool> _saveOnExitAction;

        static UpdateEditDialog()
        {
            SaveButtonTexts.Add(SaveButtonTypes.SaveButton, "Save and Continue");
            SaveButtonTexts.Add(SaveButtonTypes.OkButton, "Ok");
        }
        public override bool IsWizard
        {
            get
            {
                return true;
            }
        }
        private ICommand _okCommand;

        /// <summary>
        /// Created once, on first read; its can-execute delegate asks the content whether its data
        /// is ready.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new DelegateCommand<object>((o) => OkCommandExecute(), (o) => OkCommandCanExecute());
                }
                return _okCommand;
            }
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new DelegateCommand<object>((o) => CancelCommandExecute());
                }
                return _cancelCommand;
            }
        }

        public string SaveButtonText
        {
            get
            {
                return SaveButtonTexts[_saveButtonType];
            }

        }

        /// <summary>
        /// When ValidateData returns false nothing else happens, and the callback is not called.
        /// </summary>
        private void OkCommandExecute()
        {
            if (_contentClass.ValidateData())
            {
                // ApplyDataChange is skipped when nothing changed, but the callback still receives
                // true.
                if (_contentClass.DataIsChanged())
                {
                    _contentClass.ApplyDataChange();
                }

                if (_saveOnExitAction != null)
                    _saveOnExitAction(true);

            }
        }

        private void CancelCommandExecute()
        {
            if (_saveOnExitAction != null)
                _saveOnExitAction(false);
        }

        private bool OkCommandCanExecute()
        {
            // A null content class counts as ready; otherwise IsDataReady decides whether Ok is
            // enabled.
            if (_contentClass == null || _contentClass.IsDataReady())
            {

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The chained constructor has already built the content, so the button type is set
        /// afterwards and Notify is called to refresh anything bound to SaveButtonText.
        /// </summary>
        public UpdateEditDialog(IUpdateEditDialogFunctions contentClass, SaveButtonTypes saveButtonType, Action<bool> saveOnExitAction)
            : this(contentClass, saveOnExitAction)
        {
            _saveButtonType = saveButtonType;

            Notify("SaveButtonText");
        }

        public UpdateEditDialog(IUpdateEditDialogFunctions contentClass, double bottomMargin, Action<bool> saveOnExitAction)
            : this(contentClass, saveOnExitAction)
        {
            //Modify Margin here
            Thickness t = contentPres.Margin;
            t.Bottom = bottomMargin;
            contentPres.Margin = t;

        }

        public UpdateEditDialog(IUpdateEditDialogFunctions contentClass, Action<bool> saveOnExitAction)
        {
            // InitializeComponent must run first because it creates contentPres, which the steps
            // below use.
            InitializeComponent();
            _saveOnExitAction = saveOnExitAction;
            _contentClass = contentClass;
            _contentClass.SaveData();
            Header = _contentClass.GetHeaderText();

            contentPres.DataContext = _contentClass.GetDataContext();
            DependencyObject dp = _contentClass.GetContent();

            // A non-null element from GetContent takes priority; otherwise the data context is
            // shown through the DataTemplate named by GetTemplateName, and the template is null if
            // no such resource is found.
            if (dp != null)
            {
                contentPres.Content = dp;
            }
            else
            {

                contentPres.ContentTemplate = TryFindResource(_contentClass.GetTemplateName()) as DataTemplate;
                contentPres.Content = _contentClass.GetDataContext();
            }

        }

        private void CanExecuteAcceptChanges(object sender, CanExecuteRoutedEventArgs e)
        {
            // This command is enabled only while the content reports changes.
            e.CanExecute = _contentClass.DataIsChanged();
        }

        private void ExecutedAcceptChanges(object sender, ExecutedRoutedEventArgs e)
        {
            // Applies changes after validation without checking DataIsChanged and without calling
            // the exit callback.
            if (_contentClass.ValidateData())
            {
                _contentClass.ApplyDataChange();
            }
        }
    }

}
