/*
 * Holds one object read from the database as an id plus a name-to-value attribute bag, with
 * display name, parent path and object class stored under reserved keys in that same bag.
 */
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
	public class OimSimpleObject
	{
		#region Fields & properties 

		private readonly OimObjectId _id;
		private readonly Dictionary<string, object> _attributes;

		#endregion

		#region Begin & end 

		public OimSimpleObject(OimObjectId id)
		{
			if (id == null)
			{
				throw new ArgumentException("id");
			}

			_id = id;
			// Keys compare case-insensitively, so "Name" and "name" address the same attribute.
			_attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		}

		public OimSimpleObject(OimObjectId id, string displayName)
			:
			this(id)
		{
			DisplayName = displayName;
		}

		#endregion

		#region Methods & private 

		public OimObjectId Id
		{
			get
			{
				return _id;
			}
		}

		public Dictionary<string, object> Attributes
		{
			get
			{
				return _attributes;
			}
		}

		public object this[string name]
		{
			get
			{
				object value;
				// A missing key leaves value null, so reading an absent attribute yields null
				// instead of throwing.
				_attributes.TryGetValue(name, out value);

				return value;
			}
			set
			{
				_attributes[name] = value;
			}
		}

		public string DisplayName
		{
			get
			{
                return this["__oimDisplayName__"] as string;
			}
			private set
			{
                this["__oimDisplayName__"] = value;
			}
		}

        public string ParentPath
        {
            get
            {
                return this["__oimParentPath__"] as string;
            }
        }

		public string ObjectClass
		{
			get
			{
                string oclass = this["__oimObjectClass__"] as string;
				// Falls back to the id's table name when no class was stored or the stored one is
				// empty.
				if (string.IsNullOrEmpty(oclass))
				{
					oclass = _id.TableName;
				}

				return oclass;
			}
		}

		#endregion
	}
}
