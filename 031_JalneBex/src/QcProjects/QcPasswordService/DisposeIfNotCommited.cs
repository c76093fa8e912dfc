using NLog;
using NLog.LayoutRenderers;
using JalneBex.Common;
using System;

namespace JalneBex.QcProjects.QcPasswordService
{
  /// <summary>
  /// A helper class used in factories, creates object and disposes it on exception;
  /// used like this:
  /// using (var item = DisposeIfNotCommited.Create())
  /// {
  ///   // do something that can fail with exception
  ///   item.Commit();
  /// }
  /// return item;
  /// </summary>
  internal class DisposeIfNotCommited<T> : IDisposable where T: class, IDisposable 
  {
    static readonly Logger log = LogManager.GetCurrentClassLogger();
    private bool commited = false;
    private T item;

    private DisposeIfNotCommited(T item)
    {
      this.item = item;
    }

    public static DisposeIfNotCommited<T> Create(T item)
    {
      try
      {
        return new DisposeIfNotCommited<T>(item);
      }
      catch
      {
        // The constructor only stores a field, so this path mainly guards against allocation
        // failure; the item is disposed so the caller does not leak it.
        item.TryDispose();
        throw;
      }
    }

    public void Commit()
    {
      commited = true;
    }

    public T Item { get { return item; } }

    public void Dispose()
    {
      // After Commit the item belongs to the caller and must survive the using block; otherwise it
      // is disposed once and the field cleared so a second Dispose does nothing.
      if (!commited)
      {
        if (item != null) item.TryDispose();
        item = null;
      }
    }
  }
}
