/*
 * Signals a refused start: the execution controller throws it when the item to be run already has
 * a registered run in progress.
 */
#region using ...


using Torritix.QuickConnect.ServerCommon.Exceptions;

#endregion

namespace Torritix.QuickConnect.Server.Execution
{
    #region class AlreadyRunningException : QcServiceException

    internal class AlreadyRunningException : QcServiceException
    {
        public AlreadyRunningException(string message)
            : base(message)
        {
        }
    }

    #endregion //AlreadyRunningException
}
