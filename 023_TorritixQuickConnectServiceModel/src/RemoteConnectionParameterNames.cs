/*
 * Names of the remote-connection parameters as constants, plus a replaceable sequence of allowed
 * names that the static constructor fills by reflecting over those constants.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Torritix.QuickConnect.ServiceModel
{
	public static class RemoteConnectionParameterNames
	{
		public const String UseRemoteConnector = "useRemotedConnector";
		public const String RemoteServer = "remotedServer";
		public const String RemoteServerPort = "remotedServerPort";
		public const String UseServiceAccountForRemoteConnector = "useServiceAccountForRemotedConnector";
		public const String RemoteServerLogin = "remotedServerLogin";
		public const String RemoteServerPassword = "remotedServerPassword";

		//dynamically initializable set of allowed parameter names
		//new parameters can be added by simply changing the enumeration method and reseting IEnumerable instance at startup
		public static IEnumerable<String> RemoteParameterNames { get; set; }

		static RemoteConnectionParameterNames()
		{
			RemoteParameterNames = EnumerateRemoteParameterNames();			
		}

		/// <summary>
		/// IsLiteral without IsInitOnly selects const fields only, so the six constants are yielded
		/// but the RemoteParameterNames property is not. The iterator is lazy, so the reflection
		/// runs again on each enumeration, and GetFields gives no guaranteed order.
		/// </summary>
		static IEnumerable<String> EnumerateRemoteParameterNames()
		{
			Type type = typeof(RemoteConnectionParameterNames);
			var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);

			foreach (var field in fields)
			{
				if (field.IsLiteral && !field.IsInitOnly)
				{
					yield return field.GetRawConstantValue().ToString();
				}
			}
		}
	}
}
