/*
 * Reports a failed sp_getapplock call. The negative return code is kept in ErrorCode and turned
 * into the message, with fixed texts for -1, -2, -3 and -999.
 */
using System;

namespace Torritix.QuickConnect.QcDbConnection
{
  /// <summary>Exception thrown if database lock cannot be set with sp_getapplock.</summary>
  public class DbApplicationLockException : ApplicationException
  {
    private readonly Int32 errorCode;

    internal DbApplicationLockException(Int32 errorCode)
      : base(GetErrorMessage(errorCode))
    {
      this.errorCode = errorCode;
    }

    /// <summary>Error code passed from the sp_getapplock.</summary>
    public Int32 ErrorCode
    {
      get
      {
        return errorCode;
      }
    }

    private static String GetErrorMessage(Int32 errorCode)
    {
      switch (errorCode)
      {
        case -1:
          return "Lock request timed out.";
        case -2:
          return "Lock request was cancelled.";
        case -3:
          return "Lock request was chosen as a deadlock victim.";
        case -999:
          return "Parameter validation or other call error.";
      }

      // Any other code gets a generic text; for example, -5 gives "Unknown error: -5.".
      return String.Format("Unknown error: {0}.", errorCode);
    }
  }
}
