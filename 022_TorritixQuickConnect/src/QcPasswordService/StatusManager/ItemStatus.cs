/*
 * Status holding one item status of type T, along with Items and Errors counters, on top of the
 * completion flags of SequentialStatus.
 */
using System.Linq;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
    internal class ItemStatus<T> : SequentialStatus where T : Status
    {
        public T Item { get; set; }

        public int Items;
        public int Errors;

        public ItemStatus()
        {
        }

        public ItemStatus(ItemStatus<T> from)
            : base(from)
        {
            Items = from.Items;
            Errors = from.Errors;
            // A null Item stays null; otherwise the copy holds the result of Item's own Clone
            // rather than the same reference.
            if (from.Item != null)
                Item = (T)from.Item.Clone();
        }

        public override Status Clone()
        {
            return new ItemStatus<T>(this);
        }
    }
}
