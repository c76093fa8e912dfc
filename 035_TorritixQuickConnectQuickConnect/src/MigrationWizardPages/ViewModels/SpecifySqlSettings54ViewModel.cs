/*
 * Edits SQL Server connection settings held in a DbModel: server, configuration and execution
 * database names, Windows or SQL authentication, and login. Database names go through a strategy
 * object. SingleDbMode mirrors the configuration name into ExecutionDb and shows an empty
 * execution field, while SeparateExecutionDbMode writes each name independently. UpdateFromModel
 * picks the strategy from the model's names at construction and again when the model's Modified
 * property is observed. IsValid checks the model, not the displayed values.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels
{
	internal class SpecifySqlSettings54ViewModel : ViewModelBase
	{
		public enum AuthType
		{
			WindowsAuth,
			SQLAuth,
		}

		/// <summary>
		/// The view model forwards ConfigurationDb and ExecutionDb to whichever instance of this is
		/// current.
		/// </summary>
		private abstract class SpecifyDbMode
		{
			public abstract string ConfigurationDb
			{
				get;
				set;
			}

			public abstract string ExecutionDb
			{
				get;
				set;
			}
		}
		private class SeparateExecutionDbMode : SpecifyDbMode
		{
			private DbModel model;

			public SeparateExecutionDbMode(DbModel model)
			{
				this.model = model;
			}

			public override string ConfigurationDb
			{
				get
				{
					return model.ConfigurationDb;
				}
				set
				{
					// Writes only when the value differs under ordinal, case-sensitive comparison.
					if(!string.Equals(model.ConfigurationDb, value))
					{
						model.ConfigurationDb = value;
					}
				}
			}

			public override string ExecutionDb
			{
				get
				{
					return model.ExecutionDb;
				}
				set
				{
					if(!string.Equals(model.ExecutionDb, value))
					{
						model.ExecutionDb = value;
					}
				}
			}
		}

		private class SingleDbMode : SpecifyDbMode
		{
			private DbModel model;

			public SingleDbMode(DbModel model)
			{
				this.model = model;
				// Entering this mode overwrites ExecutionDb. For example, configuration 'A' with
				// execution 'B' becomes 'A'/'A', and switching back to separate mode does not
				// restore 'B'.
				this.model.ExecutionDb = this.model.ConfigurationDb;
			}

			public override string ConfigurationDb
			{
				get
				{
					return model.ConfigurationDb;
				}
				set
				{
					if(!string.Equals(model.ConfigurationDb, value))
					{
						model.ConfigurationDb = value;
						// Both names change together, so the model's ExecutionDb is never empty
						// while a configuration name is set.
						model.ExecutionDb = value;
					}
				}
			}

			public override string ExecutionDb
			{
				get
				{
					// The execution field shows empty and edits to it are discarded, while the
					// model keeps the mirrored name.
					return string.Empty;
				}
				set
				{
				}
			}
		}

		private OptionsGroup<AuthType> authTypes;
		private DbModel model;
		private bool canChangeSqlServer = true;
		
		private PropertyObserver<DbModel> modelObserver;
		private SpecifyDbMode specifyDbMode;

		public SpecifySqlSettings54ViewModel(DbModel model)
		{
			this.model = model;
			UpdateFromModel(model);
			// Held in a field so the observer stays referenced; UpdateFromModel rebuilds the mode
			// when Modified is reported as changed.
			modelObserver = new PropertyObserver<DbModel>(model)
				.RegisterHandler(m => m.Modified, UpdateFromModel);

		}

		public string SQLServer
		{
			get { return model.SQLServer; }
		    set { model.SQLServer = value; }
		}

		public string ConfigurationDb
		{
			get
			{
				return specifyDbMode.ConfigurationDb;
			}
			set
			{
				specifyDbMode.ConfigurationDb = value;
			}
		}

		public string ExecutionDb
		{
			get
			{
				return specifyDbMode.ExecutionDb;
			}
			set
			{
				specifyDbMode.ExecutionDb = value;
			}
		}

		public string Login
		{
			get { return model.Login; }
			set { model.Login = value; }
		}

		public string Password
		{
			get { return model.Password; }
			set { model.Password = value; }
		}

		public IList<OptionViewModel<AuthType>> AuthTypes
		{
			get
			{
				if (authTypes == null)
				{
					// Built once, so the initial selection reflects UseWindowsAuth at the first
					// read; later model reloads do not reselect it here.
					authTypes = MakeAuthOptions();
				}
				return authTypes.Options;
			}
		}

		public bool UseSqlAuth
		{
			get
			{
				// Has no setter, so ChangeAuthType raises its notification.
				return !model.UseWindowsAuth;
			}
		}

		public bool CanChangeSqlServer
		{
			get
			{
				return this.canChangeSqlServer;
			}
			set
			{
				this.canChangeSqlServer = value;
			}
		}

		public bool UseSeparateExecutionDb
		{
			get
			{
				return this.specifyDbMode is SeparateExecutionDbMode;
			}
			set
			{
				var isSeparateMode = this.specifyDbMode is SeparateExecutionDbMode;
				// A new strategy is built only on an actual change of mode; constructing
				// SingleDbMode also copies ConfigurationDb into ExecutionDb.
				if (isSeparateMode != value)
				{
					if (value)
					{
						this.specifyDbMode = new SeparateExecutionDbMode(this.model);
					}
					else
					{
						this.specifyDbMode = new SingleDbMode(this.model);
					}
					// Both name fields are notified because the same model values now display
					// differently; for example, ExecutionDb shows empty in single mode.
					Notify("ConfigurationDb");
					Notify("ExecutionDb");
					Notify("UseSeparateExecutionDb");
				}
			}
		}

		private WizardPage _nextPage;
		public WizardPage NextPage
		{
			get
			{
				return _nextPage;
			}
			set
			{
				_nextPage = value;
			}
		}

		internal bool IsValid()
		{
			if (string.IsNullOrEmpty(model.SQLServer))
			{
				return false;
			}
			if (string.IsNullOrEmpty(model.ConfigurationDb))
			{
				return false;
			}
			// In single mode this checks the model's mirrored name, not the empty displayed value.
			if (string.IsNullOrEmpty(model.ExecutionDb))
			{
				return false;
			}
			// Only Login is required for SQL authentication; Password is not checked.
			if (!model.UseWindowsAuth && string.IsNullOrEmpty(model.Login))
			{
				return false;
			}
			return true;
		}

		private OptionsGroup<AuthType> MakeAuthOptions()
		{
			var res = new OptionsGroup<AuthType>(ChangeAuthType);
			res.AddOption("Use Windows authentication", AuthType.WindowsAuth);
			res.AddOption("Use SQL Server authentication", AuthType.SQLAuth);
			if (model.UseWindowsAuth)
			{
				// Indexes follow the AddOption order above: 0 is WindowsAuth and 1 is SQLAuth.
				res.Options[0].IsSelected = true;
			}
			else
			{
				res.Options[1].IsSelected = true;
			}
			return res;
		}

		private void ChangeAuthType(AuthType value)
		{
			if (value == AuthType.WindowsAuth)
			{
				model.UseWindowsAuth = true;
			}
			else
			{
				model.UseWindowsAuth = false;
			}
			Notify("UseSqlAuth");
		}

		private void UpdateFromModel(DbModel m)
		{
			// Names that match ignoring case, such as 'QC' and 'qc', select single mode, and
			// ExecutionDb then becomes 'QC'. Two nulls also match, but null and empty do not and
			// select separate mode.
			if (string.Equals(m.ConfigurationDb, m.ExecutionDb, StringComparison.OrdinalIgnoreCase))
			{
				specifyDbMode = new SingleDbMode(m);
			}
			else
			{
				specifyDbMode = new SeparateExecutionDbMode(m);
			}

			Notify("ConfigurationDb");
			Notify("ExecutionDb");
			Notify("UseSeparateExecutionDb");
			// SQLServer is notified because a reloaded model may carry a new server; Login and
			// Password are not notified here.
			Notify("SQLServer");
		}
	}
}
