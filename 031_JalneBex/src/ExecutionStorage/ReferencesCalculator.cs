/*
 * Computes the reference attribute operations (replace, add, delete) that a test-mode run would
 * apply. It asks four overridable steps for candidate system entries and wraps each entry with the
 * root operation id. The base steps return nothing, so subclasses supply the real calculations for
 * their combination of reference options. Both public entry points first work out the ignored type
 * pair ids, then open one connection from the provider and pass it to every step. The
 * single-valued path stops at the first hit, while the multi-valued path streams every candidate
 * in step order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.QcDbConnection;

namespace JalneBex.ExecutionStorage
{
	/// <summary>
	/// Определения для различных комбинаций опций обработки ссылочных атрибутов объекта 
	/// для которых заранее определены истоинность логических операторов в условиях
	/// </summary>
	internal abstract class ReferencesCalculator : IReferenceOperationValuesCalculator
	{
		/// <summary>
		/// Объекты конфигурации текущей операции выполнения
		/// </summary>
		private readonly LinkedConnectionsPair connectionsPairConfig;
		/// <summary>
		/// Объект хранилища исполнения исходного коннектора
		/// </summary>
		private readonly ImportExecutionStorage sourceImportStorage;
		/// <summary>
		/// Объект хранилища исполнения целевого коннектора
		/// </summary>
		private readonly ImportExecutionStorage targetImportStorage;
		/// <summary>
		/// Провайдер подключений к базе данных сервиса
		/// </summary>
		private readonly IQcDbConnectionProvider connectionProvider;


		/// <summary>
		/// The type pair configuration and both import storages are read only by
		/// GetIgnoredTypesPairIds. The provider opens one connection per public call.
		/// </summary>
		public ReferencesCalculator(LinkedConnectionsPair connectionsPairConfig, ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnectionProvider connectionProvider)
		{
			this.connectionsPairConfig = connectionsPairConfig;
			this.sourceImportStorage = sourceImportStorage;
			this.targetImportStorage = targetImportStorage;
			this.connectionProvider = connectionProvider;
		}

		#region Операции, вычисляемые для разных комбинаций настроек обработки ссылочных атрибутов

		/// <summary>
		/// Вычислить
		/// </summary>
		protected virtual IEnumerable<SystemEntry> CalculateReferencesToReplace(
			ReferencesDictionary dictionary,
			ITestModeOperationBlank rootOperationBlank,
			string sourceAttrName,
			string targetAttrName,
			ICollection<Guid> ignoredTypesPairIds,
			IQcDbConnection dbConnection
		)
		{
			// Each base step yields no entries. A step that a subclass leaves unoverridden
			// contributes nothing, and the public methods move on to the next step.
			return EmptyArray<SystemEntry>.Instance;
		}

		protected virtual IEnumerable<SystemEntry> CalculateReferencesToAdd(
			ReferencesDictionary dictionary,
			ITestModeOperationBlank rootOperationBlank,
			string sourceAttrName,
			string targetAttrName,
			ICollection<Guid> ignoredTypesPairIds,
			IQcDbConnection dbConnection
		)
		{
			return EmptyArray<SystemEntry>.Instance;
		}

		protected virtual IEnumerable<SystemEntry> CalculateMappedReferencesToDelete(
			ReferencesDictionary dictionary,
			ITestModeOperationBlank rootOperationBlank,
			string sourceAttrName,
			string targetAttrName,
			ICollection<Guid> ignoredTypesPairIds,
			IQcDbConnection dbConnection
		)
		{
			return EmptyArray<SystemEntry>.Instance;
		}

		protected virtual IEnumerable<SystemEntry> CalculateNotMappedReferencesToDelete(
			ReferencesDictionary dictionary,
			ITestModeOperationBlank rootOperationBlank,
			string targetAttrName,
			ICollection<Guid> ignoredTypesPairIds,
			ICollection<string> ignoredTargetTypes,
			IQcDbConnection dbConnection
		)
		{
			return EmptyArray<SystemEntry>.Instance;
		}

		#endregion

		#region IReferenceOperationValuesCalculator Members

		public IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(
			ReferencesDictionary dictionary,
			ITestModeOperationBlank rootOperationBlank,
			string sourceAttrName,
			string targetAttrName,
			ReferencesSyncOptions options
		)
		{
			// The root blank must be the test-mode implementation because its OperationId is
			// stamped on every produced value. Any other implementation, or null, makes the call
			// throw.
			TestModeOperationBlank root = rootOperationBlank as TestModeOperationBlank;
			if (root == null)
			{
				throw new InvalidOperationException();
			}
			// Computed before the connection is opened. It is empty unless a source or target type
			// filter is enabled with a non-empty list.
			ICollection<Guid> ignoredTypesPairIds = GetIgnoredTypesPairIds(options);
			// Steps run in a fixed order: replace, add, mapped delete, unmapped delete.
			// FirstOrDefault takes only the first entry of each, and the first non-null result
			// returns at once, which disposes the connection.
			using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
			{
				// поиск ссылки для замены
				SystemEntry value = CalculateReferencesToReplace(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, connection).FirstOrDefault();
				if (value != null)
				{
					return CreateRefAttrOperationValue(value, QcAttributeOperation.Replace, root.OperationId);
				}
				// поиск ссылки для добавления
				value = CalculateReferencesToAdd(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, connection).FirstOrDefault();
				if (value != null)
				{
					// For a single-valued attribute, a found addition is still reported as
					// Replace. GetReferenceOperationValues reports the same step as Add.
					return CreateRefAttrOperationValue(value, QcAttributeOperation.Replace, root.OperationId);
				}
				// поиск ссылки для удаления
				value = CalculateMappedReferencesToDelete(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, connection).FirstOrDefault();
				if (value != null)
				{
					return CreateRefAttrOperationValue(value, QcAttributeOperation.Delete, root.OperationId);
				}
				// поиск ссылки с несопоставленным целевым объектом для удаления
				if (options.NotMappedAction == NotMappedReferencesAction.Remove)
				{
					// When target type filtering is disabled, the configured list is ignored and
					// an empty collection is passed, so no target type is excluded by name.
					ICollection<string> ignoredTypes = options.IgnoredTargetTypesEnabled ? options.IgnoredTargetTypes : EmptyArray<string>.Instance;
					value = CalculateNotMappedReferencesToDelete(dictionary, rootOperationBlank, targetAttrName, ignoredTypesPairIds, ignoredTypes, connection).FirstOrDefault();
					if (value != null)
					{
						return CreateRefAttrOperationValue(value, QcAttributeOperation.Delete, root.OperationId);
					}
				}
			}
			// Null means no step produced a candidate. This includes the case where the unmapped
			// step was skipped because NotMappedAction is not Remove.
			return null;
		}

		/// <summary>
		/// As an iterator, this method does nothing until enumeration starts. The type check, the
		/// exception and opening the connection all happen on the first MoveNext, and the
		/// connection stays open until enumeration ends or the enumerator is disposed.
		/// </summary>
		public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
			ReferencesDictionary dictionary,
			ITestModeOperationBlank rootOperationBlank,
			string sourceAttrName,
			string targetAttrName,
			ReferencesSyncOptions options
		)
		{
			TestModeOperationBlank root = rootOperationBlank as TestModeOperationBlank;
			if (root == null)
			{
				throw new InvalidOperationException();
			}
			ICollection<Guid> ignoredTypesPairIds = GetIgnoredTypesPairIds(options);
			// Each step is enumerated fully before the next, so all replaces come before all adds,
			// then mapped deletes, then unmapped deletes. A caller that stops early never invokes
			// the later steps.
			using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
			{
				// поиск ссылки для замены
				foreach (SystemEntry value in CalculateReferencesToReplace(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, connection))
				{
					yield return CreateRefAttrOperationValue(value, QcAttributeOperation.Replace, root.OperationId);
				}
				// поиск ссылки для добавления
				foreach (SystemEntry value in CalculateReferencesToAdd(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, connection))
				{
					yield return CreateRefAttrOperationValue(value, QcAttributeOperation.Add, root.OperationId);
				}
				// поиск сопоставленной ссылки для удаления
				foreach (SystemEntry value in CalculateMappedReferencesToDelete(dictionary, rootOperationBlank, sourceAttrName, targetAttrName, ignoredTypesPairIds, connection))
				{
					yield return CreateRefAttrOperationValue(value, QcAttributeOperation.Delete, root.OperationId);
				}
				// поиск ссылки с несопоставленным целевым объектом для удаления
				if (options.NotMappedAction == NotMappedReferencesAction.Remove)
				{
					ICollection<string> ignoredTypes = options.IgnoredTargetTypesEnabled ? options.IgnoredTargetTypes : EmptyArray<string>.Instance;
					foreach (SystemEntry value in CalculateNotMappedReferencesToDelete(dictionary, rootOperationBlank, targetAttrName, ignoredTypesPairIds, ignoredTypes, connection))
					{
						yield return CreateRefAttrOperationValue(value, QcAttributeOperation.Delete, root.OperationId);
					}
				}
			}
		}

		#endregion

		#region Утилиты

		private IRefAttributeOperationValue CreateRefAttrOperationValue(SystemEntry value, QcAttributeOperation attrOperation, int rootOperationId)
		{
			return new TestModeRefAttributeOperationValue
			{
				RootOperationId = rootOperationId,
				ValueSystemEntry = value,
				AttributeOperation = attrOperation
			};
		}

		private ICollection<Guid> GetIgnoredTypesPairIds(ReferencesSyncOptions options)
		{
			// если включена фильтрация по исходному или целевому классу, то необходимо вычислить идентификаторы
			// проекций классов, которые участвуют в фильтрации 
			if ((options.IgnoredSourceTypesEnabled && options.IgnoredSourceTypes.Count > 0) ||
				(options.IgnoredTargetTypesEnabled && options.IgnoredTargetTypes.Count > 0))
			{
				List<Guid> result = new List<Guid>();
				// Example: with IgnoredSourceTypesEnabled and IgnoredSourceTypes {"Task"}, a pair
				// whose source-side type is "Task" has its Id added, while a pair matching neither
				// list is left out. The else-if keeps a pair that matches both filters from being
				// added twice.
				foreach (LinkedObjectTypesPair typesPair in connectionsPairConfig.LinkedObjectTypePairs)
				{
					// Each pair maps connection ids to type names, so indexing by each storage's
					// ConnectionId gives that side's type.
					string sourceType = typesPair.ObjectType[sourceImportStorage.ConnectionId];
					string targetType = typesPair.ObjectType[targetImportStorage.ConnectionId];

					if (options.IgnoredSourceTypesEnabled && options.IgnoredSourceTypes.Contains(sourceType))
						result.Add(typesPair.Id);
					else if (options.IgnoredTargetTypesEnabled && options.IgnoredTargetTypes.Contains(targetType))
						result.Add(typesPair.Id);
				}
				return result;
			}
			// Returned when no enabled filter has entries, so the steps receive an empty
			// collection rather than null.
			return EmptyArray<Guid>.Instance;
		}

		#endregion
	}
}
