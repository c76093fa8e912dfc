/*
 * Internal factory that opens a file appender for a file name and creation parameters.
 */
namespace NLog.Internal.FileAppenders
{
    internal interface IFileAppenderFactory
    {
        BaseFileAppender Open(string fileName, ICreateFileParameters parameters);
    }
}
