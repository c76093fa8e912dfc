/*
 * Caches schema read from connections, keyed by connection id together with the connection
 * parameters, so one connection used with different parameters gets separate entries. Each entry
 * holds a class list and per-class attribute lists, and the entries sit in a least-recently-used
 * cache whose size counts classes and attributes. Every public method locks the instance and
 * builds a ConnectionCacheId that is matched through CompareCasheIds. Setting classes replaces the
 * whole entry and drops its cached attributes, while setting attributes adds to an existing entry
 * or creates one that has no classes yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Torritix.QuickConnect.Common.Collections;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Common;

namespace Torritix.QuickConnect.UI
{
	internal class SchemaCache: IConnectionsSchemaCache
	{
		public bool TryGetCachedConnectionSchemaClasses(Connection connection, IConnectionParameterCollection connectionParameters, out ClassSchemaCollection cachedSchemaClasses)
		{
			bool result;
			// All four public methods lock on this instance, so lookups and updates from several
			// threads take turns.
			lock(this)
			{
				result = false;
				cachedSchemaClasses = null;
				// The lookup key wraps the caller's parameter collection directly, since it is
				// only compared and never stored.
				ConnectionCacheId connectionCacheId = new ConnectionCacheId(connection.Id, connectionParameters);

				ConnectionSchemaCache connectionSchemaCache;
				// An entry created by SetCachedConnectionSchemaAttributes alone has
				// HasSchemaClasses false, so it counts as a miss here even though the entry
				// exists.
				if(_connectionsSchemaCache.TryGetItem(connectionCacheId, out connectionSchemaCache) && connectionSchemaCache.HasSchemaClasses)
				{
					cachedSchemaClasses = connectionSchemaCache.CashedSchemaClasses;
					result = true;
				}
			}
			return result;
		}

		public bool TryGetCachedConnectionSchemaAttributes(Connection connection, IConnectionParameterCollection connectionParameters, string className, out AttributeSchemaCollection cachedSchemaAttributes)
		{
			bool result;
			lock(this)
			{
				ConnectionCacheId connectionCacheId = new ConnectionCacheId(connection.Id, connectionParameters);
				cachedSchemaAttributes = null;
				ConnectionSchemaCache konnectionSchemaCache = null;
				// Succeeds only when both the entry and the class are found; class names match
				// ignoring case, so "User" and "user" hit the same list, and unlike the class
				// lookup this does not require HasSchemaClasses.
				result = _connectionsSchemaCache.TryGetItem(connectionCacheId, out konnectionSchemaCache) &&
					konnectionSchemaCache.CashedSchemaAttributes.TryGetValue(className, out cachedSchemaAttributes);				
			}
			return result;
		}

		public void SetCachedConnectionSchemaClasses(Connection connection, IConnectionParameterCollection connectionParameters, ClassSchemaCollection schemaClasses)
		{
			lock(this)
			{
				// The stored key is built on a clone of the parameters rather than on the caller's
				// collection object.
				ConnectionCacheId connectionCacheId = new ConnectionCacheId(connection.Id, connectionParameters.Clone());
				// Removing first discards the old entry together with all of its cached
				// attributes, so the new entry holds only the given classes.
				_connectionsSchemaCache.Remove(connectionCacheId);
				ConnectionSchemaCache konnectionSchemaCache = new ConnectionSchemaCache(connectionCacheId);
				konnectionSchemaCache.SetSchemaClasses(schemaClasses);
				_connectionsSchemaCache.Add(konnectionSchemaCache);
			}
		}

		public void SetCachedConnectionSchemaAttributes(Connection connection, IConnectionParameterCollection connectionParameters, string className, AttributeSchemaCollection schemaAttributes)
		{
			lock(this)
			{
				ConnectionCacheId connectionCacheId = new ConnectionCacheId(connection.Id, connectionParameters.Clone());
				ConnectionSchemaCache konnectionSchemaCache = null;
				if(!_connectionsSchemaCache.TryGetItem(connectionCacheId, out konnectionSchemaCache))
				{
					konnectionSchemaCache = new ConnectionSchemaCache(connectionCacheId);
					_connectionsSchemaCache.Add(konnectionSchemaCache);
				}
				// Remove then Add overwrites any earlier list for this class; Dictionary.Add alone
				// would throw on an existing key.
				konnectionSchemaCache.CashedSchemaAttributes.Remove(className);
				konnectionSchemaCache.CashedSchemaAttributes.Add(className, schemaAttributes);
			}
		}

		private static bool CompareCasheIds(ConnectionCacheId arg1, ConnectionCacheId arg2)
		{
			return arg1.ConnectionId.Equals(arg2.ConnectionId) && IsConnectionParametersEquals(arg1.ConnectionParameters, arg2.ConnectionParameters);
		}

		/// <summary>
		/// Parameters match when both have the same count and every name in first exists in second
		/// with the same IsEncrypted flag and an ordinal, case-sensitive equal Value; order does
		/// not matter, so {Host=a, Port=1} matches {Port=1, Host=a}, but {Host=a} does not match
		/// {Host=A}.
		/// </summary>
		private static bool IsConnectionParametersEquals(IConnectionParameterCollection first, IConnectionParameterCollection second)
		{
			if(first.Count != second.Count)
			{
				return false;
			}
			foreach(var param in first)
			{
				if(!second.Contains(param.Name))
				{
					return false;
				}

				var param2 = second[param.Name];
				if(param.IsEncrypted != param2.IsEncrypted || !string.Equals(param.Value, param2.Value))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// ConnectionCacheId does not override Equals, so this comparer is what lets two separately
		/// built keys find the same entry.
		/// </summary>
		private readonly ConnectionSchemaCacheCollection _connectionsSchemaCache = new ConnectionSchemaCacheCollection(
			new FuncEqualityComparer<ConnectionCacheId>(CompareCasheIds));

		// the cost of an item is the sum of the number of entries in its
		// collections. the max cost is 500,000.
		private class ConnectionSchemaCacheCollection: LeastRecentlyUsedReplacementCache<ConnectionCacheId, ConnectionSchemaCache>
		{
			public ConnectionSchemaCacheCollection(IEqualityComparer<ConnectionCacheId> comparer)
			: base(comparer)
			{
				MaximumSize = 500000;
			}

			/// <summary>
			/// Example: an entry with 40 classes and cached attributes for two classes of 25 and 10
			/// attributes costs 40 + 35 = 75.
			/// </summary>
			protected override int GetItemCost(ConnectionSchemaCache item)
			{
				return item.CashedSchemaClasses.Count +
					item.CashedSchemaAttributes.Values.Aggregate(0, (int total, AttributeSchemaCollection attributes) => total + attributes.Count);
			}

			protected override ConnectionCacheId GetKeyForItem(ConnectionSchemaCache item)
			{
				return item.ConnectionCacheId;
			}
		}

		private class ConnectionSchemaCache
		{
			public ConnectionSchemaCache(ConnectionCacheId cacheId)
			{
				this._connectionCacheId = cacheId;
			}

			public ConnectionCacheId ConnectionCacheId
			{
				get
				{
					return this._connectionCacheId;
				}
			}

			public ClassSchemaCollection CashedSchemaClasses
			{
				get
				{
					return _cashedSchemaClasses;
				}
			}
			
			public IDictionary <string, AttributeSchemaCollection> CashedSchemaAttributes
			{
				get
				{
					return _cashedSchemaAttributes;
				}
			}
			/// <summary>
			/// New classes invalidate the per-class attribute lists, so they are cleared along with
			/// setting the flag.
			/// </summary>
			public void SetSchemaClasses(ClassSchemaCollection schemaClasses)
			{
				_cashedSchemaClasses = schemaClasses;
				HasSchemaClasses = true;
				_cashedSchemaAttributes.Clear();
			}

			public bool HasSchemaClasses { get; private set; }

			private readonly ConnectionCacheId _connectionCacheId;
			/// <summary>
			/// Starts as an empty collection, so GetItemCost can count it on entries that have only
			/// attributes.
			/// </summary>
			private ClassSchemaCollection _cashedSchemaClasses = new ClassSchemaCollection();
			private IDictionary <string, AttributeSchemaCollection> _cashedSchemaAttributes = new Dictionary<string, AttributeSchemaCollection>(
				StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Holds the id and parameter collection as given; equality is decided only by the cache's
		/// comparer.
		/// </summary>
		private class ConnectionCacheId
		{
			public ConnectionCacheId(Guid connectionId, IConnectionParameterCollection connectionParameters)
			{
				_connectionId = connectionId;
				_connectionParameters = connectionParameters;
			}

			public Guid ConnectionId
			{
				get
				{
					return this._connectionId;
				}
			}

			public IConnectionParameterCollection ConnectionParameters
			{
				get
				{
					return this._connectionParameters;
				}
			}			
			
			private IConnectionParameterCollection _connectionParameters;
			private readonly Guid _connectionId;
		}
	}
}
