using System;using System.ServiceModel;using System.Collections.Generic;using Torritix.QuickConnect.UnifiedConnectorModel;
namespace Torritix.QuickConnect.ServiceModel
{
/// <summary>
/// Provides a set of services made available for the extensions
/// </summary>
public interface IQcExtensionServices
{
    /// <summary>
    /// Writes a debug statement to the runtime log
    /// </summary>
    /// <param name="text"></param>
    void WriteDebug(string text);
    /// <summary>
    /// Writes a error statement to the runtime log
    /// </summary>
    /// <param name="text"></param>
    void WriteError(string text);
    /// <summary>
    /// Writes a WriteObject statement to the runtime log
    /// </summary>
    /// <param name="item"></param>
    void WriteObject(object item);
    /// <summary>
    /// Writes a WriteVerbose statement to the runtime log
    /// </summary>
    /// <param name="text"></param>
    void WriteVerbose(string text);
    /// <summary>
    /// Writes a warning statement to the runtime log
    /// </summary>
    /// <param name="text"></param>
    void WriteWarning(string text);
    /// <summary>
    /// Returns an access object to the well known variables
    /// </summary>
    IQcWellKnownVars WellKnownVars{get;}
}
}
