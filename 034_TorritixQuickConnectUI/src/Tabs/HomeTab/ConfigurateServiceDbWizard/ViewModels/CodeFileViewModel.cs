namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{
    using System;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    /// <summary>
    /// View model of the <see cref="CodeFilePage"/>
    /// </summary>
    internal class CodeFileViewModel
        : ViewModelBase
    {
        /// <summary>
        /// useCodeFilePassword starts false, so the file is saved without a password unless the
        /// user opts in.
        /// </summary>
        private Model model;
        private bool useCodeFilePassword;
        private ICommand saveFileDialogCommand;

        /// <summary>
        /// Prepares a new instance of the <see cref="CodeFileViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public CodeFileViewModel(Model model)
        {
            this.model = model;
        }

        /// <summary>
        /// Gets the save file dialog command.
        /// </summary>
        /// <value>The save file dialog command.</value>
        public ICommand SaveFileDialogCommand
        {
            get
            {
                return saveFileDialogCommand ??
                    (saveFileDialogCommand = new DelegateCommand<object>(o => ShowSaveFileDialog()));
            }
        }

        /// <summary>
        /// Gets or sets the name of the code file.
        /// </summary>
        /// <value>The name of the code file.</value>
        public string CodeFileName
        {
            get
            {
                return model.CodeFileName;
            }

            set
            {
                model.CodeFileName = value;
                // Raised here as well because the view binds to this view model, not to the model.
                Notify("CodeFileName");
            }
        }

        /// <summary>
        /// Gets or sets the code file password.
        /// </summary>
        /// <value>The code file password.</value>
        public string CodeFilePassword
        {
            get
            {
                return model.CodeFilePassword;
            }

            set
            {
                model.CodeFilePassword = value;
                Notify("CodeFilePassword");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use code file password].
        /// </summary>
        /// <value><c>true</c> if [use code file password]; otherwise, <c>false</c>.</value>
        public bool UseCodeFilePassword
        {
            get
            {
                return useCodeFilePassword;
            }

            set
            {
                useCodeFilePassword = value;
                Notify("UseCodeFilePassword");
            }
        }

        /// <summary>
        /// Determines whether current instance is valid.
        /// </summary>
        /// <returns><c>True</c> if current instance is valid; otherwise <c>False</c>.</returns>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(CodeFileName))
            {
                return false;
            }

            // A password is required only when protection is switched on. An empty password with
            // protection on blocks the page.
            if (useCodeFilePassword && string.IsNullOrEmpty(CodeFilePassword))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the code file.
        /// </summary>
        /// <returns><c>True</c> if code files has been successfully saved; otherwise <c>False</c>.</returns>
        public bool SaveCodeFile()
        {
            try
            {
                string password = CodeFilePassword;
                // A password that was typed but then switched off is discarded, so the file is
                // written without protection.
                if (!UseCodeFilePassword)
                {
                    password = null;
                }

                // A new key is created on every call, so going back and saving again replaces the
                // key in both the model and the file.
                model.SharedKey = DbWizardUtils.CreateSharedKey();

                var codeFile = new CodeFile();
                codeFile.ConfigurationDb = model.ConfigurationDb;
                codeFile.ExecutionDb = model.ExecutionDb;

                codeFile.DataSource = model.SQLServer;
                codeFile.EncryptionKey = model.SharedKey;

                DbWizardUtils.SaveCodeFile(CodeFileName, password, codeFile);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from key creation or from writing the file, is shown to the user
                // and reported as false, which keeps the wizard on this page.
                QCMessageBox.Show(ex.Message, "Can't create encryption keys file", InformationWindowType.Error);
            }

            return false;
        }

        /// <summary>
        /// Shows the save file dialog.
        /// </summary>
        private void ShowSaveFileDialog()
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                // Cancelling the dialog leaves the current file name untouched.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    CodeFileName = saveFileDialog.FileName;
                }
            }
        }
    }
}
