/*
 * Turns the database option chosen in the service database wizard into an action that configures
 * the service's databases. Create picks one of three DbAction subclasses by DbOption and throws
 * ArgumentException for any other value. Each subclass's Apply builds two DbConfig objects from
 * the shared Model, one for the configuration database and one for the execution database, on the
 * same SQL server with the same credentials. It then opens a configuration service client, makes
 * one call and disposes the client. The three subclasses differ only in that call: creating new
 * databases, sharing existing ones, or taking existing ones.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models
{
    static class ConfigurateServiceDbActionFactory
    {
        public static DbAction Create(DbOption dbOption, Model model)
        {
            switch (dbOption)
            {
                case DbOption.NewDb:
                    return new CreateNewDbAction(model);

                case DbOption.JoinDb:
                    return new JoinDbAction(model);

                case DbOption.TakeDb:
                    return new TakeDbAction(model);

                default:
                    throw new ArgumentException("invalid dbOption");
            }
        }
    }

    /// <summary>
    /// Holds the wizard model for its subclasses; the model cannot be replaced after construction.
    /// </summary>
    abstract class DbAction 
    {
        public Model Model{get; private set;}

        public DbAction(Model model)
        {
            this.Model = model;
        }

        public abstract void Apply();
    }

    class CreateNewDbAction : DbAction
    {
        public CreateNewDbAction(Model model) : base(model) { }

        public override void Apply()
        {
            // With Windows authentication, IntegratedSecurity is 1 and both user id and password
            // are null; otherwise IntegratedSecurity is 0 and the model's login and password are
            // used.
            var config = new DbConfig
            {
                Database = Model.ConfigurationDb,
                DataSource = Model.SQLServer,
                IntegratedSecurity = Model.UseWindowsAuth ? 1 : 0,
                UserId = Model.UseWindowsAuth ? null : Model.Login,
                ClearTextPassword = Model.UseWindowsAuth ? null : Model.Password
            };

            // Same server and credentials as the configuration database; only the database name
            // differs.
            var exConfig = new DbConfig
            {
                Database = Model.ExecutionDb,
                DataSource = Model.SQLServer,
                IntegratedSecurity = Model.UseWindowsAuth ? 1 : 0,
                UserId = Model.UseWindowsAuth ? null : Model.Login,
                ClearTextPassword = Model.UseWindowsAuth ? null : Model.Password
            };

            // create databases
            using (var client = UIClientFactory.CreateQcServiceConfigurationClient())
            {
                // Both configs and the shared key go in one call, and the using block disposes the
                // client even if the call throws.
                client.CreateDbsWithSharedKey(config, exConfig, Model.SharedKey);
            }
        }
    }

    class JoinDbAction : DbAction
    {
        public JoinDbAction(Model model) 
            : base(model)
        { }

        public override void Apply()
        {
            var config = new DbConfig
            {
                Database = Model.ConfigurationDb,
                DataSource = Model.SQLServer,
                IntegratedSecurity = Model.UseWindowsAuth ? 1 : 0,
                UserId = Model.UseWindowsAuth ? null : Model.Login,
                ClearTextPassword = Model.UseWindowsAuth ? null : Model.Password
            };

            var exConfig = new DbConfig
            {
                Database = Model.ExecutionDb,
                DataSource = Model.SQLServer,
                IntegratedSecurity = Model.UseWindowsAuth ? 1 : 0,
                UserId = Model.UseWindowsAuth ? null : Model.Login,
                ClearTextPassword = Model.UseWindowsAuth ? null : Model.Password
            };

            // share existing databases
            using (var client = UIClientFactory.CreateQcServiceConfigurationClient())
            {
                // Same configs as CreateNewDbAction, but asks the service to share databases that
                // already exist.
                client.ShareExistingDbs(config, exConfig, Model.SharedKey);
            }
        }
    }

    class TakeDbAction : DbAction
    {
        public TakeDbAction(Model model)
            : base(model)
        { }

        public override void Apply()
        {
            var config = new DbConfig
            {
                Database = Model.ConfigurationDb,
                DataSource = Model.SQLServer,
                IntegratedSecurity = Model.UseWindowsAuth ? 1 : 0,
                UserId = Model.UseWindowsAuth ? null : Model.Login,
                ClearTextPassword = Model.UseWindowsAuth ? null : Model.Password
            };

            var exConfig = new DbConfig
            {
                Database = Model.ExecutionDb,
                DataSource = Model.SQLServer,
                IntegratedSecurity = Model.UseWindowsAuth ? 1 : 0,
                UserId = Model.UseWindowsAuth ? null : Model.Login,
                ClearTextPassword = Model.UseWindowsAuth ? null : Model.Password
            };

            // take existing databases
            using (var client = UIClientFactory.CreateQcServiceConfigurationClient())
            {
                // The only action that also passes OverrideSharedKey to the service.
                client.TakeExistingDbs(config, exConfig, Model.SharedKey, Model.OverrideSharedKey);
            }
        }
    }
}
