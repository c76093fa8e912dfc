/*
 * Pairs a VI.DB.DbObjectKey with its XML string form, so an object can be identified either way.
 * Instances come only from the Create overloads, which return the shared Empty instance for null
 * or empty input. Identity rests on the XML string alone: equality and hashing compare it
 * ordinally and ignoring case, so ids built by different overloads match when their XML matches.
 */
using System;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class OimObjectId
    {
        /// <summary>
        /// Shared sentinel for a missing id; its XML key is an empty string and its DbObjectKey a
        /// default one.
        /// </summary>
        public static readonly OimObjectId Empty;

        static OimObjectId()
        {
            Empty = new OimObjectId();
            // Replaces the null set by the private constructor, so ToString, equality and hashing
            // of Empty work on a string.
            Empty._xObjectKey = String.Empty;
        }

        private OimObjectId()
        {
            _xObjectKey = null;
            _dbKey = new VI.DB.DbObjectKey();
        }

        private OimObjectId(string xObjectKey)
        {
            _xObjectKey = xObjectKey;
            _dbKey = new VI.DB.DbObjectKey();
            // The caller's XML text is kept as given, so equality compares that text, not a
            // re-serialized form.
            _dbKey.FillFromXml(xObjectKey);
        }

        private OimObjectId(string tableName, string pk)
        {
            _dbKey = new VI.DB.DbObjectKey(tableName, pk);
            _xObjectKey = _dbKey.ToXmlString();
        }

        private OimObjectId(string tableName, string[] keys)
        {
            _dbKey = new VI.DB.DbObjectKey(tableName, keys);
            _xObjectKey = _dbKey.ToXmlString();
        }
        
        private OimObjectId(VI.DB.DbObjectKey key)
        {
            _dbKey = key;
            _xObjectKey = _dbKey.ToXmlString();
        }

        public static OimObjectId Create(string xObjectKey)
        {
            if (String.IsNullOrEmpty(xObjectKey))
                return Empty;
            return new OimObjectId(xObjectKey);
        }

        public static OimObjectId Create(string tableName, string pk)
        {
            // Only a null pk is rejected; an empty pk still builds a key.
            if (String.IsNullOrEmpty(tableName) || pk == null)
                return Empty;
            return new OimObjectId(tableName, pk);
        }

        public static OimObjectId Create(string tableName, string[] keys)
        {
            if (String.IsNullOrEmpty(tableName) || keys == null)
                return Empty;
            return new OimObjectId(tableName, keys);
        }

        public static OimObjectId Create(VI.DB.DbObjectKey key)
        {
            // A non-null key that reports IsEmpty also maps to Empty.
            if (key == null || key.IsEmpty)
                return Empty;
            return new OimObjectId(key);
        }

        private string _xObjectKey;
        public string TableName
        {
            get { return _dbKey.Tablename; }
        }
        
        public string PK
        {
            get { return _dbKey.KeyWithoutTable; }
        }

        public string[] Keys
        {
            get { return _dbKey.Keys; }
        }

        public string XObjectKey
        {
            get { return _xObjectKey; }
        }

        private readonly VI.DB.DbObjectKey _dbKey;
        public VI.DB.DbObjectKey DbObjectKey
        {
            get { return _dbKey; }
        }

        public static bool operator == (OimObjectId obj1, OimObjectId obj2)
        {
            // The casts to object stop this operator from calling itself.
            if ((object)obj1 == null && (object)obj2 == null)
                return true;
            // Two non-null ids are equal when their XML keys match ignoring case, such as keys
            // differing only in letter case.
            if ((object)obj1 != null && (object)obj2 != null)
                if (String.Equals(obj1.XObjectKey, obj2.XObjectKey, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public static bool operator !=(OimObjectId obj1, OimObjectId obj2)
        {
            return !(obj1 == obj2);
        }
        
        public static bool IsNullOrEmpty(OimObjectId id)
        {
            // Uses the overloaded ==, so any id whose XML key is empty counts as empty, not just
            // the Empty instance.
            if (id == null || id == Empty)
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            // A non-OimObjectId argument becomes null here, so the result is false.
            return (this == obj as OimObjectId);
        }

        public override string ToString()
        {
            return XObjectKey;
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparison as ==, so equal ids give equal hash codes.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(_xObjectKey);
        }
    }
}
