namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// A value handed to an extension, marked when it is secret and must be stored encrypted.
	/// </summary>
	public class SecureValue
	{
		public SecureValue(string value, bool isSecure)
		{
			Value = value;
			IsSecure = isSecure;
		}

		public string Value { get; set; }

		public bool IsSecure { get; set; }

		public override string ToString()
		{
			return IsSecure ? "**********" : Value;
		}
	}
}
