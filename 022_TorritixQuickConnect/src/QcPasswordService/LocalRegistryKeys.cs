/*
 * Local registry paths for service settings and certificate selection, which
 * PasswordSettingsManager checks before the policy paths.
 */
namespace Torritix.QuickConnect.QcPasswordService
{
	internal class LocalRegistryKeys
	{
		public const string QuickConnectPasswordServiceKey = @"SOFTWARE\Torritix\Quick Connect\PasswordService";

		public const string QuickConnectPasswordServiceCertificateKey = @"SOFTWARE\Torritix\Quick Connect\PasswordService\Certificate";
	}
}
