/*
 * Declares a session-bound contract for setting an object's password given the old one, or
 * resetting it without it, plus a client that forwards each call. Each client method writes a "{"
 * debug line on entry and a "}" one on exit. It also logs any exception at debug level and
 * rethrows it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace JalneBex.ServiceModelPublic
{
  [ServiceContract(SessionMode = SessionMode.Required, Namespace = "JalneBex.ServiceModelPublic.IQCPasswordSyncServiceContract")]
  public interface IQCPasswordSyncServiceContract
  {
    [OperationContract]
    bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage);

    [OperationContract]
    bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage);
  }

  public class QCPasswordSyncServiceClient : ClientBase<IQCPasswordSyncServiceContract>, IQCPasswordSyncServiceContract
  {
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    public QCPasswordSyncServiceClient() { }

    public QCPasswordSyncServiceClient(string endpointConfigurationName) : 
      base(endpointConfigurationName) { }

    public QCPasswordSyncServiceClient(string endpointConfigurationName, string remoteAddress) : 
      base(endpointConfigurationName, remoteAddress) { }

    public QCPasswordSyncServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
      base(endpointConfigurationName, remoteAddress) { }

    public QCPasswordSyncServiceClient(Binding binding, EndpointAddress remoteAddress) : 
      base(binding, remoteAddress) { }

    /// <summary>
    /// Only the markers and any exception reach the logger; qcObject and the password arguments are
    /// never passed to it.
    /// </summary>
    public bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage)
    {
      log.Debug("{");
      try
      {
        return Channel.SetObjectPassword(qcObject, oldPassword, newPassword, out errorMessage);
      }
      catch (Exception ex)
      {
        // throw; rethrows the same exception object with its original stack trace, so callers see
        // the WCF fault or communication error unchanged; the finally block still writes "}"
        // afterwards.
        log.DebugException(String.Empty, ex);
        throw;
      }
      finally
      {
        log.Debug("}");
      }
    }

    public bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage)
    {
      log.Debug("{");
      try
      {
        return Channel.ResetObjectPassword(qcObject, newPassword, out errorMessage);
      }
      catch (Exception ex)
      {
        log.DebugException(String.Empty, ex);
        throw;
      }
      finally
      {
        log.Debug("}");
      }
    }
  }
}
