/*
 * Collects what is needed to export a database configuration to a code file. The configuration and
 * execution database names, the data source and the encryption key arrive through the constructor,
 * while the file name and optional password come from the page. The save-file command is enabled
 * only when there is something to export, and it fills CodeFileName. IsValid checks the page
 * input, and SaveCodeFile packs everything into a CodeFile and writes it through DbWizardUtils.
 */
using System;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

using System.Windows.Forms;

namespace Torritix.QuickConnect.UI.ViewModels
{
    internal class ExportConfigPageViewModel : Notifier
    {
        private string _configurationDb;
        private string _executionDb;
        private string _dataSource;
        private string _encryptionKey;

        public ExportConfigPageViewModel(string configurationDb, string executionDb, string dataSource, string encryptionKey)
        {
            _configurationDb = configurationDb;
            _executionDb = executionDb;
            _dataSource = dataSource;
            _encryptionKey = encryptionKey;
        }


        private ICommand _saveFileDialogCommand;
        public ICommand SaveFileDialogCommand
        {
            get
            {
                // The command is built on first access and cached by the ?? assignment, so every
                // binding gets the same instance.
                return _saveFileDialogCommand ?? (
                    _saveFileDialogCommand = new DelegateCommand<object>(o =>
                                                                                   {
                                                                                       ShowSaveFileDialog();
                                                                                   },
                        o => CanShowSaveFileDialog()));
            }
        }
            

        #region pass to the model
        public string CodeFileName
        {
            get
            {
                return _codeFileName;
            }
            set
            {
                _codeFileName = value;
                Notify("CodeFileName");
            }
        }
        
        public string CodeFilePassword
        {
            get
            {
                return _codeFilePassword;
            }
            set 
            {
                _codeFilePassword = value;
                Notify("CodeFilePassword");
            }
        }
        
        public bool UseCodeFilePassword
        {
            get
            {
                return _useCodeFilePassword;
            }
            set
            {
                _useCodeFilePassword = value;
                Notify("UseCodeFilePassword");
            }
        }

        private string _codeFileName;
        private string _codeFilePassword;
        private bool _useCodeFilePassword;
        #endregion


        /// <summary>
        /// A file name is always required. A password is required only when UseCodeFilePassword is
        /// set, so an empty password with the option off passes.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(_codeFileName))
            {
                return false;
            }
            if (_useCodeFilePassword && string.IsNullOrEmpty(_codeFilePassword))
            {
                return false;
            }
            
            return true;
        }


        #region save file with configurations
        public bool SaveCodeFile()
        {
            try
            {
                // With the password option off, a null password is passed even if text was typed
                // earlier.
                string codePassword = _useCodeFilePassword ? _codeFilePassword : null;
                var codeFile = new CodeFile { ConfigurationDb = _configurationDb, ExecutionDb = _executionDb, DataSource = _dataSource, EncryptionKey = _encryptionKey };
                DbWizardUtils.SaveCodeFile(_codeFileName, codePassword, codeFile);
                return true;
            }
            catch (Exception e)
            {
                QCMessageBox.Show(e, "Cannot save configuration profile");
            }
            return false;
        }
        private bool CanShowSaveFileDialog()
        {
            // At least one of the data source, configuration database or execution database must
            // be set; the encryption key alone does not enable saving.
            return !String.IsNullOrEmpty(_dataSource) ||
                   !String.IsNullOrEmpty(_configurationDb) ||
                   !String.IsNullOrEmpty(_executionDb);
        }
        private void ShowSaveFileDialog()
        {
            // The dialog is disposed by the using block, and a cancelled dialog leaves the current
            // file name as it was.
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                    CodeFileName = dlg.FileName;
            }
        }
        #endregion
    }
}
