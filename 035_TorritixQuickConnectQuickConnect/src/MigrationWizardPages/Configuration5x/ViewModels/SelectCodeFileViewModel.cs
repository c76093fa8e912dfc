/*
 * Backs a wizard page where the user picks a code file and an optional password, which are stored
 * directly on the DbModel. ReadCodeFile passes them to DbWizardUtils.TryReadCodeFile. On success
 * it copies the two database names, the data source and the encryption key into the model and sets
 * Modified. On failure it shows the returned message and title in an error box. IsValid checks
 * that the inputs are filled in before a read.
 */
using System.Windows.Forms;
using System.Windows.Input;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels
{
	internal class SelectCodeFileViewModel : Notifier
	{
		private bool useCodeFilePassword;
		private ICommand openFileDialogCommand;
		private DbModel model;

		public SelectCodeFileViewModel(DbModel model)
		{
			this.model = model;
		}

		public ICommand OpenFileDialogCommand
		{
			get
			{
				// Built on the first read and cached, so every binding gets the same command
				// instance; the command parameter is ignored.
				return openFileDialogCommand ?? (openFileDialogCommand = new DelegateCommand<object>(o => ShowOpenFileDialog()));
			}
		}

		public string CodeFileName
		{
			get
			{
				return model.CodeFileName;
			}
			set
			{
				model.CodeFileName = value;
				// Only the file name raises a change notification, so a name picked in the dialog
				// appears in the bound view.
				Notify("CodeFileName");
			}
		}
		public string CodeFilePassword
		{
			get
			{
				return model.CodeFilePassword;
			}
			set { model.CodeFilePassword = value; }
		}

		public bool UseCodeFilePassword
		{
			get
			{
				return useCodeFilePassword;
			}
			set
			{
				useCodeFilePassword = value;
			}
		}

		public bool IsValid()
		{
			if (string.IsNullOrEmpty(CodeFileName))
			{
				return false;
			}
			// An empty CodeFileName always fails, but a password is required only while
			// UseCodeFilePassword is set.
			if (useCodeFilePassword && string.IsNullOrEmpty(CodeFilePassword))
			{
				return false;
			}

			return true;
		}

		public bool ReadCodeFile()
		{
			string password = CodeFilePassword;
			// With the option off, null is passed even if a password was typed earlier.
			if (!UseCodeFilePassword)
			{
				password = null;
			}
			ServiceModel.Internal.CodeFile codeFile;
			string title;
			string message;
			if (ServiceModel.Internal.DbWizardUtils.TryReadCodeFile(CodeFileName, password, out codeFile, out title, out message))
			{
				model.ConfigurationDb = codeFile.ConfigurationDb;
				model.ExecutionDb = codeFile.ExecutionDb;
				model.SQLServer = codeFile.DataSource;
				model.SharedKey = codeFile.EncryptionKey;
				model.Modified = true;
				return true;
			}
			QCMessageBox.Show(message, title, InformationWindowType.Error);
			return false;
		}

		private void ShowOpenFileDialog()
		{
			using (var dlg = new OpenFileDialog())
			{
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					CodeFileName = dlg.FileName;
				}
			}
		}
	}
}
