/*
 * Signals that an operation finished only in part, carrying a SystemEntry that callers read
 * through Result. Each constructor stores that entry and passes any message and inner exception to
 * the base.
 */
using System;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  public class OperationPartiallySuccededException : ApplicationException
  {
    private readonly SystemEntry result ;

    public OperationPartiallySuccededException( SystemEntry result )
    {
      this.result = result ;
    }

    public OperationPartiallySuccededException( SystemEntry result, string message )
      : base( message )
    {
      this.result = result ;
    }

    public OperationPartiallySuccededException( SystemEntry result, string message, Exception innerException )
      : base( message, innerException )
    {
      this.result = result ;
    }

    public SystemEntry Result
    {
      get
      {
        return result ;
      }
    }
  }
}
