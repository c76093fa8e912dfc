using Torritix.ValbeRia.UnifiedConnectorModel;
using System;
using System.Collections.Generic;

namespace Torritix.ValbeRia.Connectors.RalveLia
{
    /// <summary>
    /// Represents a connection parameter collection
    /// </summary>
    public class QcConnectionParameterCollection : IEnumerable<QcConnectionParameter>
    {
        /// <summary>
        /// The connection parameters collection reference
        /// </summary>
        [NonSerialized]        
        private readonly IConnectionParameterCollection _internalCollection;

        /// <summary>
        /// Private so that instances come only from FromIConnectionParameterCollection, which maps
        /// a null source to a null wrapper instead of a wrapper around null.
        /// </summary>
        private QcConnectionParameterCollection(IConnectionParameterCollection col)
        {
            _internalCollection = col;
        }

        /// <summary>
        /// Gets the count of parameters in this collection
        /// </summary>
        public int Count
        {
            get { return _internalCollection.Count; }
        }

        /// <summary>
        /// Gets a parameter with the specified name
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public QcConnectionParameter this[string parameterName] 
        {
            // Each access builds a new wrapper around the underlying parameter, so two reads of
            // the same name need not return the same object.
            get { return QcConnectionParameter.FromIConnectionParameter(_internalCollection[parameterName]); }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator yields the underlying IConnectionParameter items, not
            // QcConnectionParameter wrappers as the generic enumerator does.
            return ((IEnumerable<IConnectionParameter>)_internalCollection).GetEnumerator();
        }

        IEnumerator<QcConnectionParameter> IEnumerable<QcConnectionParameter>.GetEnumerator()
        {
            // Wraps each parameter lazily as it is enumerated; nothing is cached between
            // enumerations.
            foreach (var parameter in (IEnumerable<IConnectionParameter>)_internalCollection)
            {
                yield return QcConnectionParameter.FromIConnectionParameter(parameter);
            }
        }

        /// <summary>
        /// Initializes a QcConnectionParameterCollection from the given IConnectionParameterCollection
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public static QcConnectionParameterCollection FromIConnectionParameterCollection(IConnectionParameterCollection col)
        {
            // A null input gives a null result, not an empty collection, so callers must check the
            // return value.
            if (col == null)
            {
                return null;
            }
            var res = new QcConnectionParameterCollection(col);
            return res;
        }

        /// <summary>
        /// Adds a connection parameter with the specified name and value to this collection
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameterValue"></param>
        /// <returns>Returns the newly created connection parameter</returns>
        public QcConnectionParameter Add(string parameterName, string parameterValue) 
        {
            // Returns a wrapper around whatever the underlying collection returns from Add.
            return QcConnectionParameter.FromIConnectionParameter(_internalCollection.Add(parameterName, parameterValue));
        }

        /// <summary>
        /// Checks if there is a parameter with the given name in this collection
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public bool Contains(string parameterName) 
        {
            return _internalCollection.Contains(parameterName);
        }

        /// <summary>
        /// Removes a parameter with the given name. Returns true if a matching parameter was found; false otherwise.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public bool Remove(string parameterName) 
        {
            return _internalCollection.Remove(parameterName);
        }
    }
}
