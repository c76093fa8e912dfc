using System;
using System.IO;
using System.Security.Cryptography;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Makes shared keys and reads and writes code files: the file that hands a service's
	/// database names, SQL server and shared key to another service. Its first line describes the
	/// file (CodeFileDescription); the rest is the CodeFile XML, encrypted with a key made from the
	/// password when one is given.
	/// </summary>
	public static class DbWizardUtils
	{
		/// <summary>
		/// A new key for the encryption that the services of one configuration share.
		/// </summary>
		public static string CreateSharedKey()
		{
			using (var algorithm = AlgorithmFactory.CreateAes256Algorithm())
			{
				return algorithm.GetXmlRepresentation();
			}
		}

		public static void SaveCodeFile(string fileName, string password, CodeFile codeFile)
		{
			bool isEncrypted = !string.IsNullOrEmpty(password);
			string content = codeFile.GetXmlRepresentation();
			if (isEncrypted)
			{
				using (var encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreatePasswordBasedAes256Algorithm(password)))
				{
					content = encryption.EncryptToBase64String(content);
				}
			}

			var description = new CodeFileDescription(CodeFileDescription.codeFileVersion, isEncrypted);
			File.WriteAllText(fileName, description + Environment.NewLine + content);
		}

		/// <summary>
		/// On failure gives a title and a message to show, and codeFile is null.
		/// </summary>
		public static bool TryReadCodeFile(string fileName, string password, out CodeFile codeFile, out string title, out string message)
		{
			codeFile = null;
			title = null;
			message = null;

			string[] lines;
			try
			{
				lines = File.ReadAllLines(fileName);
			}
			catch (Exception ex)
			{
				title = "Cannot read the code file";
				message = ex.Message;
				return false;
			}

			CodeFileDescription description = lines.Length > 1 ? CodeFileDescription.CreateFromString(lines[0]) : null;
			if (description == null)
			{
				title = "Invalid code file";
				message = string.Format("'{0}' is not a code file.", fileName);
				return false;
			}

			string content = string.Join(Environment.NewLine, lines, 1, lines.Length - 1);
			if (description.IsEncrypted)
			{
				if (string.IsNullOrEmpty(password))
				{
					title = "Password required";
					message = "The code file is protected by a password.";
					return false;
				}

				try
				{
					using (var encryption = Encryption.CreateNewEncryption(AlgorithmFactory.CreatePasswordBasedAes256Algorithm(password)))
					{
						content = encryption.DecryptFromBase64String(content);
					}
				}
				catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
				{
					title = "Wrong password";
					message = "The code file cannot be decrypted with the password given.";
					return false;
				}
			}

			try
			{
				codeFile = XmlTools.CreateFromXmlString<CodeFile>(content);
			}
			catch (Exception ex)
			{
				title = "Invalid code file";
				message = ex.Message;
				return false;
			}

			return true;
		}
	}
}
