/*
 * Adapts an Exchange connection to the unified connector interfaces for connecting, importing,
 * exporting, schema discovery and reference-attribute handling. Each data operation looks up a
 * workflow in ECModel.Schema by object type, operation and the exchangeVersion captured at
 * Connect, then runs it over the one shared connection. Modify, and Create when the workflow
 * reports an identity, end by reimporting the object by its ObjectID, so the caller gets a freshly
 * loaded entry. Reference updates become a Replace of the full value list plus a separate
 * modification holding just the change. ObjectID values are turned into strings by GetObjectID
 * before they reach a workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;
using Torritix.QuickConnect.Connectors.ExchangeConnector.Properties;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    public class Connector :
        IConnect,
        IImport,
        IExport,
        ISchema,
        IObjectReferenceAttributesSupport

    {
        /// <summary>
        /// The connection every workflow in this class is executed against; Disconnect closes it
        /// but the field keeps the same instance.
        /// </summary>
        private ExchangeConnector.ExchangeConnection connection;
        /// <summary>
        /// Set only when connection.Connect returns true. Until then it holds the enum's default
        /// value, and a later failed Connect or a Disconnect leaves the previous version in place.
        /// Every workflow and schema lookup below depends on it.
        /// </summary>
        private ExchangeVersion exchangeVersion;
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        #region  Constructor
        /// <summary>
        /// Builds its own ExchangeConnection; the other constructor lets a caller supply one.
        /// </summary>
        public Connector()
            : this(new ExchangeConnection())
        {
        }

        public Connector(ExchangeConnection connection)
        {
            this.connection = connection;
        }
        #endregion

        #region interface IConnect

        /// <summary>
        /// Used to establish connection with a connected system.
        /// </summary>
        /// <param name="connectionParameters"></param>
        public void Connect(IConnectionParameterCollection connectionParameters)
        {
            _log.Debug("Connecting");
            // The version is read only after a successful connect, but the "Connected" message
            // below is logged whether or not this returns true.
            if (connection.Connect(connectionParameters))
            {
                this.exchangeVersion = connection.Version;
            }
            _log.Debug("Connected");
        }

        /// <summary>
        /// Used to drop connection with a connected system.
        /// </summary>
        public void Disconnect()
        {
            _log.Debug("Disconnecting");
            // exchangeVersion is not reset here, so schema and workflow lookups after
            // disconnecting still use the last connected version.
            connection.Close();
            _log.Debug("Disconnected");
        }

        /// <summary>
        /// Get a boolean value that indicates if the connector has a valid connection.
        /// </summary>
        /// <returns>True if there is a valid connection; otherwise false.</returns>
        public bool IsConnected()
        {
            return connection.IsConnect;
        }

        #endregion

        #region interface  IImport
        /// <summary>
        ///   Used to import objects.
        /// </summary>
        /// <param name="context">
        ///   The settings used for import operation
        /// </param>
        /// <returns>
        ///   The set of objects imported.
        /// </returns>
        public IEnumerable<SystemEntry> Import(ImportContext context)
        {
            // This is an iterator method, so nothing in it runs until the caller starts
            // enumerating, the log line and workflow lookup included, and each entry is built only
            // when it is requested.
            _log.Debug("Import {0}", context.ObjectType);
            var workflow = ECModel.Schema.GetWorkflow(context.ObjectType, ECOperation.import,
                                                               exchangeVersion);
            // Unlike ReimportObject, no source attributes and a null ID are passed here; each
            // result is projected to context.AttributesToLoad.
            foreach (ExchangeObject exObject in workflow.ExecuteImport(connection, new QcAttributeCollection(),
                                                                       context.AttributesToLoad, null))
            {
                yield return exObject.GetSystemEntry(context.AttributesToLoad);
            }
        }

        /// <summary>
        ///   Reimport object
        /// </summary>
        /// <param name="objectToReimport">
        ///   Object to be reimported.
        /// </param>
        /// <param name="attributesToLoad">
        ///   Attributes to be retreived.
        /// </param>
        /// <returns>
        ///   The object reimported.
        /// </returns>
        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            _log.Debug("ReimportObject {0}", objectToReimport.ObjectType);
            var workflow = ECModel.Schema.GetWorkflow(objectToReimport.ObjectType, ECOperation.reimport,
                                                                exchangeVersion);
            // Only the first object the workflow yields is returned. The ID is taken from the
            // entry's ObjectID attribute, string or binary, through GetObjectID.
            foreach (var exObject in workflow.ExecuteImport(connection, objectToReimport.Attributes, attributesToLoad,
                                            GetObjectID(objectToReimport.Attributes["ObjectID"])))
            {
                return exObject.GetSystemEntry(attributesToLoad);
            }
            // No match gives null rather than an exception; the reference resolver treats null as
            // "not of this type" and moves on to the next type.
            return null;
        }

        #endregion

        #region interface  IExport
        /// <summary>
        ///   Create an object in a connected system.
        /// </summary>
        /// <param name="request">
        ///   The data of the to-be-created object.
        /// </param>
        /// <param name="attributesToLoad">
        ///   Attributes to be retreived.
        /// </param>
        /// <returns>
        ///   The object created.
        /// </returns>
        public SystemEntry Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad)
        {
            _log.Debug("Create {0}", request.ObjectType);

            // An unsupported object type falls through to the exception at the end of the method.
            var workflow = ECModel.Schema.GetWorkflow(request.ObjectType, ECOperation.create, exchangeVersion);
            if (workflow != null)
            {
                // Runs before Execute, so anything it throws aborts the create before the workflow
                // is executed.
                ECConnectorHelper.ValidateCreateParameters(workflow,
                    request.Attributes);
                workflow.Execute(connection, request.Attributes, null);
                // After Execute, the workflow's Identity carries the new object's ID; this is the
                // only source this method has for the object to reimport.
                var pId = workflow.Identity;
                if (pId.Value != null)
                {
                    return
                        ReimportObject(CreateSystemEntry(workflow.Identity.Value.ToString(), request.ObjectType),
                                       attributesToLoad);
                }
                // When Identity.Value is null, no reimport is attempted and the caller receives
                // null.
                return null;
            }
            throw
                new Exception(Properties.Resources.ExchangeExeption_ObjectTypeNotSupport);
        }

        /// <summary>
        ///   Modify an object stored in a connected system.
        /// </summary>
        /// <param name="targetObject">
        ///   The targeting object to be updated
        /// </param>
        /// <param name="request">
        ///   Write modifications
        /// </param>
        /// <param name="attributesToLoad">
        ///   Attributes to be retreived.
        /// </param>
        /// <returns>
        ///   The object modified.
        /// </returns>
        public SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad)
        {
            // The public overload carries no reference modification; only
            // UpdateObjectReferenceAttributeValues passes one to the private overload.
            return Modify(targetObject, request.Attributes, attributesToLoad, null);
        }

        private SystemEntry Modify(SystemEntry targetObject, QcAttributeModificationCollection attrs, QcAttributeNameCollection attributesToLoad, QcAttributeModification refAttribute)
        {
            _log.Debug("Modify {0}", targetObject.ObjectType);
            var workflow = ECModel.Schema.GetWorkflow(targetObject.ObjectType, ECOperation.update, exchangeVersion);
            if (workflow != null)
            {
                // Runs before ExecuteModify, so anything it throws aborts the update before the
                // workflow is executed.
                ECConnectorHelper.PreValidateSetParameters(workflow, attrs);
                var objectId = GetObjectID(targetObject.Attributes["ObjectID"]);
                workflow.ExecuteModify(connection, attrs, targetObject, refAttribute, objectId);
                // The result is a fresh reimport by ID with attributesToLoad, not the input
                // targetObject. The Replace branch of UpdateObjectReferenceAttributeValues calls
                // in with an empty name list.
                return
                    ReimportObject(CreateSystemEntry(objectId, targetObject.ObjectType),
                                   attributesToLoad);
            }
            throw
                new Exception(Properties.Resources.ExchangeExeption_ObjectTypeNotSupport);
        }

        /// <summary>
        ///   Delete an object stored in a connected system.
        /// </summary>
        /// <param name="targetObject">
        ///   The targeting object to be deleted.
        /// </param>
        public void Delete(SystemEntry targetObject)
        {
            _log.Debug("Delete {0}", targetObject.ObjectType);
            var workflow = ECModel.Schema.GetWorkflow(targetObject.ObjectType, ECOperation.delete, exchangeVersion);
            if (workflow != null)
            {
                // Only the object ID is sent, with an empty attribute collection; nothing is
                // returned and no reimport follows.
                workflow.Execute(connection, new QcAttributeCollection(), GetObjectID(targetObject.Attributes["ObjectID"]));
            }
            else
                throw
                    new Exception(Properties.Resources.ExchangeExeption_ObjectTypeNotSupport);
        }

        /// <summary>
        ///   Moves an object stored in a connected system.
        /// </summary>
        /// <param name="targetObject">
        ///   The targeting object to be moved.
        /// </param>
        /// <param name="request">
        ///   Write with destination container
        /// </param>
        /// <param name="attributesToLoad">
        ///   Attributes to be retreived.
        /// </param>
        /// <returns>
        ///   The moved object.
        /// </returns>
        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            // Move is not offered for any object type: it always throws the same unsupported-type
            // exception the other export methods use.
            throw
                new Exception(Properties.Resources.ExchangeExeption_ObjectTypeNotSupport);
        }

        /// <summary>
        ///   Renames an object stored in a connected system.
        /// </summary>
        /// <param name="targetObject">
        ///   The targeting object to be renamed.
        /// </param>
        /// <param name="request">
        ///   Write new RDN
        /// </param>
        /// <param name="attributesToLoad">
        ///   Attributes to be retreived.
        /// </param>
        /// <returns>
        ///   The object renamed.
        /// </returns>
        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            // Rename likewise always throws, whatever the request holds.
            throw
                new Exception(Properties.Resources.ExchangeExeption_ObjectTypeNotSupport);
        }
        #endregion

        #region interface  ISchema
        /// <summary>
        ///   Returns the class definitions of the connector.
        /// </summary>
        /// <returns>
        ///   All of the class objects known to the connector.
        /// </returns>
        public IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            // This is lazy, and only Name and DisplayName of each schema entry are copied into the
            // returned definitions.
            foreach (var entry in
                ECSchema.GetClasses(exchangeVersion))
            {
                var classDefinition = new ClassSchemaDefinition();
                classDefinition.Name = entry.Name;
                classDefinition.DisplayName = entry.DisplayName;
                yield return classDefinition;
            }

        }

        /// <summary>
        ///   Get attributes definitions of a specific class
        /// </summary>
        /// <param name="className">
        ///   Class name
        /// </param>
        /// <returns>
        ///   All of attributes definitions supported by a class
        /// </returns>
        public IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            // Passes straight to ECSchema with the stored version.
            return ECSchema.GetAttributesDefinition(exchangeVersion, className);
        }
        #endregion

        #region interface IObjectReferenceAttributesSupport
        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            // Public callers get the lenient mode, in which a value that cannot be reimported
            // under any reference type is skipped without an error.
            return GetObjectReferenceAttributeValues(targetObject, attributeName, attributesToLoad, false);
        }

        /// <summary>
        /// With throwOnError, a value that no class resolves because a reimport failed ends the
        /// enumeration with that error instead of being left out.
        /// </summary>
        private IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad, bool throwOnError)
        {
            _log.Debug("GetObjectReferenceAttributeValues {0}-{1}", targetObject.ObjectType, attributeName);
            var targetClass = ECSchema.GetSchemaClass(targetObject.ObjectType,
                                                            exchangeVersion);
            // An unknown object type, or an attribute with no values, yields an empty sequence
            // rather than an error.
            if (targetClass != null)
            {                
                var attrValues =
                    ConverHelprer.ConvertQCAttributeToList(targetObject.Attributes[attributeName]);
                if (attrValues != null)
                {
                    var attrDef = targetClass.GetAttribute(attributeName);
                    // Every value is tried against each reference type the attribute allows, and
                    // each type that reimports it yields an entry. For example, a value that
                    // resolves under two of three allowed types yields two entries.
                    foreach (var value in attrValues)
                    {
                        // error keeps only the last exception seen across the types tried for this
                        // value.
                        Exception error = null;
                        var resolved = false;
                        foreach (var objectType in attrDef.SupportReferenceType)
                        {
                            var attrs = new SystemEntry();
                            attrs.Name = value as string;
                            attrs.ObjectType = objectType; ;
                            attrs.Attributes.Add("ObjectID", value as string);
                            SystemEntry value1 = null;
                            try
                            {
                                // Exceptions are caught per type, so one failing lookup does not
                                // stop the remaining types. C# forbids yield return inside a try
                                // that has a catch, so the result is captured in value1 first.
                                value1 = ReimportObject(CreateSystemEntry(value.ToString(), objectType),
                                    attributesToLoad);
                            }
                            catch (Exception e) { error = e; }

                            if (value1 != null)
                            {
                                resolved = true;
                                yield return value1;
                            }
                        }
                        // A value that resolved under no type, with every attempt returning null
                        // instead of throwing, is dropped even in strict mode.
                        if (throwOnError && !resolved && error != null)
                            throw error;
                    }
                }
            }
        }

        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            _log.Debug("UpdateObjectReferenceAttributeValues {0}-{1}", targetObject.ObjectType, attributeName);
            // Incoming entries are reduced to their ObjectID strings, the form the Replace lists
            // below are built from.
            var toNeedValues = new List<object>();
            foreach (var value in values)
            {
                toNeedValues.Add(GetObjectID(value.Attributes["ObjectID"]));
            }
            var attrList = new QcAttributeModificationCollection();
            QcAttributeModification refAttribute = null;
            var loadAttrs = new QcAttributeNameCollection();
            // Each branch builds a full Replace of the attribute, and the Add and Delete branches
            // also set refAttribute to describe only the change. Any other operation leaves
            // attrList empty and refAttribute null, and Modify still runs.
            switch (operation)
            {
                case QcAttributeOperation.Add:
                    {
                        // Only the ID and the reference attribute are loaded, both for reading the
                        // current values here and for the reimport inside Modify.
                        loadAttrs.Add("ObjectID");
                        loadAttrs.Add(attributeName);
                        // The target is reloaded so the union below starts from the stored values
                        // rather than the caller's copy.
                        var srcTargetEntry = ReimportObject( targetObject, loadAttrs);
                        var currentValues = ConverHelprer.ConvertQCAttributeToList(srcTargetEntry.Attributes[attributeName]);
                        if (currentValues != null)
                        {
                            // Union keeps the existing order, appends the new IDs and drops
                            // duplicates. For example, current {a, b} plus {b, c} gives Replace
                            // {a, b, c}, while refAttribute below carries Add {b, c}.
                            attrList.Add( new QcAttributeModification(attributeName,
                                                                      QcAttributeType.
                                                                          String,
                                                                      currentValues.
                                                                          Union(toNeedValues).
                                                                          ToList(),
                                                                      QcAttributeOperation.
                                                                          Replace));
                        }
                        else
                        {
                            // With no current values, the new IDs become the whole list.
                            attrList.Add(new QcAttributeModification(attributeName,
                                                                  QcAttributeType.
                                                                      String,
                                                                  toNeedValues,
                                                                  QcAttributeOperation.
                                                                      Replace));
                        }
                        refAttribute = new QcAttributeModification(attributeName,
                                                                   QcAttributeType.
                                                                       String,
                                                                   toNeedValues,
                                                                   QcAttributeOperation.Add);
                    }
                    break;
                case QcAttributeOperation.Replace:
                    {
                        // Replace writes the new list as given and sets no refAttribute. loadAttrs
                        // stays empty, so the reimport inside Modify requests no attributes.
                        attrList.Add(new QcAttributeModification(attributeName,
                                                                  QcAttributeType.
                                                                      String,
                                                                     toNeedValues.ToList(),
                                                                  QcAttributeOperation.
                                                                      Replace));
                    }
                    break;
                case QcAttributeOperation.Delete:
                    {
                        loadAttrs.Add("ObjectID");
                        loadAttrs.Add(attributeName);
                        List<object> srcValues = new List<object>();
                        // For Delete, the current values come from the reference resolver. A value
                        // whose reimport fails fails the update, so the written Replace never drops it.
                        foreach (var currentValue in GetObjectReferenceAttributeValues(targetObject, attributeName, loadAttrs, true))
                        {
                            srcValues.Add(GetObjectID(currentValue.Attributes["ObjectID"]));
                        }
                        // Except removes the deleted IDs and also any duplicates. For example,
                        // current {a, b, c} minus {b} gives Replace {a, c}, with refAttribute
                        // Delete {b}.
                        attrList.Add(new QcAttributeModification(attributeName,
                                                                  QcAttributeType.
                                                                      String,
                                                                  srcValues.Except(toNeedValues).ToList(),
                                                                  QcAttributeOperation.
                                                                      Replace));
                        refAttribute = new QcAttributeModification(attributeName,
                                                                   QcAttributeType.
                                                                       String,
                                                                   toNeedValues.ToList(), QcAttributeOperation.Delete);
                    }
                    break;
            }
            // The reimported entry that Modify returns is discarded here.
            Modify(targetObject, attrList, loadAttrs, refAttribute);
        }
        #endregion

        #region private medthod

        /// <summary>
        /// String IDs are used as they are, and binary IDs are read as a GUID and turned into its
        /// string form. Any other attribute type yields null, which is then passed on as the object
        /// ID.
        /// </summary>
        private string GetObjectID(QcAttribute attrID)
        {
            string objectId = null;
            switch (attrID.Type)
            {
                case QcAttributeType.String:
                    objectId = attrID.GetStringValue(); break;
                case QcAttributeType.Binary:
                    objectId = attrID.GetGuidValue().ToString(); break;
            }
            return objectId;
        }
        /// <summary>
        /// Builds a minimal entry holding only the object type and an ObjectID attribute made by
        /// TryConvertToIDAttribute. ReimportObject reads the type and that attribute from it.
        /// </summary>
        private SystemEntry CreateSystemEntry(string objectID, string objectType)
        {
            return new SystemEntry
                {
                    ObjectType = objectType,
                    Attributes = { ConverHelprer.TryConvertToIDAttribute("ObjectID", objectID) }
                };

        }
        /// <summary>
        /// Maps update, create and delete to resource strings; every other operation falls back to
        /// the enum member's name.
        /// </summary>
        private static string GetOperationName(ECOperation op)
        {
            var operation = op;
            switch (operation)
            {
                case ECOperation.update:
                    {
                        return Resources.UpdateOperationName;
                    }

                case ECOperation.create:
                    {
                        return Resources.CreateOperationName;
                    }

                case ECOperation.delete:
                    {
                        return Resources.DeleteOperationName;
                    }

                default:
                    return op.ToString();
            }
        }
        #endregion
    }
}
