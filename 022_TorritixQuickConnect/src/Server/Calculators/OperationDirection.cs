/*
 * Sync directions as bit flags; both together give the value 3.
 */
using System;

namespace Torritix.QuickConnect.Server.Calculators
{
    [Flags]
    public enum OperationDirection
    {
        None = 0,
        FromSourceToTarget = 1,
        FromTargetToSource = 2
    }
}
