/*
 * View model for creating a code file that stores the database settings together with a newly
 * generated encryption key. CodeFileName and CodeFilePassword read and write straight through to
 * the shared DbModel, while UseCodeFilePassword is kept only here. IsValid gates the page.
 * SaveCodeFile performs the write and reports failure in a warning box instead of throwing.
 * SaveFileDialogCommand lets the user choose the target path.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels
{
    class CodeFileViewModel : ViewModelBase
    {
        #region fields

        private DbModel model;
        private bool useCodeFilePassword;
        private ICommand saveFileDialogCommand;

        #endregion fields

        #region .ctor

        public CodeFileViewModel(DbModel model)
        {
            this.model = model;
        }

        #endregion .ctor

        #region commands

        public ICommand SaveFileDialogCommand
        {
            // The command is created on first access and then reused. Its parameter is ignored.
            get { return saveFileDialogCommand ?? (saveFileDialogCommand = new DelegateCommand<object>(o => ShowSaveFileDialog())); }
        }

        #endregion commands

        #region properties

        public string CodeFileName
        {
            get { return model.CodeFileName; }
            set { model.CodeFileName = value; this.Notify("CodeFileName"); }
        }

        public string CodeFilePassword
        {
            get { return model.CodeFilePassword; }
            set { model.CodeFilePassword = value; this.Notify("CodeFilePassword"); }
        }

        /// <summary>
        /// This is not written to DbModel, so it lasts only as long as this view model.
        /// </summary>
        public bool UseCodeFilePassword
        {
            get { return useCodeFilePassword; }
            set { useCodeFilePassword = value; this.Notify("UseCodeFilePassword"); }
        }

        #endregion properties

        #region methods

        public bool IsValid()
        {
            // A file name is always required. For example, an empty name fails even when no
            // password is used.
            if (String.IsNullOrEmpty(CodeFileName)) return false;
            // A password is required only when UseCodeFilePassword is on, so an empty password
            // with the option off still passes.
            if (this.useCodeFilePassword && String.IsNullOrEmpty(CodeFilePassword)) return false;
            return true;
        }

        public bool SaveCodeFile()
        {
            try
            {
                var filePassword = CodeFilePassword;
                if (!UseCodeFilePassword)
                    filePassword = null;
                // The new key is stored on the model before the file is written, so the model
                // keeps it even if the write below fails.
                model .SharedKey = DbWizardUtils.CreateSharedKey();
                var file = new CodeFile();
                file.ConfigurationDb = model.ConfigurationDb;
                file.ExecutionDb = model.ExecutionDb;
                file.DataSource = model.SQLServer;
                file.EncryptionKey = model.SharedKey;
                DbWizardUtils.SaveCodeFile(CodeFileName, filePassword, file);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from key creation or saving becomes a warning, and the method
                // returns false to its caller.
                QCMessageBox.Show(ex.Message, "Can't create encryption keys file", InformationWindowType.Warning);
            }
            return false;
        }

        private void ShowSaveFileDialog()
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                // Cancelling the dialog leaves CodeFileName unchanged.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    CodeFileName = saveFileDialog.FileName;
                }
            }
        }

        #endregion methods
    }
}
