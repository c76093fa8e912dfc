/*
 * Typed view over a ConnectionParameterCollection for remote-server settings: each property reads
 * or writes a string parameter under a name from RemoteConnectionParameterNames and converts it to
 * or from int, bool or SecureString on the way. The class keeps no state of its own beyond that
 * collection.
 */
using System;
using System.Security;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	public class RemoteAccessParameters
	{
		ConnectionParameterCollection connectionParametersInternal;
		internal RemoteAccessParameters(ConnectionParameterCollection connectionParamsRemote)
		{
			connectionParametersInternal = connectionParamsRemote;
		}
		
		public String Server
		{
			get { return GetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServer); }
			set { SetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServer, value, false); }
		}

		public Int32? Port
		{
			get 
			{ 
				var v = GetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServerPort);
				Int32 i;
				// A missing or non-numeric value reads as null, so 8080 gives 8080 but abc gives
				// null; setting null stores a null value rather than removing the parameter.
				return Int32.TryParse(v, out i) ? i : null; 
			}
			set
			{ 
				var v = value != null ? value.ToString() : null;
				SetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServerPort, v, false); 
			}
		}

		public Boolean UseServiceAccountForRemoteConnector
		{
			get
			{
				var v = GetConnectionParameterValue(RemoteConnectionParameterNames.UseServiceAccountForRemoteConnector);
				Boolean i;
				// Missing or unparseable text reads as false.
				return Boolean.TryParse(v, out i) ? i : false;				
			}
			set
			{
				var v = value.ToString();
				SetConnectionParameterValue(RemoteConnectionParameterNames.UseServiceAccountForRemoteConnector, v, false);
			}
		}

		public String UserName
		{
			get { return GetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServerLogin); }
			set { SetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServerLogin, value, false); }
		}
		
		public SecureString Password
		{
			get 
			{
				// Each get builds a new SecureString from the stored plain string, so every caller
				// receives a separate instance.
				var s = GetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServerPassword);
                if (s == null) return null;

				var ss = new SecureString();
				foreach (char ch in s)
				{
					ss.AppendChar(ch);
				}
				return ss;
			}
			set
			{
				SecureString v = value;
				// NetworkCredential converts the SecureString back into a plain string for
				// storage, and the parameter is requested as encrypted.
				SetConnectionParameterValue(RemoteConnectionParameterNames.RemoteServerPassword, v != null ? new System.Net.NetworkCredential(String.Empty, v).Password : null, true);
			}
		}

		private String GetConnectionParameterValue(String parName)
		{
			ConnectionParameter par = null;
			if (!connectionParametersInternal.TryGetValue(parName, out par))
			{
				return null;
			}
			return par.Value;
		}

		/// <summary>
		/// An existing parameter only has its Value replaced; encryptValue is used only when a new
		/// parameter is created and added.
		/// </summary>
		private void SetConnectionParameterValue(String parName, String value, Boolean encryptValue)
		{
			ConnectionParameter par = null;
			if (!connectionParametersInternal.TryGetValue(parName, out par))
			{
				par = new ConnectionParameter(parName, value, encryptValue);
				connectionParametersInternal.Add(par);
			}
			else
			{
				par.Value = value;
			}
		}
	}
}
