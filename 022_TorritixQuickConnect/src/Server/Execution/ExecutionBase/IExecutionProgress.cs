/*
 * Exposes a progress event whose argument type, any EventArgs subclass, each implementer picks.
 */
using System;

namespace Torritix.QuickConnect.Server.Execution.ExecutionBase
{
    interface IExecutionProgress<TExecutionProgressEventArgs> where TExecutionProgressEventArgs : EventArgs
    {
        event EventHandler<TExecutionProgressEventArgs> ExecutionProgress;
    }
}
