/*
 * Performs create, modify, delete, get and search on database objects through one IConnection,
 * turning request contexts into single-object loads and saves or into collection queries, and
 * returning OimSimpleObject results. Each public operation first writes its FullSync flag into the
 * connection variables, runs the context's attribute handlers before and after the database work,
 * and splits requested names into plain columns and multi-value attributes. Multi-value attributes
 * go through OimMnOperations only after InitMnOperations has been called; until then every name is
 * treated as a plain column. Create and Modify finish by calling Get again for any requested
 * attributes the result still lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Torritix.QuickConnect.UnifiedConnectorModel;

using NLog;

using VI.Base;
using VI.DB;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
	/// <summary>
	/// All parameters like DbObjectKeys, table names, attribute names cames with camel case representation (Describing style).
	/// Example of correct names: UID_Person, CentralAccount, LastName, etc.
	/// </summary>
	public class OimOperations
	{
		private static NLog.Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Shared by every operation; SetFullSync changes its Variables, so the flag from the last
		/// call stays set for later calls.
		/// </summary>
		private readonly IConnection _connection;

		/// <summary>
		/// Used only as the default flag for Lookup; every other operation takes FullSync from its
		/// context.
		/// </summary>
		private readonly bool _fullSync;
		//If null then multi-value attributes for whole schema are disabled
		private OimMnOperations _mnOps;

		public OimOperations(IConnection connection, bool fullSync)
		{
			_connection = connection;
			_fullSync = fullSync;
		}

		public void InitMnOperations(IMnOimSchema schema)
		{
			// Only the first call takes effect; later calls keep the existing schema even when a
			// different one is passed.
			if (IsMnInited)
			{
				return;
			}

			_mnOps = new OimMnOperations(schema);
		}

		public bool DefaultFullSync
		{
			get { return _fullSync; }
		}

		/// <summary>
		/// If attributeName is decoded as Multi-Value attribute, then 
		/// return different than null value, otherwise returns null.
		/// </summary>
		/// <remarks>
		/// If attributeName is Multi-Value attribute, then it's might be name with prefix.
		/// </remarks>
		/// <param name="attributeName">Multi-Valued attribute name. (For example Primary, Child, Parent).</param>
		/// <returns></returns>
		public MnAttribute TryParse(string attributeName)
		{
			// Unlike SplitAttributes, which falls back to plain columns, this throws
			// InvalidOperationException when multi-value support was never initialised.
			if (!IsMnInited)
			{
				throw new InvalidOperationException();
			}

			return _mnOps.TryParse(attributeName);
		}

		public OimSimpleObject Create(CreateObjectContext context)
		{
			if (context == null || OimObjectId.IsNullOrEmpty(context.Target))
			{
				throw new ArgumentNullException("context");
			}

			SetFullSync(context.FullSync);

			// Builds a new, unsaved object for the target table; nothing is written until Save
			// below.
			var dbObj = _connection.CreateSingle(context.Target.TableName);

			// Pre-create handlers run before the split, so any attributes they add or remove are
			// counted in it.
			ProcessPreCreateHandlers(context.Handlers, context.Attributes);

			var attributesToUpdate = new QcAttributeNameCollection();
			var mnAtrbsToUpdate = new List<MnAttribute>();
			// Null entries are dropped; multi-value names are set aside and written only after
			// Save, because they need the new object's key.
			SplitAttributes(
				context.Attributes.Where(attr => attr != null).Select(attr => attr.Name),
				attributesToUpdate,
				mnAtrbsToUpdate);

			UpdateAttributes(dbObj, attributesToUpdate, context.Attributes);

			// The key is filled and the object is saved before its DbObjectKey is read, so the
			// returned id and the multi-value writes refer to the stored object.
			dbObj.FillPrimaryKey();
			dbObj.Save();

			var resultDbOid = new DbObjectKey();
			resultDbOid.Fill(dbObj);

			var resultOimOid = OimObjectId.Create(resultDbOid);

			ProcessSetMnAttributes(resultOimOid, mnAtrbsToUpdate, context.Attributes);

			var result = new OimSimpleObject(resultOimOid);
			// The object class comes from the target's table name rather than from a load, and
			// because it is already present, ProcessPostAttributesLoad does not fetch it again.
			result["__oimObjectClass__"] = context.Target.TableName;

			// This adds to the context's own AttributesToLoad, so the predefined names always
			// reach the follow-up Get; a null collection throws here.
			AddPredefinedAttributes(context.AttributesToLoad);

			ProcessPostAttributesLoad(result, context.AttributesToLoad, context);

			return result;
		}

		/// <summary>
		/// context.Target - oid of object not changed yet. ( As passed from UF, during processing RDN attribute was being changed and thus passed ).
		/// </summary>
		public OimSimpleObject Modify(ModifyObjectContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (OimObjectId.IsNullOrEmpty(context.Target))
			{
				throw new ArgumentException("context");
			}

			SetFullSync(context.FullSync);

			// The object is opened by the key in context.Target, which is the key as it was before
			// this change.
			var dbObj = _connection.CreateSingle(context.Target.DbObjectKey);

			ProcessPreModifyHandlers(context.Handlers, context.Attributes);

			var attributesToUpdate = new QcAttributeNameCollection();
			var mnAttributesToUpdate = new List<MnAttribute>();
			SplitAttributes(
				context.Attributes.Where(attr => attr != null).Select(attr => attr.Name),
				attributesToUpdate,
				mnAttributesToUpdate);			

			bool isLoadObjOp = false;			

			// Only columns whose operation is Add are marked for loading, so the existing value
			// is present before the new one is applied.
			foreach (string name in attributesToUpdate)
			{
				var attr = context.Attributes[name];
				if (attr != null && attr.Operation == QcAttributeOperation.Add && dbObj.Columns.Contains(attr.Name))
				{
					dbObj.Columns[attr.Name].IsDisplayItem = true;
					isLoadObjOp = true;
				}
			}

			// Load runs only when some Add column was marked; otherwise the update is applied
			// without reading current values.
			if (isLoadObjOp)
			{
				dbObj.Load();
			}			

			// Save is skipped when no plain column changed, yet multi-value attributes are still
			// written and the result is still reloaded below.
			int updatesCount = UpdateAttributes(dbObj, attributesToUpdate, context.Attributes);
			if (updatesCount > 0)
			{
				dbObj.Save();
			}

			// The id is rebuilt from dbObj instead of reusing context.Target, so the returned
			// object carries the key as it stands after the update.
			var resultDbOid = new DbObjectKey();
			resultDbOid.Fill(dbObj);

			var resultOimOid = OimObjectId.Create(resultDbOid);

			ProcessSetMnAttributes(resultOimOid, mnAttributesToUpdate, context.Attributes);

			var result = new OimSimpleObject(resultOimOid);

			result["__oimObjectClass__"] = context.Target.TableName;

			AddPredefinedAttributes(context.AttributesToLoad);

			ProcessPostAttributesLoad(result, context.AttributesToLoad, context);

			return result;
		}

		public void Delete(DeleteObjectContext context)
		{
			if (context == null || OimObjectId.IsNullOrEmpty(context.Target))
			{
				throw new ArgumentNullException("context");
			}

			SetFullSync(context.FullSync);
			var dbObj = _connection.CreateSingle(context.Target.DbObjectKey);

			// No handlers or multi-value attributes take part in deletion; only the object itself
			// is deleted and saved.
			dbObj.Delete();
			dbObj.Save();
		}

		//Important: Won't specify DisplayName attribute if object is not "standard" (not based on abstract DialogUser).
		public IEnumerable<OimSimpleObject> Search(SearchObjectContext context)
		{
			// Because this is an iterator, nothing here runs, including this check and
			// SetFullSync, until enumeration begins, and the query runs again on every new
			// enumeration.
			if (context == null || OimObjectId.IsNullOrEmpty(context.Target))
			{
				throw new ArgumentNullException("context");
			}

			SetFullSync(context.FullSync);
			var collection = _connection.CreateCol(context.Target.TableName);

			// XObjectKey is the only source of each result's id; without this column, every id is
			// created from string.Empty.
			bool isXObjectKey = false;
			if (collection.Prototype.Columns.Contains("XObjectKey"))
			{
				collection.Prototype.Columns["XObjectKey"].IsDisplayItem = true;
				isXObjectKey = true;
			}

			// Predefined names are added before the pre-search handlers run, so the handlers
			// receive them along with the requested names.
			AddPredefinedAttributes(context.RequestedAttributes);

			ProcessPreSearchHandlers(context.Handlers, context.RequestedAttributes);

			var attributesToSelect = new QcAttributeNameCollection();
			var mnAttributesToSelect = new List<MnAttribute>();
			SplitAttributes(context.RequestedAttributes, attributesToSelect, mnAttributesToSelect);

			var loadedAttributes = new List<string>();

			// Names that are not columns of the table are neither selected nor read below, though
			// the post-get handlers still receive the full attributesToSelect list.
			foreach (var attributeName in attributesToSelect)
			{
				if (collection.Prototype.Columns.Contains(attributeName))
				{
					collection.Prototype.Columns[attributeName].IsDisplayItem = true;
					loadedAttributes.Add(attributeName);
				}
			}

			if (context.Condition != null)
			{
				// The condition builds its own SQL text with the connection's formatter against
				// the prototype, so column names in it resolve against this table.
				collection.Prototype.WhereClause = context.Condition.BuildCondition(_connection.SqlFormatter, collection.Prototype);
			}

			if (context.OrderBy != null)
			{
				collection.Prototype.OrderBy = context.OrderBy;
			}

			collection.Load();

			foreach (IColElem colElem in collection)
			{
				var xObjectKey = string.Empty;
				if (isXObjectKey)
				{
					xObjectKey = colElem.GetValue("XObjectKey").String;
				}				

				var id = OimObjectId.Create(xObjectKey);

				var result = new OimSimpleObject(id);
				foreach (var attrName in loadedAttributes)
				{
					// A failed read on one column is logged and skipped, so one bad value does not
					// drop the whole row.
					try
					{
						var attrValue = colElem.GetRaw(attrName);
						if (attrValue == null)
						{
							continue;
						}

						result.Attributes[attrName] = attrValue;
					}
					catch (Exception e)
					{
						LogUtils.DebugLog(_log, "Search: Failed on attr: {0}", attrName);
						LogUtils.DebugException(_log, "Search: ", e);
					}
				}

				ProcessGetMnAttributes(result, mnAttributesToSelect);

				// Post-get handlers get the row itself as the value provider, so they can fill
				// result entries such as the display name from loaded columns.
				ProcessPostGetHandlers(context.Handlers, attributesToSelect, colElem, result);

				yield return result;
			}
		}

		public string Localize(string tablename, string columnname, string key)
		{
			return _connection.MultiLanguage[tablename, columnname, key];
		}

		public OimSimpleObject Get(GetObjectContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			// The target is logged before the emptiness check, so empty ids also show up in the
			// debug log.
			LogUtils.DebugLog(_log, "Get: Target objectId: '{0}'", context.Target);

			if (OimObjectId.IsNullOrEmpty(context.Target))
			{
				throw new ArgumentException("context");
			}

			SetFullSync(context.FullSync);

			var dbObj = _connection.CreateSingle(context.Target.DbObjectKey);

			AddPredefinedAttributes(context.RequestedAttributes);

			ProcessPreGetHandlers(context.Handlers, context.RequestedAttributes);

			var attributesToSelect = new QcAttributeNameCollection();
			var mnAttributesToSelect = new List<MnAttribute>();
			SplitAttributes(context.RequestedAttributes, attributesToSelect, mnAttributesToSelect);

			var loadedAttributes = new List<string>();

			foreach (var attributeName in attributesToSelect)
			{
				if (dbObj.Columns.Contains(attributeName))
				{
					dbObj.Columns[attributeName].IsDisplayItem = true;
					loadedAttributes.Add(attributeName);
				}
			}

			// VI_Consistent is loaded only when deleted objects must be filtered out; after the
			// load, a value of D in any case makes Get return null.
			if (context.IgnoreDeletedObjects 
				&& dbObj.Columns.Contains("VI_Consistent"))
			{
				dbObj.Columns["VI_Consistent"].IsDisplayItem = true;
			}

			dbObj.Load();

			if (context.IgnoreDeletedObjects)
			{
				if (!dbObj.Columns.Contains("VI_Consistent"))
				{
					LogUtils.DebugLog(_log, "context.IgnoreDeletedObjects = true, but VI_Consistent is not present in schema.");
				}
				else
				{
					var obj_consistent_state = dbObj.GetValue("VI_Consistent").String;
					if ((String.Equals(obj_consistent_state, "D", StringComparison.OrdinalIgnoreCase)))
					{
						return null;
					}
				}
			}

			// The result keeps context.Target as its id rather than a key read back from the
			// loaded object.
			var result = new OimSimpleObject(context.Target);
			foreach (var attrName in loadedAttributes)
			{
				try
				{
					var attrValue = dbObj.GetRaw(attrName);
					if (attrValue == null)
					{
						// A null value leaves the key absent rather than present as null, so
						// ProcessPostAttributesLoad treats it as not loaded.
						continue;
					}

					result.Attributes[attrName] = attrValue;
				}
				catch (Exception e)
				{
					LogUtils.DebugLog(_log, "Get: Failed on attr: {0}", attrName);
					LogUtils.DebugException(_log, "Get: ", e);	
				}
			}

			ProcessGetMnAttributes(result, mnAttributesToSelect);

			// Handlers receive only plain attribute names, because multi-value names were already
			// removed by SplitAttributes.
			ProcessPostGetHandlers(context.Handlers, attributesToSelect, dbObj, result);

			return result;
		}

		/// <summary>
		/// Get all attributes from schema.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public OimSimpleObject Lookup(OimObjectId id)
		{
			LogUtils.DebugLog(_log, "Lookup: ObjectId: '{0}'", id);

			if (OimObjectId.IsNullOrEmpty(id))
			{
				return null;
			}

			try
			{
				// Uses the instance's default FullSync and adds the display-name handler to
				// whatever the new context already holds.
				var context = new GetObjectContext(id, DefaultFullSync);
				context.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);

				return Get(context);
			}
			catch (Exception e)
			{
				// Any exception, including the argument checks in Get, is logged and turned into
				// null, the same result Get gives for a filtered deleted object.
				LogUtils.DebugException(_log, "Lookup: ", e);
				return null;
			}
		}

		//Check if multi-value attributes are enabled for current schema.
		private bool IsMnInited
		{
			get { return _mnOps != null; }
		}

		private void SetFullSync(bool fullSync)
		{
			// The value lives in connection-wide Variables, so it stays in effect for later
			// operations until the next call replaces it.
			_connection.Variables["FullSync"] = fullSync;
		}

		private static void ProcessPreSearchHandlers(AttributeHandlerCollection handlers, QcAttributeNameCollection requestedAttributes)
		{
			// Handlers run in collection order on one shared collection, so each sees the changes
			// made by the handlers before it.
			foreach (var handler in handlers)
			{
				handler.HandlePreSearch(requestedAttributes);
			}
		}

		private static void ProcessPreGetHandlers(AttributeHandlerCollection handlers, QcAttributeNameCollection requestedAttributes)
		{
			foreach (var handler in handlers)
			{
				handler.HandlePreGet(requestedAttributes);
			}
		}

		private static void ProcessPostGetHandlers(AttributeHandlerCollection handlers, QcAttributeNameCollection requestedAttributes,
			IValueProvider dbObj, OimSimpleObject result)
		{
			foreach (var handler in handlers)
			{
				handler.HandlePostGet(requestedAttributes, dbObj, result);
			}
		}

		private static void ProcessPreCreateHandlers(AttributeHandlerCollection handlers, QcAttributeModificationCollection attributes)
		{
			foreach (var handler in handlers)
			{
				handler.HandlePreCreate(attributes);
			}
		}

		private static void ProcessPreModifyHandlers(AttributeHandlerCollection handlers, QcAttributeModificationCollection attributes)
		{
			foreach (var handler in handlers)
			{
				handler.HandlePreModify(attributes);
			}
		}

		private static int UpdateAttributes(ISingleDbObject dbObj, IEnumerable<string> attributesToUpdate, 
			QcAttributeModificationCollection allAttributes)
		{
			// Every change is collected into one PropertyBag and applied with a single
			// ChangeObject call; the return value counts the attributes that put something into
			// the bag.
			LogUtils.DebugLog(_log, "[OimOperations.UpdateAttributes]: Begin...");

			int updatesCount = 0;

			if (attributesToUpdate != null)
			{				
				var pBag = new PropertyBag();
				QcAttributeModification qcAttr;				
				foreach (string attrName in attributesToUpdate)
				{
					// System attributes are never written, even when they are requested; names
					// with no modification entry are skipped too.
					if (!AttributeNames.IsSystemAttribute(attrName))
					{
						qcAttr = allAttributes[attrName];
						if (qcAttr != null)
						{
							// Delete wins: when it matches, UpdateAttribute is short-circuited and
							// not called.
							if (DeleteAttributeIfNeed(qcAttr, pBag) || UpdateAttribute(qcAttr, pBag))
							{
								updatesCount++;
							}
						}
					}
				}

				// When nothing was put, dbObj is left untouched; Modify relies on the returned
				// count to decide whether to Save. For example, a Delete on one attribute plus a
				// two-value change on another give a count of 2.
				if (updatesCount > 0)
				{
					LogPropertyBag(pBag);
					pBag.ChangeObject(dbObj, true);
				}
			}

			LogUtils.DebugLog(_log, "[OimOperations.UpdateAttributes]: End");

			return updatesCount;
		}

		private static bool DeleteAttributeIfNeed(QcAttributeModification qcAttr, PropertyBag pBag)
		{
			// Delete puts null for the name, whatever values were sent with it.
			if (qcAttr.Operation == QcAttributeOperation.Delete)
			{
				pBag.PutValue(qcAttr.Name, null);
				return true;
			}
			
			return false;
		}

		private static bool UpdateAttribute(QcAttributeModification qcAttr, PropertyBag pBag)
		{
			// The operation is not consulted here: null Values means no change and returns false,
			// an empty list puts null, one value is put as it is, and several values are joined
			// into one MultiValueProperty string.
			if (qcAttr.Values != null)
			{
				if (qcAttr.Values.Count > 0)
				{
					if (qcAttr.Values.Count > 1)
					{
						// for multi-value Properties!
						var multiVal = new MultiValueProperty();
						foreach (var val in qcAttr.Values)
						{
							multiVal.Add(val.ToString());
						}
						pBag.PutValue(qcAttr.Name, multiVal.Value);						
					}
					else
					{
						pBag.PutValue(qcAttr.Name, qcAttr.Values[0]);						
					}
				}
				else
				{
					pBag.PutValue(qcAttr.Name, null);
				}
				return true;
			}
			
			return false;
		}

		private static void LogPropertyBag(PropertyBag pBag)
		{
			// Writes every key=value pair of the bag on its own line as one debug message.
			var sb = new StringBuilder();
			sb.AppendLine("PropertyBag values:");
			foreach (var key in pBag.Keys)
			{
				sb.AppendLine(string.Format("{0}={1}", key, pBag.GetValue(key)));
			}

			LogUtils.DebugLog(_log, sb.ToString());
		}

		private static int UpdateAttributesOld(ISingleDbObject dbObj, IEnumerable<string> attributesToUpdate,
			QcAttributeModificationCollection allAttributes)
		{
			int updatesCount = 0;
			foreach (var attrName in attributesToUpdate)
			{
				if (!AttributeNames.IsSystemAttribute(attrName))
				{
					//attrValue - multivalued!
					var attribute = allAttributes[attrName];
					if (UpdateAttributeOld(dbObj, attribute))
					{
						updatesCount++;
					}
				}
			}

			return updatesCount;
		}

		private static bool UpdateAttributeOld(ISingleDbObject dbObj, QcAttributeModification attribute)
		{
			if (attribute == null)
			{
				return false;
			}

			// An empty value list is treated the same as Delete and clears the column.
			if (attribute.Values.Count == 0 || attribute.Operation == QcAttributeOperation.Delete)
			{
				dbObj.Columns[attribute.Name].ClearValue();
			}
			else
			{
				if (attribute.Operation == QcAttributeOperation.Add)
				{
					var columnValue = (dbObj.GetRaw(attribute.Name) as string);
					MultiValueProperty multiOldVal;
					if (string.IsNullOrEmpty(columnValue))
					{
						multiOldVal = new MultiValueProperty();
					}
					else
					{
						multiOldVal = new MultiValueProperty(columnValue);
					}

					if (attribute.Values.Count > 1)
					{
						foreach (var val in attribute.Values)
						{
							multiOldVal.Add(val.ToString());
						}
					}
					else
					{
						multiOldVal.Add(attribute.GetStringValue());
					}

					dbObj[attribute.Name].NewValue = multiOldVal.Value;
				}
				else if (attribute.Values.Count > 1)
				{
					// for multi-value Properties!
					var multiVal = new MultiValueProperty();
					foreach (var val in attribute.Values)
					{
						multiVal.Add(val.ToString());
					}
					dbObj.Columns[attribute.Name].NewValue = multiVal.Value;
				}
				else
				{
					dbObj.Columns[attribute.Name].NewValue = attribute.Values[0];
				}
			}
			return true;
		}

		private void ProcessPostAttributesLoad(OimSimpleObject objResult, IEnumerable<string> attributesToLoad, 
			ObjectOperationContext parentContext)
		{
			// This early return runs before objResult and parentContext are checked, so a null
			// list skips the reload whatever the other arguments are.
			if (attributesToLoad == null)
			{
				LogUtils.DebugLog(_log, "ProcessPostAttributesLoad: attributesToLoad == null");
				return;
			}

			if (objResult == null)
			{
				throw new ArgumentNullException("objResult");
			}

			if (parentContext == null)
			{
				throw new ArgumentNullException("parentContext");
			}

			//If AttributesToLoad collection not empty then load attributes from database, that isn't loaded yet.
			var notLoaded = new List<string>();
			// For example, if AttributesToLoad holds LastName, __oimParentPath__ and
			// __oimDisplayName__ and the result holds only __oimObjectClass__, all three go into
			// the new Get.
			foreach (var attr in attributesToLoad)
			{
				if (!objResult.Attributes.ContainsKey(attr))
				{
					notLoaded.Add(attr);
				}
			}

			if (notLoaded.Count == 0)
			{
				LogUtils.DebugLog(_log, "ProcessPostAttributesLoad: No attributes to load.");
				return;
			}

			//And once again call OimOperations.Get()
			var getContext = new GetObjectContext(objResult.Id, parentContext.FullSync);
			getContext.RequestedAttributes.AddRange(notLoaded);
			// The parent's handlers are reused, so the pre-get and post-get handlers run on this
			// Get as well, and Get adds the predefined names to this new list again.
			getContext.Handlers.AddRange(parentContext.Handlers);
			var result = Get(getContext);

			// A null from Get, for example when the object was filtered as deleted, leaves
			// objResult unchanged.
			if (result == null)
			{
				LogUtils.DebugLog(_log, "ProcessPostAttributesLoad: result == null");
				return;
			}

			foreach (var attr in result.Attributes)
			{
				// Every attribute from the second Get is copied, overwriting any entry with the
				// same key.
				objResult[attr.Key] = attr.Value;
			}
		}

		private static void AddPredefinedAttributes(ICollection<string> attributes)
		{
			// Because the names are added to the caller's collection, the context passed in is
			// changed as a side effect.
			if (attributes == null)
			{
				throw new ArgumentNullException("attributes");
			}

			attributes.Add("__oimParentPath__");
			attributes.Add("__oimDisplayName__");
		}

		/// <summary>
		/// Split attributes on Multi-Value and Single-Value collections.
		/// </summary>
				private void SplitAttributes(IEnumerable<string> allAttributes, QcAttributeNameCollection attributes, List<MnAttribute> mnAttributes)
		{
			// Without multi-value support, every name goes into the plain list unchanged.
			if (!IsMnInited)
			{
				attributes.AddRange(allAttributes);
				return;
			}

			//If attr is multi-value then place into separated collection.
			MnAttribute mnAttr;
			foreach (var attr in allAttributes)
			{
				// A name that TryParse recognises goes only into mnAttributes, never into the
				// plain list as well, so it is never selected or written as a column.
				mnAttr = _mnOps.TryParse(attr);
				if (mnAttr == null)
				{
					attributes.Add(attr);
				}
				else
				{
					mnAttributes.Add(mnAttr);
				}
			}
		}

		private int ProcessGetMnAttributes(OimSimpleObject result, List<MnAttribute> mnAttributes)
		{
			// Each multi-value attribute is read separately through _mnOps using result.Id and
			// stored as a string under its AttributeName; failures are logged and skipped, and the
			// returned count covers successes only.
			var numberProcessedAtrbs = 0;
			if (!IsMnInited)
			{
				return numberProcessedAtrbs;
			}

			string mnResult;
			foreach (var attr in mnAttributes)
			{
				try
				{
					mnResult = _mnOps.Get(_connection, result.Id, attr);
					result[attr.AttributeName] = mnResult;
					numberProcessedAtrbs++;
				}
				catch (Exception e)
				{
					LogUtils.DebugLog(_log, "ProcessGetMnAttributes: Failed on attr: {0}", attr);
					LogUtils.DebugException(_log, "ProcessGetMnAttributes: ", e);
				}
			}

			return numberProcessedAtrbs;
		}

		private int ProcessSetMnAttributes(OimObjectId targetId, List<MnAttribute> mnAttributes, QcAttributeModificationCollection allAttributes)
		{
			// Each attribute's modification is found by its AttributeName and applied to targetId
			// by _mnOps; the count includes only attributes for which Modify reports a positive
			// number.
			var numberProcessedAtrbs = 0;
			if (!IsMnInited)
			{
				return numberProcessedAtrbs;
			}

			QcAttributeModification attrModif;
			foreach (var attr in mnAttributes)
			{
				attrModif = allAttributes[attr.AttributeName];
				if (attrModif != null)
				{
					int numberAffected = _mnOps.Modify(_connection, targetId, attr, attrModif);
					if (numberAffected > 0)
					{
						numberProcessedAtrbs++;
					}
				}
			}

			return numberProcessedAtrbs;
		}
	}
}
