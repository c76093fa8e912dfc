using System;
using System.Collections.Generic;
using NLog;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Base class for pipeline consumers
    /// </summary>
    public class QcExtensionResultConsumer : IObserver<QcExtensionCommandPipeObject>
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Called when normal termination of the pipe is achieved.
        /// </summary>
        public virtual void OnCompleted()
        {
            log.Debug("Consumer complete !");
        }

        /// <summary>
        /// Called when pipe execution failed.
        /// </summary>
        /// <param name="ex">The exception that has occured.</param>
        public virtual void OnError(Exception ex)
        {
            // The base rethrows, so Execute's caller sees the failure unless a derived consumer
            // overrides this method.
            log.DebugException("Consumer OnError", ex);
            throw ex;
        }

        /// <summary>
        /// Called whenever a new item is provided by the consumed pipeline.
        /// </summary>
        /// <param name="value">pipeline item</param>
        public virtual void OnNext(QcExtensionCommandPipeObject value)
        {
            log.Debug("Consumer Next: {0}", value);
        }
    }

    #region Standard Result Consumers
    /// <summary>
    /// Cosumes first pipeline item
    /// </summary>
    internal class FirstValueResultConsumer : QcExtensionResultConsumer
    {
        public object Value { get; private set; }
        public Boolean ValueRead { get; private set; }
        public override void OnNext(QcExtensionCommandPipeObject value)
        {
            // Later items are ignored; ValueRead tells a null first item apart from no item at
            // all.
            if (!ValueRead)
            {
                Value = value.PipeItem;
                ValueRead = true;
            }
        }
    }

    /// <summary>
    /// Consumes the last item from the pipeline
    /// </summary>
    internal class LastValueResultConsumer : QcExtensionResultConsumer
    {
        public object Value { get; private set; }
        public Boolean ValueRead { get; private set; }
        private object currentValue;
        private Boolean currentValueRead = false;

        public override void OnNext(QcExtensionCommandPipeObject value)
        {
            // Only the most recent item is kept; it is published in OnCompleted, so a failed run
            // never sets Value.
            currentValue = value.PipeItem;
            currentValueRead = true;
        }

        public override void OnCompleted()
        {
            // ValueRead stays false when the pipe produced no items, even though OnCompleted ran.
            if (currentValueRead)
            {
                Value = currentValue;
                ValueRead = true;
            }
        }
    }

    /// <summary>
    /// Consumes all items from the pipeline
    /// </summary>
    internal class AllValuesResultConsumer : QcExtensionResultConsumer
    {
        public List<object> Values { get; private set; }
        public Boolean ValueRead { get; private set; }

        public AllValuesResultConsumer()
        {
            Values = new List<object>();
        }

        public override void OnNext(QcExtensionCommandPipeObject value)
        {
            // Null items are added too, so Values.Count equals the number of items produced.
            Values.Add(value.PipeItem);
            ValueRead = true;
        }
    }
    #endregion
}
