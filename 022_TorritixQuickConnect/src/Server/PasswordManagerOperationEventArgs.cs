/*
 * Carries read-only details of a password operation for event handlers: the operation, the target
 * connected system, and the target object's id and type, plus an optional message.
 */
using System;
using Torritix.QuickConnect.ServerCommon;

namespace Torritix.QuickConnect.Server
{
  public class PasswordManagerOperationEventArgs : EventArgs
  {
    private readonly PasswordOperation passwordOperation;
    private readonly string message;
    private readonly string targetConnectedSystem;
    private readonly string targetObjectId;
    private readonly string targetObjectType;

    /// <summary>
    /// Leaves Message null; the five-argument overload attaches text.
    /// </summary>
    public PasswordManagerOperationEventArgs(PasswordOperation passwordOperation, string targetConnectedSystem,
                                             string targetObjectId, string targetObjectType)
    {
      this.passwordOperation = passwordOperation;
      this.targetConnectedSystem = targetConnectedSystem;
      this.targetObjectId = targetObjectId;
      this.targetObjectType = targetObjectType;
    }

    /// <summary>
    /// Chains to the four-argument constructor, so every other field is set the same way, then adds
    /// the message.
    /// </summary>
    public PasswordManagerOperationEventArgs(PasswordOperation passwordOperation, string targetConnectedSystem, string targetObjectId, string targetObjectType, string message)
      : this(passwordOperation, targetConnectedSystem, targetObjectId, targetObjectType)
    {
      this.message = message;
    }

    public PasswordOperation PasswordOperation
    {
      get { return passwordOperation; }
    }

    public string Message { get { return message; } }

    public string TargetConnectedSystem
    {
      get { return targetConnectedSystem; }
    }

    public string TargetObjectId
    {
      get { return targetObjectId; }
    }

    public string TargetObjectType
    {
      get { return targetObjectType; }
    }
  }
}
