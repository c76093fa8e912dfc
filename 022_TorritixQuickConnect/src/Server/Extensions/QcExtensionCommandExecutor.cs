using System;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// The processing steps of an executor in the pipe: Begin configures the extension and starts
    /// its processing, Execute runs it for one pipe item, End ends its processing.
    /// </summary>
    internal partial class QcExtensionCommandExecutor
    {
        public void Begin()
        {
            ConfigureExtension();
            extension.BeginProcessing();
        }

        /// <summary>
        /// A failure of the extension is passed on with the name of the extension that failed.
        /// </summary>
        public void Execute(QcExtensionCommandPipeObject item)
        {
            try
            {
                ConfigureExtensionForItem(item);
                extension.ProcessRecord();
            }
            catch (Exception ex)
            {
                log.DebugException(errorString, ex);
                throw new ApplicationException(errorString, ex);
            }
        }

        public void End()
        {
            extension.EndProcessing();
        }
    }
}
