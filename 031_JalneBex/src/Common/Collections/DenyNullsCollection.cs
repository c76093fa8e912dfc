/*
 * Collections that check each element before it enters. ValidateItemsCollection sends constructor
 * input, inserts and replacements through an abstract ValidateItem hook. DenyNullsCollection
 * implements that hook by rejecting null references with ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalneBex.Common.Collections
{
    public abstract class ValidateItemsCollection<T>: Collection<T>
    {
        public ValidateItemsCollection()
        { }

        /// <summary>
        /// The Collection base wraps the given list rather than copying it, so items are checked
        /// only after wrapping. A throw here aborts construction, and later changes made directly
        /// to the passed list skip validation.
        /// </summary>
        public ValidateItemsCollection(IList<T> list)
            : base(list)
        {
            foreach (T item in list)
            {
                this.ValidateItem(item);
            }
        }

        protected abstract void ValidateItem(T item);

        protected override void InsertItem(int index, T item)
        {
            ValidateItem(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            ValidateItem(item);
            base.SetItem(index, item);
        }
    }

    public class DenyNullsCollection<T> : ValidateItemsCollection<T>
    {
        public DenyNullsCollection()
        { }
        
        public DenyNullsCollection(IList<T> list)
            : base(list)
        { }

        protected override void ValidateItem(T item)
        {
            // ReferenceEquals against null works for any T; a value-type item is boxed and never
            // null, so it always passes.
            if (object.ReferenceEquals(item, null))
            {
                throw new ArgumentNullException("item");
            }
        }
    }
}
