using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Implemented by objects that accept a dynamic set of named secure parameters.
	/// </summary>
	public interface IDynamicParameters
	{
		/// <summary>
		/// Sets the dynamic parameters.
		/// </summary>
		void SetDynamicParameters(IList<KeyValuePair<string, SecureValue>> parameters);

		/// <summary>
		/// Gets the dynamic parameters.
		/// </summary>
		IList<KeyValuePair<string, SecureValue>> GetDynamicParameters();
	}
}
