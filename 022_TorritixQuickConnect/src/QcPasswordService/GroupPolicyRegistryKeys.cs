/*
 * Registry paths under the policy branch, read by PasswordSettingsManager after the local paths,
 * for service settings and certificate selection.
 */
namespace Torritix.QuickConnect.QcPasswordService
{
	internal class GroupPolicyRegistryKeys
	{
		public const string QuickConnectPasswordServiceKey = @"SOFTWARE\Policies\Torritix\Quick Connect\PasswordService";

		public const string QuickConnectPasswordServiceCertificateKey = @"SOFTWARE\Policies\Torritix\Quick Connect\PasswordService\Certificate";
	}
}
