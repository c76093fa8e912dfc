/*
 * Wraps an IConnectionParameter so its Name, IsEncrypted and Value are exposed through this type,
 * with writes to Value passed straight to the wrapped object. The constructor is private, so
 * FromIConnectionParameter is the only way to create one.
 */
using System;
using Torritix.QuickConnect.Connectors.RalveLia.ImportConnectionParameters;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
  [Serializable]
  public class QcConnectionParameter
  {
    /// <summary>
    /// Left out of serialization even though the class is marked Serializable.
    /// </summary>
    [NonSerialized]
    private readonly IConnectionParameter _parameter;

    private QcConnectionParameter(IConnectionParameter par)
    {
      if (par == null)
      {
        throw new ArgumentNullException("par");
      }
      this._parameter = par;
    }

    public bool IsEncrypted
    {
      get { return _parameter.IsEncrypted; }
    }

    public string Name
    {
      get { return _parameter.Name; }
    }

    public string Value
    {
      get { return _parameter.Value; }
      set { _parameter.Value = value; }
    }

    public static QcConnectionParameter FromIConnectionParameter(IConnectionParameter par)
    {
      QcConnectionParameter result = new QcConnectionParameter(par);
      return result;
    }
  }
}
