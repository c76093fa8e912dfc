/*
 * One shared zero-length array per element type, avoiding repeated allocations.
 */
namespace Torritix.QuickConnect.UnifiedConnectorModel.Internal
{
  public static class EmptyArray<T>
  {                               
    public static readonly T[] Instance = new T[0] ;
  }
}
