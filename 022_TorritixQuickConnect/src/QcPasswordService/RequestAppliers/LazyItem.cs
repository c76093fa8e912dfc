using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
	class LazyItem<T>
	{
		private Func<T> tProvider;
		private T t = default(T);

		public LazyItem(T t)
		{
			this.t = t;
		}

		public LazyItem(Func<T> tProvider)
		{
			this.tProvider = tProvider;
		}

		public T Item
		{
			get
			{
				// With a provider, a stored value equal to default(T) counts as unset, so the provider
				// is called again on the next read.
				if (tProvider == null || !EqualityComparer<T>.Default.Equals(t, default(T)))
				{
					return t;
				}
				
				t = tProvider();
				return t;
			}
		}
	}
}
