/*
 * Reads password service settings from the local machine registry, trying the local key path first
 * and the group policy path second. The first key path that exists decides the result, even when
 * the option is missing from it. The two spread times are stored as whole minutes and turned into
 * TimeSpans. The certificate setting becomes a reference to the local machine "My" store, looked
 * up by thumbprint. Missing keys fall back to defaults, or to null for the certificate.
 */
using System;
using System.Globalization;
using Torritix.QuickConnect.Common.SecurityUtils;
using Microsoft.Win32;
using NLog;


namespace Torritix.QuickConnect.QcPasswordService
{
	internal class PasswordSettingsManager
	{
		public TimeSpan FailedRequestSpreadTimeSpan
		{
			get
			{
				// Value in minutes. For example, a registry value of 15 gives 00:15:00, and with
				// neither key present the default of 10 gives 00:10:00.
				return new TimeSpan(0, ReadRegistryOption(new string[] { LocalRegistryKeys.QuickConnectPasswordServiceKey, GroupPolicyRegistryKeys.QuickConnectPasswordServiceKey }, "FailedRequestSpreadTime", failedRequestSpreadTimeDefault),0); //10 min
			}
		}

		public TimeSpan ConnectionPointUpdateSpreadTimeSpan
		{
			get
			{
				// Same conversion as above; with no key present, the default of 60 gives 01:00:00.
				return new TimeSpan(0, ReadRegistryOption(new string[] { LocalRegistryKeys.QuickConnectPasswordServiceKey, GroupPolicyRegistryKeys.QuickConnectPasswordServiceKey }, "ConnectionPointUpdateSpreadTime", connectionPointUpdateSpreadTimeDefault),0); //60 min
			}
		}

		public CertificateReference CertificateReference
		{
			get { return ReadCertificate(new string[] { LocalRegistryKeys.QuickConnectPasswordServiceCertificateKey, GroupPolicyRegistryKeys.QuickConnectPasswordServiceCertificateKey }); }
		}

		private static T ReadRegistryOption<T>(string[] keyPaths, string option, T defaultValue)
		{
			foreach (string keyPath in keyPaths)
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
				{
					try
					{
						if (key != null)
						{
							// GetValue returns defaultValue when the option is missing, so an
							// existing key without the value still returns here and the later key
							// paths are never read.
							return (T)Convert.ChangeType(key.GetValue(option, defaultValue), typeof(T), CultureInfo.InvariantCulture);
						}
					}
					catch (InvalidCastException e)
					{
						// Only InvalidCastException is handled; other conversion errors propagate.
						// After logging, the loop tries the next key path and finally returns
						// defaultValue.
						log.InfoException(String.Format("Can't read registry option '{0}'", option), e);
					}					
				}
			}

			return defaultValue;
		}

		private static CertificateReference ReadCertificate(string[] keyPaths)
		{
			foreach (string keyPath in keyPaths)
			{
				using (RegistryKey certificateKey = Registry.LocalMachine.OpenSubKey(keyPath))
				{
					try
					{
						if (certificateKey != null)
						{
							// FindValue is read with only this key path, so a missing value gives
							// an empty string rather than falling back to the policy key.
							return new CertificateReference()
							{
								StoreName = "My",
								StoreLocation = "LocalMachine",
								FindType = "FindByThumbprint",
								FindValue = ReadRegistryOption(new string[] { keyPath }, "FindValue", string.Empty)
							};
						}
					}
					catch (Exception e)
					{
						log.InfoException(String.Format("Can't read Certifcate that is specified in registry key '{0}'", keyPath), e);
						// Ends the search, so a failure here returns null without trying the
						// remaining key paths.
						break;
					}					
				}
			}

			return null;
		}

		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Both defaults are minutes, used when no key path exists or every conversion fails.
		/// </summary>
		private static readonly int failedRequestSpreadTimeDefault = 10;
		private static readonly int connectionPointUpdateSpreadTimeDefault = 60;
	}
}
