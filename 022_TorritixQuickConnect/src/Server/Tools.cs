using System;
using System.Collections.Generic;
using static Torritix.QuickConnect.Server.Managers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Common;
using NLog;

namespace Torritix.QuickConnect.Server
{
    public static class Tools
    {
        private readonly static Logger log= LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Applies command-line options: prints help text or saves the configuration and execution
        /// database settings to the registry. A null array throws; unknown keys are ignored.
        /// </summary>
        public static void ProcessCommandLine(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            CmdLineWrapper wrapper = new CmdLineWrapper(args);
            wrapper.ParseCommandLine();

            // Keys are handled in the order the wrapper reports them, so help and database
            // settings can be combined in one call.
            foreach (ECmdLineParameters key in wrapper.ParameterKeys)
            {
                switch (key)
                {
                    case ECmdLineParameters.Help:
                        {
                            // For Help the parsed value is the help text itself, so the cast to
                            // string relies on the parser storing text under this key.
                            Console.WriteLine((string)wrapper[key]);
                        }
                        break;

                    case ECmdLineParameters.DBInfoQCConfiguration:
                        {
                            // The value must be a DbConfig built by the parser; any other type
                            // makes this cast throw and stops processing of later keys.
                            Managers.RegistrySettingsManager.SaveConfigurationDbConfig((DbConfig)wrapper[key]);
                        }
                        break;

                    case ECmdLineParameters.DBInfoQCExecutionData:
                        {
                            Managers.RegistrySettingsManager.SaveExecutionDbConfig((DbConfig)wrapper[key]);
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Wraps an enumerable items using a asynchronous iterator for improved performance.
        /// </summary>
        /// <typeparam name="T">The type of items in the source sequence.</typeparam>
        /// <param name="src">The source items.</param>
        /// <param name="useThreadPool">A value indicating whether to the thread pool for iterating.</param>
        /// <param name="bufferSize">The buffer size if <paramref name="useThreadPool"/> is true.</param>
        /// <returns>The asynchronous iterator.</returns>
        public static System.Collections.Generic.IEnumerable<T> WrapWithAsyncIterator<T>(this System.Collections.Generic.IEnumerable<T> src, bool useThreadPool, int bufferSize = 1000) where T : class
        {
            // Iteration is deferred to the returned iterator; bufferSize only matters when
            // useThreadPool is true.
            return new InternalAsyncIterator<T>(src)
            {
                UseThreadPool = useThreadPool,
                BufferSize = bufferSize
            };
        }

    }
}
