/*
 * Wraps a ConnectData and exposes only its Connection, so callers reach the IConnection through
 * the IOimConnectData interface.
 */
using VI.DB;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class OimConnectData : IOimConnectData
    {
		#region Fields & properties 

		private readonly ConnectData _data;

		#endregion

		#region Begin & end 

		public OimConnectData(ConnectData data)
		{
			_data = data;
		}

        public IConnection Connection
        {
            get
            {
                return _data.Connection;
            }
        } 

		#endregion
    }
}
