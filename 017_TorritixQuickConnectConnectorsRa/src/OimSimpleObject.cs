/*
 * Wraps connector-model connection parameters and their collection in thin views that hold no
 * state of their own. Every property reads from the wrapped IConnectionParameter, and the Value
 * setter writes back to it, so a change made through a wrapper is seen by the underlying
 * collection. Each indexer lookup, each Add result and each generic enumeration step builds a
 * fresh wrapper through FromIConnectionParameter.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
	[Serializable]
	public class QcConnectionParameter
	{
		[NonSerialized]
		private readonly IConnectionParameter _parameter;

		private QcConnectionParameter(IConnectionParameter par)
		{
			// A null parameter is rejected here, so if the inner indexer returns null for an
			// unknown name, the outer indexer throws ArgumentNullException instead of returning
			// null.
			if (par == null)
			{
				throw new ArgumentNullException("par");
			}

			_parameter = par;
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
			var connParameter = new QcConnectionParameter(par);
			return connParameter;
		}
	}

	public class QcConnectionParameterCollection : IEnumerable<QcConnectionParameter>
	{
		[NonSerialized]
		private readonly IConnectionParameterCollection _internalCollection;

		private QcConnectionParameterCollection(IConnectionParameterCollection col)
		{
			_internalCollection = col;
		}

		public Int32 Count
		{
			get { return _internalCollection.Count; }
		}

		public QcConnectionParameter this[String parameterName]
		{
			get { return QcConnectionParameter.FromIConnectionParameter(_internalCollection[parameterName]); }
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator is the inner collection's own, so it yields
			// IConnectionParameter items rather than wrappers.
			return _internalCollection.GetEnumerator();
		}

		IEnumerator<QcConnectionParameter> IEnumerable<QcConnectionParameter>.GetEnumerator()
		{
			foreach (IConnectionParameter par in (IEnumerable<IConnectionParameter>)_internalCollection)
			{
				yield return QcConnectionParameter.FromIConnectionParameter(par);
			}
		}

		public static QcConnectionParameterCollection FromIConnectionParameterCollection(IConnectionParameterCollection col)
		{
			// A null collection maps to null rather than throwing, unlike the single-parameter
			// factory.
			if (col == null)
			{
				return null;
			}

			var connParameterCollection = new QcConnectionParameterCollection(col);
			return connParameterCollection;
		}

		public QcConnectionParameter Add(String parameterName, String parameterValue)
		{
			return QcConnectionParameter.FromIConnectionParameter(_internalCollection.Add(parameterName, parameterValue));
		}

		public Boolean Contains(String parameterName)
		{
			return _internalCollection.Contains(parameterName);
		}

		public Boolean Remove(String parameterName)
		{
			return _internalCollection.Remove(parameterName);
		}
	}
}
