/*
 * Builds up to four account-control attributes once, from the configuration and options, and
 * appends them to each provision request passed to CalcAccountControl. An attribute exists only
 * when the configuration gives it a non-empty name, and its value comes from the matching option.
 * The same attribute instances, held in readonly fields, are added to every request.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;


namespace Torritix.QuickConnect.Server.Calculators
{
	public class AccountControlCalculator
	{
		readonly QcAttribute accountIsDisabled;
		readonly QcAttribute cannotChangePassword;
		readonly QcAttribute changePasswordAtNextLogon;
		readonly QcAttribute passwordNeverExpires;

		public AccountControlCalculator(AccountControlOptions options, AccountControlConfigurationEntry configuration)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			if (configuration == null)
			{
				throw new ArgumentNullException("configuration");
			}
			// A null or empty name leaves the field null, so CalcAccountControl skips that
			// attribute.
			if (!String.IsNullOrEmpty(configuration.AccountIsDisabled))
			{
				accountIsDisabled = new QcAttribute(configuration.AccountIsDisabled, options.AccountIsDisabled);
			}
			if (!String.IsNullOrEmpty(configuration.CannotChangePassword))
			{
				cannotChangePassword = new QcAttribute(configuration.CannotChangePassword, options.CannotChangePassword);
			}
			if (!String.IsNullOrEmpty(configuration.ChangePasswordAtNextLogon))
			{
				changePasswordAtNextLogon = new QcAttribute(configuration.ChangePasswordAtNextLogon, options.ChangePasswordAtNextLogon);
			}
			if (!String.IsNullOrEmpty(configuration.PasswordNeverExpires))
			{
				passwordNeverExpires = new QcAttribute(configuration.PasswordNeverExpires, options.PasswordNeverExpires);
			}
		}


		public void CalcAccountControl(IOperation operation)
		{
			if (operation == null)
			{
				throw new ArgumentNullException("operation");
			}
			if (operation.OperationRequest == null)
			{
				throw new InvalidOperationException("operation.OperationRequest is null");
			}
			// Any request type other than Provision throws, so the provision-only attributes are
			// never added to other requests.
			if (operation.OperationRequest.Type != RequestType.Provision)
			{
				throw new InvalidOperationException("wrong operation.OperationRequest.Type");
			}

			var request = operation.OperationRequest.AsProvisionRequest();

			// Attributes are added in a fixed order, and each call appends them again to the list
			// of the request it receives.
			if (accountIsDisabled != null)
			{
				request.Attributes.Add(accountIsDisabled);
			}
			if (cannotChangePassword != null)
			{
				request.Attributes.Add(cannotChangePassword);
			}
			if (changePasswordAtNextLogon != null)
			{
				request.Attributes.Add(changePasswordAtNextLogon);
			}
			if (passwordNeverExpires != null)
			{
				request.Attributes.Add(passwordNeverExpires);
			}
		}
	}
}
