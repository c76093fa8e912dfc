/*
 * Supports the code-file step: it keeps the chosen file path and optional password in the shared
 * model, checks that the entries are complete, and imports the file's connection settings. A
 * command opens a file dialog that fills in the path, and IsValid gates the step. ReadCodeFile
 * then reads the file and copies its database names, server and key into the model. On failure it
 * shows the reader's error and makes no change to the model.
 */
using System;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
using System.Windows.Forms;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels
{    
    internal class SelectCodeFileViewModel : Notifier
    {        
        private ICommand openFileDialogCommand;
        /// <summary>
        /// Kept only here, not in the model. Defaults to false.
        /// </summary>
        private bool useCodeFilePassword;

        private Model model;

        public SelectCodeFileViewModel(Model model)
        {
            this.model = model;
        }

        public ICommand OpenFileDialogCommand
        {
            get
            {
                // Created on first read and reused after that, so every binding gets the same
                // command; its parameter is ignored.
                if (openFileDialogCommand == null)
                {
                    openFileDialogCommand = new DelegateCommand<object>(o =>
                    {
                        ShowOpenFileDialog();
                    });
                }

                return openFileDialogCommand;
            }
        }

        public string CodeFileName
        {
            get { return model.CodeFileName; }
            set
            {
                model.CodeFileName = value;
                Notify("CodeFileName");
            }
        }

        public string CodeFilePassword
        {
            get { return model.CodeFilePassword; }
            set { model.CodeFilePassword = value; } 
        }

        public bool UseCodeFilePassword
        {
            get { return this.useCodeFilePassword; }
            set { this.useCodeFilePassword = value; Notify("UseCodeFilePassword"); }
        }

        public bool IsValid()
        {
            if (String.IsNullOrEmpty(CodeFileName))
            {
                return false;
            }

            // A password is required only while the password option is on. Example: a name is set,
            // the option is off and the password is empty, so the result is true.
            if (useCodeFilePassword && String.IsNullOrEmpty(CodeFilePassword))
            {
                return false;
            }

            return true;
        }

        public bool ReadCodeFile()
        {
            string password = CodeFilePassword;

            // With the option off, the reader gets null even if a password was typed earlier.
            if (!UseCodeFilePassword)
            {
                password = null;
            }

            CodeFile codeFile;
            string title;
            string message;

            if (DbWizardUtils.TryReadCodeFile(CodeFileName, password, out codeFile, out title, out message))
            {
                model.ConfigurationDb = codeFile.ConfigurationDb;
                model.ExecutionDb = codeFile.ExecutionDb;
                model.SQLServer = codeFile.DataSource;
                model.SharedKey = codeFile.EncryptionKey;
                // Marks the model as changed; SpecifySqlSettingsViewModel registers a handler on
                // Modified that reloads its database mode and fields.
                model.Modified = true;

                return true;
            }
            else
            {
                // The title and message come from TryReadCodeFile; the caller gets false.
                QCMessageBox.Show(message, title, InformationWindowType.Error);
                return false;
            }
        }

        private void ShowOpenFileDialog()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Set through the property so the new path is announced. A cancelled dialog
                    // keeps the old name.
                    CodeFileName = dialog.FileName;
                }
            }
        }
    }
}
