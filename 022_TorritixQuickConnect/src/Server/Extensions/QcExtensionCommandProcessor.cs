using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Provides extension piping functionality
    /// </summary>
    public class QcExtensionCommandProcessor : IDisposable
    {
        private List<QcExtensionCommandPipe> pipes = new List<QcExtensionCommandPipe>();

        /// <summary>
        /// Returns an extension pipe
        /// </summary>
        /// <param name="extensionCommand">extension command</param>
        /// <returns>pipe</returns>
        public QcExtensionCommandPipe GetPipe(ExtensionCommand extensionCommand)
        {
            return GetPipe(new ExtensionCommand[] { extensionCommand });
        }

        /// <summary>
        /// Returns an extension pipe
        /// </summary>
        /// <param name="extensionCommands">extension commands in order of execution in the pipe</param>
        /// <returns>pipe</returns>
        public QcExtensionCommandPipe GetPipe(ExtensionCommand[] extensionCommands)
        {
            // Pipes are reused when the command sequence matches element by element, so one pipe,
            // already begun, serves repeated requests.
            QcExtensionCommandPipe foundPipe = pipes.FirstOrDefault(p => p.ExtensionCommands.SequenceEqual(extensionCommands));
            if (foundPipe == null)
            {
                foundPipe = new QcExtensionCommandPipe(extensionCommands);
                // Pipes are kept until Dispose, so each distinct command sequence keeps its
                // extensions alive for the processor's lifetime.
                pipes.Add(foundPipe);
            }

            return foundPipe;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            foreach (QcExtensionCommandPipe pipe in pipes)
            {
                // Each pipe is disposed in its own guard so one failing pipe does not keep the
                // others from being disposed.
                ExceptionUtils.TryDispose(pipe);
            }
            pipes.Clear();
        }
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
