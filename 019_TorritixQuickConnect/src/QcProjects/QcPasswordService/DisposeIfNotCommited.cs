/*
 * Holds a disposable item and disposes it on Dispose unless Commit was called first. A using block
 * therefore releases the item on failure but hands it over on success.
 */
using System;
using Torritix.QuickConnect.Common;
using NLog;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
  internal class DisposeIfNotCommited<T> : IDisposable
    where T: class, IDisposable
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private T item;
    private bool commited;

    public static DisposeIfNotCommited<T> Create(T item)
    {
      try
      {
        return new DisposeIfNotCommited<T>(item);
      }
      catch
      {
        // If wrapping fails, the item is disposed before the exception is rethrown, so it is not
        // left open.
        ExceptionUtils.TryDispose(item);
        throw;
      }
    }

    private DisposeIfNotCommited(T item)
    {
      this.item = item;
    }

    public void Commit()
    {
      commited = true;
    }

    public T Item
    {
      get
      {
        return item;
      }
    }

    public void Dispose()
    {
      if (!commited)
      {
        if (item != null)
          ExceptionUtils.TryDispose(item);

        item = null;
      }
    }
  }
}
