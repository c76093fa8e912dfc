/*
 * Typed attribute holders that derive from QcAttribute. Each single-valued class keeps one value,
 * reports Count as 1, returns that value at index 0 and passes any other index on to the base
 * indexer, and enumerates it through SingleObjectEnumerator. Each multi-valued class wraps an
 * array: Count is the array length, the indexer reads the array directly, enumeration uses the
 * array's own enumerator, and the typed getter and ObjectValue return the last element. Every
 * constructor passes a QcAttributeType tag to the base class, which matches the typed getter the
 * class overrides. Both string variants also hold a private property that Base64-encodes on read
 * and decodes on write.
 */
using System;

namespace JalneBex.ConnectorModel
{
	#region Derived attribute types
	/* Each data type (String, Integer, Boolean, etc) needs a derived class of
	 * QcAttribute to hold the attribute values.  There are two versions of each:
	 * one for single-valued attributes and one for multi-valued attributes. */

	[Serializable]
	class QcStringAttribute : QcAttribute
	{
		/// <summary>
		/// Not readonly, because the Base64StringValue setter replaces the value after
		/// construction.
		/// </summary>
		string _value;

		public QcStringAttribute( string name, string value, QcAttributeOperation operation )
			: base( name, QcAttributeType.String, operation )
		{
			_value = value;
		}

        //Do not remove it. It serve the purpose of storing the string value as base64 encoded
        //in the xml file. In earlier version of ADP it is storing the base64 values rather than normal values.
        private string Base64StringValue
        {
            // Reading encodes the current text and writing decodes the incoming text into _value,
            // so writing back what was read restores the same string.
            get { return ConvertUtils.Base64EncodeString(_value); }
            set { _value = ConvertUtils.Base64DecodeString(value); }
        }

		public override string StringValue
		{
			get { return _value; }
		}

		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			// Only index 0 is answered here. Any other index falls through to QcAttribute's
			// indexer.
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			// Goes through StringValue, so this returns the same string the typed getter gives.
			get { return StringValue; }
		}
	}

	[Serializable]
	class QcBooleanAttribute : QcAttribute
	{
		/// <summary>
		/// Set once in the constructor and never changed afterwards.
		/// </summary>
		readonly bool _value;

		public QcBooleanAttribute( string name, Boolean value, QcAttributeOperation operation )
			: base( name, QcAttributeType.Boolean, operation )
		{
			_value = value;
		}

		public override Boolean BooleanValue
		{
			get { return _value; }
		}

		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			// When returned as Object, the bool is boxed into a new object on each call.
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			get { return BooleanValue; }
		}
	}

	[Serializable]
	class QcIntegerAttribute : QcAttribute
	{
		readonly int _value;

		public QcIntegerAttribute( string name, Int32 value, QcAttributeOperation operation )
			: base( name, QcAttributeType.Integer, operation )
		{
			_value = value;
		}

		public override int IntegerValue
		{
			get { return _value; }
		}

		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			// Same rule as the other single-valued types: index 0 gives the value and other
			// indices go to the base.
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			get { return IntegerValue; }
		}
	}

	[Serializable]
	class QcLargeIntegerAttribute : QcAttribute
	{
		readonly long _value;

		public QcLargeIntegerAttribute( string name, Int64 value, QcAttributeOperation operation )
			: base( name, QcAttributeType.LargeInteger, operation )
		{
			_value = value;
		}

		public override long LargeIntegerValue
		{
			get { return _value; }
		}

		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			// The long is boxed here, so callers must unbox it as long, not as int.
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			get { return LargeIntegerValue; }
		}
	}

	[Serializable]
	class QcDateTimeAttribute : QcAttribute
	{
		readonly System.DateTime _value;

		public QcDateTimeAttribute( string name, System.DateTime value, QcAttributeOperation operation )
			: base( name, QcAttributeType.DateTime, operation )
		{
			_value = value;
		}

		public override DateTime DateTimeValue
		{
			get { return _value; }
		}

		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			// Index 0 yields the stored DateTime unchanged, with no conversion or adjustment.
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			get { return DateTimeValue; }
		}
	}

	[Serializable]
	class QcBinaryAttribute : QcAttribute
	{
		readonly byte[] _value;

		public QcBinaryAttribute( string name, byte[] value, QcAttributeOperation operation )
			: base( name, QcAttributeType.Binary, operation )
		{
			// The caller's array reference is stored without a copy. BinaryValue, the indexer and
			// the enumerator all hand out this same array, so any change a caller makes to it
			// shows up here.
			_value = value;
		}

		public override byte[] BinaryValue
		{
			get { return _value; }
		}

		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			get { return BinaryValue; }
		}
	}

	[Serializable]
	class QcObjectReferenceAttribute : QcAttribute
	{
		/// <summary>
		/// The reference is held as a plain string but tagged ObjectReference, so type checks on
		/// the base tell it apart from QcStringAttribute.
		/// </summary>
		string _value;
		public QcObjectReferenceAttribute( string name, string value, QcAttributeOperation operation )
			: base( name, QcAttributeType.ObjectReference, operation )
		{
			_value = value;
		}

		public override string StringValue
		{
			// The reference is exposed through StringValue, the same getter string attributes use.
			get { return _value; }
		}
		public override int Count
		{
			get { return 1; }
		}

		public override Object this[ int index ]
		{
			get { return (index == 0) ? _value : base[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return new SingleObjectEnumerator( _value );
		}

		public override Object ObjectValue
		{
			// Returns the field directly rather than going through StringValue, although both give
			// the same string.
			get { return _value; }
		}
	}


	// Multi-valued versions of the above:

	[Serializable]
	class QcMVStringAttribute : QcAttribute
	{
		/// <summary>
		/// Not readonly, because the Base64StringValues setter swaps in a freshly decoded array.
		/// </summary>
		string[] _values;

		public QcMVStringAttribute( string name, String[] values, QcAttributeOperation operation )
			: base( name, QcAttributeType.String, operation )
		{
			// The caller's array is kept by reference, so later changes to it change this
			// attribute.
			_values = values;
		}

        //Do not remove it. It serve the purpose of storing the string values as base64 encoded
        //in the xml file. In earlier version of ADP it is storing the base64 values rather than normal values.
        private string[] Base64StringValues
        {
            get
            {
                // Encodes into a new array so that _values stays as plain text. For example, two
                // stored strings give two encoded strings in the same order.
                string[] values = new string[_values.Length];
                for (int i = 0; i < _values.Length; i++)
                {
                    values[i] = ConvertUtils.Base64EncodeString(_values[i]);
                }
                return values;
            }
            set
            {
                // The new array has the incoming length and each entry is decoded in place. A null
                // value throws at .Length before _values is replaced.
                string[] values = value;
                _values = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    _values[i] = ConvertUtils.Base64DecodeString(values[i]);
                }
            }
        }

		public override string StringValue
		{
			// Returns the last element: {"a","b","c"} gives "c". An empty array makes the index -1
			// and throws IndexOutOfRangeException.
			get { return _values[_values.Length - 1]; }
		}

		public override int Count
		{
			get { return _values.Length; }
		}

		public override Object this[ int index ]
		{
			// Unlike the single-valued types, there is no fallback to the base. An out-of-range
			// index throws from the array itself.
			get { return _values[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			// The array enumerator yields every element in stored order, boxed as Object.
			return _values.GetEnumerator();
		}

		public override Object ObjectValue
		{
			// Only the last value is returned here, not the array. Use the indexer or the
			// enumerator to see them all.
			get { return StringValue; }
		}
	}

	[Serializable]
	class QcMVBooleanAttribute : QcAttribute
	{
		readonly Boolean[] _values;

		public QcMVBooleanAttribute( string name, Boolean[] values, QcAttributeOperation operation )
			: base( name, QcAttributeType.Boolean, operation )
		{
			_values = values;
		}

		public override Boolean BooleanValue
		{
			// {true,false} gives false, because the last element wins.
			get { return _values[_values.Length - 1]; }
		}

		public override int Count
		{
			get { return _values.Length; }
		}

		public override Object this[ int index ]
		{
			// Returns the boxed bool at that position.
			get { return _values[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		public override Object ObjectValue
		{
			get { return BooleanValue; }
		}
	}

	[Serializable]
	class QcMVIntegerAttribute : QcAttribute
	{
		readonly Int32[] _values;

		public QcMVIntegerAttribute( string name, Int32[] values, QcAttributeOperation operation )
			: base( name, QcAttributeType.Integer, operation )
		{
			_values = values;
		}

		public override int IntegerValue
		{
			// {3,7,9} gives 9, while Count is 3 and this[0] is 3.
			get { return _values[_values.Length - 1]; }
		}

		public override int Count
		{
			get { return _values.Length; }
		}

		public override Object this[ int index ]
		{
			get { return _values[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		public override Object ObjectValue
		{
			get { return IntegerValue; }
		}
	}

	[Serializable]
	class QcMVLargeIntegerAttribute : QcAttribute
	{
		readonly Int64[] _values;

		public QcMVLargeIntegerAttribute( string name, Int64[] values, QcAttributeOperation operation )
			: base( name, QcAttributeType.LargeInteger, operation )
		{
			_values = values;
		}

		public override long LargeIntegerValue
		{
			// Same last-element rule. An empty array throws rather than returning 0.
			get { return _values[_values.Length - 1]; }
		}

		public override int Count
		{
			get { return _values.Length; }
		}

		public override Object this[ int index ]
		{
			get { return _values[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		public override Object ObjectValue
		{
			get { return LargeIntegerValue; }
		}
	}

	[Serializable]
	class QcMVDateTimeAttribute : QcAttribute
	{
		readonly System.DateTime[] _values;

		public QcMVDateTimeAttribute( string name, System.DateTime[] values, QcAttributeOperation operation )
			: base( name, QcAttributeType.DateTime, operation )
		{
			_values = values;
		}

		public override DateTime DateTimeValue
		{
			// The last DateTime in the array is the one returned, whatever order the dates are in.
			get { return _values[ _values.Length - 1 ]; }
		}

		public override int Count
		{
			get { return _values.Length; }
		}

		public override Object this[ int index ]
		{
			get { return _values[ index ]; }
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			// Elements are yielded in array order, not sorted by date.
			return _values.GetEnumerator();
		}

		public override Object ObjectValue
		{
			get { return DateTimeValue; }
		}
	}
	#endregion
}
