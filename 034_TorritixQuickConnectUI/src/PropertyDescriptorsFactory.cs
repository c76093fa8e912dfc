/*
 * Builds the ordered lists of column descriptors that the Quick Connect UI shows for system
 * entries, operations, requests and run histories. Public factory methods start an OrderedSet, add
 * shared fixed descriptors such as status, name, object type and parent path, and then append
 * attribute columns through a few private helpers. Some attribute columns come from connector
 * capabilities and the schema, filtered by the attributes chosen for import or by provisioning
 * rules. Others come from the attribute names actually present on an entry or request. The two
 * extension methods take a finished list and, when their argument is present, return a new list
 * with parent or nested-operation columns appended.
 */
using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Common.Collections;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.UI
{
	public static class PropertyDescriptorsFactory
	{
		/// <summary>
		/// Attribute names ending with this value, compared case-insensitively, are dropped by the
		/// string-list helper at the end of the class, so such attributes never get their own
		/// column.
		/// </summary>
		private const string TagAttributeName = "C582DC29-4195-47a1-9753-074AA70F7B6F";

		/// <summary>
		/// These descriptors are single static instances, and the same object is added to every
		/// list that needs the column. Setting a property on one of them changes that column in
		/// every view built here.
		/// </summary>
		private static readonly QcPropertyDescriptor operationStatusDescriptor = new QcImagePropertyDescriptor("Status");
		private static readonly QcPropertyDescriptor operationTimeDescriptor = new QcCustomPropertyDescriptor("Completed") { IsSearchable = false };
		private static readonly QcPropertyDescriptor operationTypeDescriptor = new QcCustomPropertyDescriptor("Operation") { IsSearchable = false };
		private static readonly QcPropertyDescriptor operationServiceDescriptor = new QcCustomPropertyDescriptor("Quick Connect Service") { IsSearchable = false };
		private static readonly QcPropertyDescriptor attributeOperationDescriptor = new QcCustomPropertyDescriptor("Operation") { IsSearchable = false };

		private static readonly QcPropertyDescriptor nameDescriptor = new QcPropertyPropertyDescriptor("Name");
		private static readonly QcPropertyDescriptor objectTypeDescriptor = new QcPropertyPropertyDescriptor("ObjectType");
		private static readonly QcPropertyDescriptor parentPathDescriptor = new QcPropertyPropertyDescriptor("ParentPath");
		private static readonly QcPropertyDescriptor finishedAfterDescriptor = new QcCustomPropertyDescriptor("Started") { IsSearchable = false };
		private static readonly QcPropertyDescriptor finishedBeforeDescriptor = new QcCustomPropertyDescriptor("Finished") { IsSearchable = false };
		private static readonly QcPropertyDescriptor isScheduledDescriptor = new QcImagePropertyDescriptor("Scheduled");
		private static readonly QcPropertyDescriptor parentDescriptor = new QcParentObjectPropertyDescriptor("Parent");

		/// <summary>
		/// When parent is null, the caller gets back the very same list instance. Otherwise it gets
		/// a new set holding the old items plus the Parent column, so callers must use the return
		/// value. For example, [Name, ObjectType] with a parent becomes [Name, ObjectType, Parent].
		/// </summary>
		public static IList<QcPropertyDescriptor> AddParentPropertyDescriptor(this IList<QcPropertyDescriptor> descriptors, SystemEntry parent)
		{
			if (parent != null)
			{
				OrderedSet<QcPropertyDescriptor> linkedDescriptors =
					new OrderedSet<QcPropertyDescriptor>();
				linkedDescriptors.AddRange(descriptors);
				linkedDescriptors.Add(parentDescriptor);
				return linkedDescriptors;
			}
			return descriptors;
		}

		public static IList<QcPropertyDescriptor> AddNestedOperationsPropertyDescriptor(this IList<QcPropertyDescriptor> descriptors, Request request)
		{
			if (request != null)
			{
				// Any request type other than Provision or Update is read as a deprovision request
				// here, whereas the switch in AddRequestPropertyDescriptors adds nothing for an
				// unknown type.
				IList<NestedOperationsDescriptor> nested =
					request.Type == RequestType.Provision ? request.AsProvisionRequest().NestedOperations :
					request.Type == RequestType.Update ? request.AsUpdateRequest().NestedOperations :
					request.AsDeprovisionRequest().NestedOperations;

				// An empty nested-operations list leaves the input list untouched and returns it
				// as is. Otherwise each nested descriptor adds one column keyed by its cookie and
				// display name, in list order.
				if (nested.Count > 0)
				{
					OrderedSet<QcPropertyDescriptor> linkedDescriptors =
						new OrderedSet<QcPropertyDescriptor>();
					linkedDescriptors.AddRange(descriptors);
					foreach (NestedOperationsDescriptor ncd in nested)
					{
						linkedDescriptors.Add(new QcNestedOperationsPropertyDescriptor(ncd.Cookie, ncd.DisplayName));
					}
					return linkedDescriptors;
				}
			}

			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateOperationPropertyDescriptors(IWorkflowStepRunConfiguration runConfig,
			bool forSourceSideView)
		{
			// The source side always gets plain system-entry columns. On the target side, only
			// provisioning is described from the sync settings, because no target object exists
			// yet. Every other sync type uses the target connection's entry columns.
			if (forSourceSideView)
			{
				return CreateSystemEntryPropertyDescriptors(runConfig,
					runConfig.StepConfig.SourceConnectionId,
					runConfig.StepConfig.SourceObjectType);
			}
			switch (runConfig.StepConfig.StepSyncSettings.Type)
			{
				case SyncSettingsType.Provision:
					AttributeSchemaCollection schema;
					// If the target object type has no used-attribute schema, schema stays null.
					// CreateRequestPropertyDescriptors then adds no attribute columns, though it
					// still adds the name, object type and container columns.
					runConfig.TargetUsedAttributes.TryGetValue(runConfig.StepConfig.TargetObjectType, out schema);
					return CreateRequestPropertyDescriptors(runConfig.StepConfig.StepSyncSettings.AsProvisionSyncSettings,
						runConfig.TargetConnectorConfig,
						schema);
				default:
					return CreateSystemEntryPropertyDescriptors(runConfig,
						runConfig.StepConfig.TargetConnectionId,
						runConfig.StepConfig.TargetObjectType);
			}
		}

		public static IList<QcPropertyDescriptor> CreateOperationResultPropertyDescriptors(IWorkflowStepRunConfiguration runConfig,
			bool forSourceSideView)
		{
			OrderedSet<QcPropertyDescriptor> linkedDescriptors =
				new OrderedSet<QcPropertyDescriptor>();
			// Status and Completed always come first, followed by the operation columns for the
			// chosen side.
			linkedDescriptors.Add(operationStatusDescriptor);
			linkedDescriptors.Add(operationTimeDescriptor);
			linkedDescriptors.AddRange(CreateOperationPropertyDescriptors(runConfig, forSourceSideView));

			return linkedDescriptors;
		}

		public static IList<QcPropertyDescriptor> CreateOperationResultExtendedPropertyDescriptors(QcConnectorInfo connectorConfig,
			AttributeSchemaCollection schema,
			Connection connection,
			QcAttributeNameCollection attributesForImport)
		{
			// Gives the order Status, Operation, Completed, service, then the entry columns from
			// the given connector, connection, schema and import list.
			OrderedSet<QcPropertyDescriptor> descriptors = new OrderedSet<QcPropertyDescriptor>();
			descriptors.Add(operationStatusDescriptor);
			descriptors.Add(operationTypeDescriptor);
			descriptors.Add(operationTimeDescriptor);
			descriptors.Add(operationServiceDescriptor);
			descriptors.AddRange(CreateSystemEntryPropertyDescriptors(connectorConfig,
				schema,
				connection,
				attributesForImport));

			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateSystemEntryPropertyDescriptors(ISyncRunConfiguration runConfig,
			Guid connectionId,
			string objectType)
		{
			// Each lookup is keyed by the connection id. A missing object type in either
			// dictionary leaves its variable null, and the private overload then adds no
			// schema-based attribute columns.
			QcConnectorInfo targetConnectorConfig = runConfig.ConnectorConfig(connectionId);
			Connection targetConnection = runConfig.Connection(connectionId);

			AttributeSchemaCollection targetSchema;
			runConfig.UsedAttributes(connectionId).TryGetValue(objectType, out targetSchema);

			QcAttributeNameCollection attributesForImport;
			runConfig.AttributesForImport(connectionId).TryGetValue(objectType, out attributesForImport);

			return CreateSystemEntryPropertyDescriptors(targetConnectorConfig,
				targetSchema,
				targetConnection,
				attributesForImport);
		}

		public static IList<QcPropertyDescriptor> CreateSystemEntryPropertyDescriptors(QcConnectorInfo connectorConfig,
			Connection connection)
		{
			// Passing null for both schema and import list yields only the name, unique-id,
			// object-type and parent-path columns that the connector and connection allow.
			return CreateSystemEntryPropertyDescriptors(connectorConfig, null, connection, null);
		}

		/// <summary>
		/// Unlike the connector-based overloads, this one looks at the values the entry actually
		/// holds. Name and ParentPath appear only when non-empty, ObjectType always appears, and
		/// then one column per attribute on the entry, minus tag-suffixed names. A null entry gives
		/// an empty list.
		/// </summary>
		public static IList<QcPropertyDescriptor> CreateSystemEntryPropertyDescriptors(SystemEntry byEntry)
		{
			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			if (byEntry != null)
			{
				if (!String.IsNullOrEmpty(byEntry.Name))
				{
					descriptors.Add(nameDescriptor);
				}
				descriptors.Add(objectTypeDescriptor);
				if (!String.IsNullOrEmpty(byEntry.ParentPath))
				{
					descriptors.Add(parentPathDescriptor);
				}
				AddAttributePropertyDescriptors(descriptors, byEntry.Attributes);
			}

			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateOperationPropertyDescriptors(SystemEntry targetObject,
			Request request)
		{
			// The request columns are appended to the same list after the entry columns. Its
			// contents therefore depend on both arguments, and a null request adds nothing.
			IList<QcPropertyDescriptor> descriptors = CreateSystemEntryPropertyDescriptors(targetObject);
			AddRequestPropertyDescriptors(descriptors, request);

			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateReferenceAttributeValuePropertyDescriptors(ISyncRunConfiguration runConfig,
			Guid connectionId)
		{
			return CreateSystemEntryPropertyDescriptors(runConfig.ConnectorConfig(connectionId),
				null,
				runConfig.Connection(connectionId),
				null);
		}

		public static IList<QcPropertyDescriptor> CreateReferenceOperationValuePropertyDescriptors(QcConnectorInfo targetConnectorConfig,
			Connection targetConnection)
		{
			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			// The Operation column leads, followed by the target entry columns without schema
			// attributes.
			descriptors.Add(attributeOperationDescriptor);
			descriptors.AddRange(CreateSystemEntryPropertyDescriptors(targetConnectorConfig,
				null,
				targetConnection,
				null));

			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateReferenceOperationValuePropertyDescriptors(
			IRefAttributeOperationValue refOperationValue)
		{
			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			descriptors.Add(attributeOperationDescriptor);
			// The same Operation column is followed by columns derived from the entry held in the
			// reference value.
			descriptors.AddRange(CreateSystemEntryPropertyDescriptors(refOperationValue.ValueSystemEntry));

			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateWorkflowHistoryPropertyDescriptors()
		{
			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			descriptors.Add(operationStatusDescriptor);
			descriptors.Add(new QcCustomPropertyDescriptor("Workflow name"));
			descriptors.Add(finishedAfterDescriptor);
			descriptors.Add(finishedBeforeDescriptor);
			// A new instance is used here with IsSearchable set to true, unlike the shared service
			// descriptor, which is not searchable.
			descriptors.Add(new QcCustomPropertyDescriptor("Quick Connect Service") { IsSearchable = true });
		
			return descriptors;
		}

		public static IList<QcPropertyDescriptor> CreateMappingHistoryPropertyDescriptors()
		{
			// In .NET composite formatting, "{0}({1})" with the values HR and User reads HR(User).
			MultiplePropertyDescriptor sourcePropertyDescriptor =
				new MultiplePropertyDescriptor("Connection and object ←", new List<QcPropertyDescriptor>
				{
					new QcCustomPropertyDescriptor("Connection name:"),
					new QcCustomPropertyDescriptor("Object type:")
				}, "{0}({1})");

			// The target sub-labels differ from the source ones only by a leading space, so the
			// two pairs are not equal strings.
			MultiplePropertyDescriptor targetPropertyDescriptor =
				new MultiplePropertyDescriptor("Connection and object →", new List<QcPropertyDescriptor>
				{
					new QcCustomPropertyDescriptor(" Connection name:"),
					new QcCustomPropertyDescriptor(" Object type:")
				}, "{0}({1})");

			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			descriptors.Add(operationStatusDescriptor);
			descriptors.Add(isScheduledDescriptor);
			descriptors.Add(sourcePropertyDescriptor);
			// The arrows image column sits between the source and target columns.
			descriptors.Add(new QcImagePropertyDescriptor("MappingArrows"));
			descriptors.Add(targetPropertyDescriptor);
			descriptors.Add(finishedAfterDescriptor);
			descriptors.Add(finishedBeforeDescriptor);
			descriptors.Add(new QcCustomPropertyDescriptor("Quick Connect Service") { IsSearchable = true });

			return descriptors;
		}

		private static IList<QcPropertyDescriptor> CreateSystemEntryPropertyDescriptors(QcConnectorInfo connectorConfig,
			AttributeSchemaCollection schema,
			Connection connection,
			QcAttributeNameCollection attributesForImport)
		{
			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			// The order is Name if the connector supports names, then each unique-id attribute of
			// the connection, ObjectType, ParentPath if containers are supported, and then the
			// import attributes found in the schema. For example, with names supported, no
			// containers, unique id "id", import list ["mail","x"] and a schema holding only
			// "mail", the result is Name, id, ObjectType, mail.
			if (connectorConfig != null &&
				connectorConfig.SupportsNames)
			{
				descriptors.Add(nameDescriptor);
			}
			if (connection != null)
			{
				foreach (string uia in connection.UniqueIdAttributes)
				{
					descriptors.Add(new QcAttributePropertyDescriptor(uia));
				}
			}
			descriptors.Add(objectTypeDescriptor);
			if (connectorConfig != null &&
				connectorConfig.SupportsContainers)
			{
				descriptors.Add(parentPathDescriptor);
			}
			AddAttributePropertyDescriptors(descriptors, schema, attributesForImport);

			return descriptors;
		}

		private static IList<QcPropertyDescriptor> CreateRequestPropertyDescriptors(ProvisionSyncSettings syncSettings,
			QcConnectorInfo targetConnectorConfig,
			AttributeSchemaCollection targetSchema)
		{
			OrderedSet<QcPropertyDescriptor> descriptors =
				new OrderedSet<QcPropertyDescriptor>();

			// Name is shown only when name generation rules exist, and ParentPath only when a
			// target container is set. The attribute columns are the target attributes of the
			// initial population rules that the target schema defines.
			if (syncSettings.NameGenerationRules.Count > 0)
			{
				descriptors.Add(nameDescriptor);
			}
			descriptors.Add(objectTypeDescriptor);
			if (syncSettings.TargetContainer != null)
			{
				descriptors.Add(parentPathDescriptor);
			}
			AddAttributePropertyDescriptors(descriptors,
				targetSchema,
				syncSettings.InitialPopulationRules.Select(rule => rule.TargetAttributeName));

			return descriptors;
		}

		private static void AddRequestPropertyDescriptors(IList<QcPropertyDescriptor> to,
			Request request)
		{
			if (request != null)
			{
				// Only these three types contribute columns; any other value leaves the list
				// unchanged.
				switch (request.Type)
				{
					case RequestType.Provision:
						AddRequestPropertyDescriptors(to, request.AsProvisionRequest());
						break;
					case RequestType.Update:
						AddRequestPropertyDescriptors(to, request.AsUpdateRequest());
						break;
					case RequestType.Deprovision:
						AddRequestPropertyDescriptors(to, request.AsDeprovisionRequest());
						break;
				}
			}
		}

		private static void AddRequestPropertyDescriptors(IList<QcPropertyDescriptor> to,
			ProvisionRequest request)
		{
			// For provisioning, ObjectType is added unconditionally, while the update and
			// deprovision overloads below never add it. In every overload, plain attributes come
			// before updated reference attributes.
			if (!String.IsNullOrEmpty(request.Name))
			{
				to.Add(nameDescriptor);
			}
			to.Add(objectTypeDescriptor);
			if (!String.IsNullOrEmpty(request.ParentPath))
			{
				to.Add(parentPathDescriptor);
			}
			AddAttributePropertyDescriptors(to, request.Attributes);
			AddAttributePropertyDescriptors(to, request.UpdatedRefAttributes);
		}

		private static void AddRequestPropertyDescriptors(IList<QcPropertyDescriptor> to,
			UpdateRequest request)
		{
			if (!String.IsNullOrEmpty(request.Name))
			{
				to.Add(nameDescriptor);
			}
			if (!String.IsNullOrEmpty(request.ParentPath))
			{
				to.Add(parentPathDescriptor);
			}
			AddAttributePropertyDescriptors(to, request.Attributes);
			AddAttributePropertyDescriptors(to, request.UpdatedRefAttributes);
		}

		private static void AddRequestPropertyDescriptors(IList<QcPropertyDescriptor> to,
			DeprovisionRequest request)
		{
			if (!String.IsNullOrEmpty(request.Name))
			{
				to.Add(nameDescriptor);
			}
			if (!String.IsNullOrEmpty(request.ParentPath))
			{
				to.Add(parentPathDescriptor);
			}
			AddAttributePropertyDescriptors(to, request.Attributes);
			AddAttributePropertyDescriptors(to, request.UpdatedRefAttributes);
		}

		private static void AddAttributePropertyDescriptors(IList<QcPropertyDescriptor> to,
			AttributeSchemaCollection schema,
			IEnumerable<string> attributes)
		{
			// A null schema or a null name list adds nothing. Names absent from the schema are
			// skipped, and this overload does not apply the tag-suffix filter.
			if (attributes != null &&
				schema != null)
			{
				foreach (string name in attributes)
				{
					AttributeSchemaDefinition asd;
					if (schema.TryGetValue(name, out asd))
					{
						to.Add(new QcAttributePropertyDescriptor(name));
					}
				}
			}
		}

		private static void AddAttributePropertyDescriptors(IList<QcPropertyDescriptor> to,
			QcAttributeCollection from)
		{
			// Selecting the names produces IEnumerable<string>, so this call goes to the
			// two-argument string overload at the end, which applies the tag-suffix filter.
			AddAttributePropertyDescriptors(to, from.Select(attr => attr.Name));
		}

		private static void AddAttributePropertyDescriptors(IList<QcPropertyDescriptor> to,
			QcAttributeModificationCollection  from)
		{
			AddAttributePropertyDescriptors(to, from.Select(attr => attr.Name));
		}

		private static void AddAttributePropertyDescriptors(IList<QcPropertyDescriptor> to,
			IEnumerable<string> attributes)
		{
			// Names are added in enumeration order with no schema check. The only filter is the
			// case-insensitive suffix test against TagAttributeName.
			foreach (string name in attributes)
			{
				if (!name.EndsWith(TagAttributeName, StringComparison.OrdinalIgnoreCase))
				{
					to.Add(new QcAttributePropertyDescriptor(name));
				}
			}
		}
	}
}
