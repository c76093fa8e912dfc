/*
 * Parses and formats a one-line descriptor that carries a version string and an encryption flag;
 * ToString output such as code file; version=5.0; isEncrypted=False is accepted again by
 * CreateFromString.
 */
using System;
using System.Text.RegularExpressions;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public class CodeFileDescription
	{
		public const String codeFileVersion = "5.0";
		private const String parseRegex = @"^code file;\s*version=(?'version'\S+);\s*isEncrypted=(?'isEncrypted'true|false|0|1);?\s*$";

		public String Version { get; private set; }
		public Boolean IsEncrypted { get; private set; }

		public CodeFileDescription(String version, Boolean isEncrypted)
		{
			Version = version;
			IsEncrypted = isEncrypted;
		}

		public override string ToString()
		{
			return String.Format("code file; version={0}; isEncrypted={1}", Version, IsEncrypted.ToString());
		}

		/// <summary>
		/// The case-insensitive pattern allows 0, 1, true or false; for example, version=5.0;
		/// isEncrypted=1 gives version 5.0 with the flag set to true. Text that does not match
		/// returns null.
		/// </summary>
		public static CodeFileDescription CreateFromString(string str)
		{
			Regex r = new Regex(parseRegex, RegexOptions.IgnoreCase);

			var m = r.Match(str);

			if (m.Success)
			{
				var version = m.Groups["version"].Value;
				var isEncryptedStr = m.Groups["isEncrypted"].Value;
				if (isEncryptedStr == "0" || isEncryptedStr == "1")
				{
					return new CodeFileDescription(version, isEncryptedStr == "1");
				}
				Boolean isEncrypted;
				if (Boolean.TryParse(isEncryptedStr, out isEncrypted))
				{
					return new CodeFileDescription(version, isEncrypted);
				}
			}
			return null;
		}
	}
}
