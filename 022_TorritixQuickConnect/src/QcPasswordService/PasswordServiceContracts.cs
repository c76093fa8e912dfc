using System;
using Torritix.QuickConnect.Common.LongOperation;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.QcProjects.QcPasswordService;

namespace Torritix.QuickConnect.QcPasswordService
{
    /// <summary>
    /// Status event whose sender and status are typed.
    /// </summary>
    internal delegate void TypedEventHandler<TSender, TStatus>(TSender sender, StatusEventArgs<TStatus> args);

    /// <summary>
    /// How pending password requests are applied: all connections in one pass, or one connection.
    /// </summary>
    internal interface IApplyRequestStrategy
    {
        void ApplyRequests(LongOperation lo);

        void ApplyRequests(LongOperation lo, Guid connectionId);
    }
}

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    /// <summary>
    /// Queue of pending password operations of one target connection.
    /// </summary>
    internal interface IPasswordOperationProvider
    {
        IOperationProcessor GetPendingOperationProcessor();

        Int64 PendingOperationsCount { get; }
    }
}
