/*
 * Builds and takes apart composite object ids. Their table name joins a fixed marker, a domain
 * identifier and the real table name with '@', and their key values stay untouched. MakeXObjectKey
 * composes such an id, GetRealXObjectKey recovers the real table name, and IsSpecialXObjectKey
 * tells composite ids from plain ones by counting the parts.
 */
using System;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    public class DomainXObjectKey
    {
        #region Public Func

        /// <summary>
        /// 生成一个域的XObjectKey
        /// </summary>
        /// <param name="oldKey">objid.pk是原始的</param>
        /// <param name="domainIdent">一般是域名</param>
        /// <returns></returns>
        public static OimObjectId MakeXObjectKey(OimObjectId oldKey, string domainIdent)
        {
            if (oldKey == null)
            {
                throw new ArgumentNullException("oldKey");
            }
            if (domainIdent == null)
            {
                throw new ArgumentNullException("domainIdent");
            }

            // For domainIdent corp and table Person, the table name becomes the marker followed by
            // @corp@Person, and the keys are carried over unchanged.
            var tableName = String.Format("{0}{3}{1}{3}{2}", "B89B8BB5-F131-4a55-B38D-62C7AAF1C8D0",
                domainIdent, oldKey.TableName, Separator);
            return OimObjectId.Create(tableName, oldKey.Keys);
        }

        /// <summary>
        /// 获取真正的原始ObjectId,这个可用用于操作ass_domain
        ///
        /// 比如DomainXObjectKey.GetRealXObjectKey(objectid).XObjectKey 就是ass_domain的XObjectKey
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static OimObjectId GetRealXObjectKey(OimObjectId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (id == OimObjectId.Empty)
            {
                return id;
            }

            // Only a table name that splits into exactly three parts is treated as composite;
            // anything else is returned as given, so plain ids pass through.
            var subs = id.TableName.Split(new[] { Separator });
            if (subs.Length != 3)
            {
                return id;
            }
            else
            {
                // The third part is the real table name, which is rebuilt into an id with the same
                // keys.
                return OimObjectId.Create(subs[2], id.Keys);
            }
        }
        /// <summary>
        /// 获取真正的原始ObjectId,这个可用用于操作ass_domain
        ///
        /// 比如DomainXObjectKey.GetRealXObjectKey(objectid).XObjectKey 就是ass_domain的XObjectKey
        /// </summary>
        /// <param name="oldKey"></param>
        /// <returns></returns>
        public static string GetRealXObjectKey(string oldKey)
        {
            // Parses the key string into an id and returns the XObjectKey of the real id, so a
            // plain key comes back in its parsed form.
            var oldObjId = OimObjectId.Create(oldKey);
            return GetRealXObjectKey(oldObjId).XObjectKey;
        }
        #endregion

        /// <summary>
        /// 判断是否是合成过的XObjectKey
        /// </summary>
        public static bool IsSpecialXObjectKey(OimObjectId oldKey)
        {
            if (oldKey == null)
            {
                throw new ArgumentNullException("oldKey");
            }
            if (OimObjectId.Empty == oldKey)
            {
                return false;
            }

            // Only the part count is checked, not the marker, so any table name with exactly two
            // '@' counts as composite.
            string[] subs = oldKey.TableName.Split(new[] { Separator });
            if (subs == null || subs.Length != 3) 
                return false;
            return true;
        }

        #region Private Data
        private const char Separator = '@';
        #endregion
    }
}
