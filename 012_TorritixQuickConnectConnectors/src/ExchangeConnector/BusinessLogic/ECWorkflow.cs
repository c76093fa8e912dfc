/*
 * Runs an ordered list of Exchange activities, each a pipeline of one or more cmdlets, on the
 * runspace of an ExchangeConnection, and turns the results into ExchangeObject items. Execute and
 * ExecuteModify first load the incoming attributes into Input through one of the SetContext
 * overloads, which also clears WorkflowOutput and OutputObjects. They then run every matching
 * activity in list order, stopping at the first custom activity, which is carried out as one
 * cmdlet per member or user. ExecuteImport runs the first activity to find objects, then runs the
 * later activities in bulk or once per object and merges their results into each object. Identity
 * carries an object ID from one activity to the later ones that use the parent ID.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

#endregion

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
	/// <summary>
	/// A workflow is itself the list of its activities, so index 0 is the first activity run and,
	/// on import, the one that produces the objects.
	/// </summary>
	internal class ECWorkflow : List<ECActivity>
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Builds an empty workflow; activities are added afterwards through the List methods.
		/// </summary>
		public ECWorkflow(ECClassContext context)
		{
			Context = context;
			Input = new ECInputContext();
			WorkflowOutput = new ECParameters();
		}

		/// <summary>
		/// Builds a workflow that starts with one activity for the given cmdlet text.
		/// </summary>
		public ECWorkflow(ECClassContext context, string cmd, bool isReturnObjectId = false)
		{
			Add(new ECActivity(cmd, isReturnObjectId));
			Context = context;
			Input = new ECInputContext();
			WorkflowOutput = new ECParameters();
		}

		/// <summary>
		/// The copy keeps Context and the same activity entries but gets new Input, WorkflowOutput
		/// and OutputObjects and the default Identity, so it does not carry over an ID captured by
		/// an earlier Execute.
		/// </summary>
		public ECWorkflow Clone()
		{
			var p = new ECWorkflow(Context);
			p.AddRange(this);
			return p;
		}

		/// <summary>
		/// The key doubles as the cmdlet parameter name in AddCommand; the value starts null and is
		/// filled by Execute from an activity flagged IsReturnObjectId.
		/// </summary>
		public KeyValuePair<String, Object> Identity { get; set; } = new KeyValuePair<String, Object>("Identity", null);

		public ECClassContext Context { get; set; }

		public ECInputContext Input { get; set; }

		public ECParameters WorkflowOutput { get; set; }

		public List<ExchangeObject> OutputObjects { get; set; } = new List<ExchangeObject>();

		/// <summary>
		/// Modify path: SetContext turns the Replace/Add/Delete changes into Input entries, then
		/// each matching activity runs with objectID as its identity.
		/// </summary>
		public void ExecuteModify(ExchangeConnection rs, QcAttributeModificationCollection attrs, SystemEntry targetObject, QcAttributeModification refAttribute, string objectID)
		{
			Input.ExchangeConnection = rs;
			SetContext(attrs, targetObject, refAttribute);

			foreach (ECActivity activity in this)
			{
				if (activity.IsNotMatch(Input))
				{
					continue;
				}

				activity.SetContext(this);
				// A custom activity ends the loop, so no activity listed after it runs during this
				// call.
				if (activity.IsCustomActivity)
				{
					MakeCustomActivity(activity, true, rs, objectID);
					break;
				}
				ExecuteActivity(activity, rs, objectID);
				// Results are stored under the Id of the activity's first cmdlet, and each
				// returned PSObject is also converted into OutputObjects.
				WorkflowOutput.Add(activity[0].Id, activity.Output);
				AddRangeOutputValue(activity.Output.OutputValue, Context.ObjectType, activity);
			}
		}

		/// <summary>
		/// Being an iterator, nothing runs until the caller enumerates it. Unlike Execute, it does
		/// not call SetContext, so Input, WorkflowOutput and OutputObjects are not reset here.
		/// </summary>
		public IEnumerable<ExchangeObject> ExecuteImport(ExchangeConnection rs, QcAttributeCollection attrs, QcAttributeNameCollection attributesToLoad, string objectID = null)
		{
			Input.ExchangeConnection = rs;
			// With no activities, or when the first one does not match Input, the import yields
			// nothing.
			if (Count <= 0 || this[0].IsNotMatch(Input))
			{
				yield break;
			}
			this[0].SetContext(this);
			ExecuteActivity(this[0], rs, objectID);
			WorkflowOutput.Add(this[0][0].Id, this[0][0].Output);
			AddRangeOutputValue(this[0].Output.OutputValue, Context.ObjectType, this[0]);
			// A single-activity workflow has nothing to merge, so the objects from the first
			// activity are returned as they are.
			if (Count < 2)
			{
				foreach (ExchangeObject exObject in OutputObjects)
				{
					yield return exObject;
				}
				yield break;
			}
			// Bulk activities run once before the per-object loop, so their data is already merged
			// when each object is enriched below.
			ExecuteActivityWithoutIdentity(rs, attributesToLoad, objectID);

			List<ECActivity> importActivity = GetListValidForImportActivity(attributesToLoad);
			foreach (ExchangeObject exObject in OutputObjects)
			{
				// execute next children
				foreach (ECActivity activity in importActivity)
				{
					activity.SetContext(this);
					try
					{
						// Each later activity runs again for every object, with that object's
						// ObjectId as the identity.
						ExecuteActivity(activity, rs, exObject.ObjectId);
					}
					catch (Exception ex)
					{
						_log.Error(ex.Message);
						// The activity object is reused for every object, so clearing its output
						// keeps a result from the previous object from being merged into this one.
						activity.Output.OutputValue = null;
					}
					// When both import attributes are set, the output is folded into one composite
					// attribute of the object instead of being merged field by field.
					if (activity.TargetImportAttribute != null && activity.SourceImportAttribute != null)
					{
						if (activity.Output.OutputValue != null && activity.Output.OutputValue.Count > 0)
						{
							ECConnectorHelper.GetCompositeAttribute(activity.Output.OutputValue, exObject, activity.TargetImportAttribute, activity.SourceImportAttribute);
						}
					}
					else
					{
						if (activity.Output.OutputValue != null)
						{
							// Here the converter gets no PSObject and no anchor, so the new object
							// holds only the key/value pairs that Delegate_PostExecute returns.
							if (activity.OnlyImportVirtualCompositeAttribute)
							{
								IEnumerable<KeyValuePair<String, Object>> keyValuePairEnumerable = null;
								if (activity.Delegate_PostExecute != null)
								{
									keyValuePairEnumerable = activity.Delegate_PostExecute(activity.Output.OutputValue, activity.Output, activity.Input);
								}
								var obj = ConverHelprer.ConverPSObjectToExchangeObject(null, null, Context.ObjectType, keyValuePairEnumerable);
								ECConnectorHelper.MergeExchangeObject(obj, exObject);
							}
							else
							{
								// Only an output of exactly one PSObject is merged; zero or
								// several results leave the object unchanged.
								if (activity.Output.OutputValue.Count == 1)
								{
									IEnumerable<KeyValuePair<string, object>> keyValuePairEnumerable = null;
									if (activity.Delegate_PostExecute != null)
									{
										keyValuePairEnumerable = activity.Delegate_PostExecute(activity.Output.OutputValue[0], activity.Output, activity.Input);
									}
									var obj = ConverHelprer.ConverPSObjectToExchangeObject(activity.Output.OutputValue[0], Context.AnchorID, Context.ObjectType, keyValuePairEnumerable);
									ECConnectorHelper.MergeExchangeObject(obj, exObject);
								}
							}
						}
					}
				}
				yield return exObject;
			}
		}

		/// <summary>
		/// Starts at index 1 because activity 0 already produced the objects, and drops
		/// IsGetWithoutIdentity activities because ExecuteActivityWithoutIdentity handles those in
		/// bulk.
		/// </summary>
		List<ECActivity> GetListValidForImportActivity(QcAttributeNameCollection attributesToLoad)
		{
			var list = new List<ECActivity>();
			for (int i = 1; i < Count; i++)
			{
				if (ECConnectorHelper.IsActivitySuppotParametersForExport(this[i][0].Name, Context, attributesToLoad) && !this[i].IsNotMatch(Input) && !this[i].IsGetWithoutIdentity)
				{
					list.Add(this[i]);
				}
			}
			return list;
		}

		/// <summary>
		/// Create path: runs the matching activities in order against one objectID, capturing a new
		/// object ID for later activities when one is returned.
		/// </summary>
		public void Execute(ExchangeConnection rs, QcAttributeCollection attrs, string objectID = null)
		{
			Input.ExchangeConnection = rs;
			SetContext(attrs);

			foreach (ECActivity activity in this)
			{
				if (activity.IsNotMatch(Input))
				{
					continue;
				}

				activity.SetContext(this);

				if (activity.IsCustomActivity)
				{
					MakeCustomActivity(activity, true, rs, objectID);
					break;
				}
				ExecuteActivity(activity, rs, objectID);
				WorkflowOutput.Add(activity[0].Id, activity.Output);
				AddRangeOutputValue(activity.Output.OutputValue, Context.ObjectType, activity);

				// Only a single result sets Identity; later cmdlets with UseParentId then receive
				// this ID as their Identity parameter.
				if (activity.IsReturnObjectId && activity.Output.OutputValue != null && activity.Output.OutputValue.Count == 1)
				{
					string objectResponse = ECConnectorHelper.GetObjectID(activity.Output.OutputValue[0], Context.AnchorID);
					Identity = new KeyValuePair<string, object>(Identity.Key, objectResponse);
				}
			}
		}

		/// <summary>
		/// Plain attribute sets are copied straight into Input after all per-call state is cleared.
		/// </summary>
		private void SetContext(QcAttributeCollection attrs)
		{
			Input.ResetContext();
			WorkflowOutput.Clear();
			OutputObjects.Clear();

			foreach (QcAttribute attribute in attrs)
			{
				Input.Add(attribute.Name, ConverHelprer.ConvertQCAttributeToObject(attribute));
			}
		}

		/// <summary>
		/// Each change becomes a full Replace value plus, where needed, separate Add and Delete
		/// value lists. When refAttribute is given, it supplies the Add or Delete list and no diff
		/// is computed.
		/// </summary>
		private void SetContext(QcAttributeModificationCollection attrs, SystemEntry targetObject, QcAttributeModification refAttribute)
		{
			Input.ResetContext();
			WorkflowOutput.Clear();
			OutputObjects.Clear();

			foreach (QcAttributeModification attribute in attrs)
			{
				switch (attribute.Operation)
				{
					case QcAttributeOperation.Replace:
						Input.Add(attribute.Name, ConverHelprer.ConvertQCAttributeToObject(attribute));
						if (refAttribute != null)
						{
							if (refAttribute.Operation == QcAttributeOperation.Delete)
							{
								Input.Add(refAttribute.Name, ConverHelprer.ConvertQCAttributeToArray(refAttribute), QcAttributeOperation.Delete);
							}
							if (refAttribute.Operation == QcAttributeOperation.Add)
							{
								Input.Add(refAttribute.Name, ConverHelprer.ConvertQCAttributeToArray(refAttribute), QcAttributeOperation.Add);
							}
						}
						else
						{
							// Without refAttribute, both sides are lowercased and compared.
							// Example: stored {a,b} and new {B,c} give Add {c} and Delete {a}.
							object[] entryValue = ConverHelprer.ConvertSystemEntryToArray(targetObject, attribute.Name).Select(x => ConverHelprer.ToLower(x)).ToArray();
							object[] modifyValue = ConverHelprer.ConvertQCAttributeToArray(attribute).Select(x => ConverHelprer.ToLower(x)).ToArray();
							Input.Add(attribute.Name, modifyValue.Except(entryValue).ToArray(), QcAttributeOperation.Add);
							Input.Add(attribute.Name, entryValue.Except(modifyValue).ToArray(), QcAttributeOperation.Delete);
						}
						break;
					case QcAttributeOperation.Add:
						{
							var entryValue = ConverHelprer.ConvertSystemEntryToArray(targetObject, attribute.Name);
							var modifyValue = ConverHelprer.ConvertQCAttributeToArray(attribute);
							// Replace becomes the union of stored and added values. Example:
							// stored {x} plus added {y} gives Replace {x,y} and Add {y}.
							Input.Add(attribute.Name, ConverHelprer.ConverListObjectToObject(entryValue.Union(modifyValue).ToList()), QcAttributeOperation.Replace);
							if (refAttribute == null)
							{
								Input.Add(attribute.Name, modifyValue.ToArray(), QcAttributeOperation.Add);
							}
						}
						break;
					case QcAttributeOperation.Delete:
						{
							var entryValue = ConverHelprer.ConvertSystemEntryToArray(targetObject, attribute.Name);
							var modifyValue = ConverHelprer.ConvertQCAttributeToArray(attribute);
							// Replace becomes the stored values minus the removed ones. Example:
							// stored {x,y} minus {y} gives Replace {x} and Delete {y}.
							Input.Add(attribute.Name, ConverHelprer.ConverListObjectToObject(entryValue.Except(modifyValue).ToList()), QcAttributeOperation.Replace);
							if (refAttribute == null)
							{
								Input.Add(attribute.Name, modifyValue, QcAttributeOperation.Delete);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// All error messages are joined with no separator into a single exception, so any
		/// non-terminating cmdlet error fails the whole call.
		/// </summary>
		private void CheckError(PSDataCollection<ErrorRecord> error)
		{
			if (error != null && error.Count > 0)
			{
				string errorString = string.Empty;
				foreach (ErrorRecord er in error)
				{
					errorString += er.Exception.Message;
				}
				_log.Debug(errorString);
				throw (new InvalidOperationException(errorString));
			}
		}

		/// <summary>
		/// The identity parameter comes from objectID unless the cmdlet uses the parent ID, in
		/// which case Identity.Value is used. Either one is added only when it is non-null.
		/// </summary>
		void AddCommand(PowerShell powershell, ECCmdletActivity sa, string objectID, string domainControler)
		{
			Command command = new Command(sa.Command);
			if (!sa.UseParentId && objectID != null)
			{
				command.Parameters.Add(new CommandParameter(Identity.Key, objectID));
			}
			if (sa.UseParentId && Identity.Value != null)
			{
				command.Parameters.Add(new CommandParameter(Identity.Key, Identity.Value));
			}
			// The connection's domain controller is added only when the activity input does not
			// already name one.
			if (!sa.Input.Keys.Any(x => x == "DomainController"))
			{
				command.Parameters.Add(new CommandParameter("DomainController", domainControler));
			}
			foreach (string key in sa.Input.Keys)
			{
				// Each remaining input key becomes a parameter unless the cmdlet's validity
				// delegate rejects it for this context.
				if (!sa.Delegate_IsInvalidParameter(key, sa.Input, Context, sa.Name))
				{
					object obj = null;
					if (sa.Input.TryGetValue(key, out obj))
					{
						command.Parameters.Add(new CommandParameter(key, ConverHelprer.ConvertArrayToObject(obj)));
					}
				}
			}

			// The pre-execute delegate sees the complete command before it is appended, so it can
			// still change or add parameters.
			sa.Delegate_PreExecute(command, sa.Input);
			powershell.Commands.AddCommand(command);
		}

		/// <summary>
		/// A null collection is skipped; each PSObject is converted with the anchor and object
		/// type, plus any extra pairs from the activity's post-execute delegate.
		/// </summary>
		private void AddRangeOutputValue(Collection<PSObject> collection, string objectType, ECActivity activity)
		{
			if (collection == null)
			{
				return;
			}
			foreach (var ps in collection)
			{
				if (activity.Delegate_PostExecute != null)
				{
					OutputObjects.Add(ConverHelprer.ConverPSObjectToExchangeObject(ps, Context.AnchorID, objectType, activity.Delegate_PostExecute(ps, activity.Output, activity.Input)));
				}
				else
				{
					OutputObjects.Add(ConverHelprer.ConverPSObjectToExchangeObject(ps, Context.AnchorID, objectType, null));
				}
			}
		}

		/// <summary>
		/// Writes the pipeline as one debug line with array values quoted one by one; any failure
		/// while formatting is logged and swallowed, so logging never stops a run.
		/// </summary>
		private void WriteToLog(PowerShell powershell)
		{
			try
			{
				var commandCmd = string.Empty;
				foreach (Command cmd in powershell.Commands.Commands)
				{
					commandCmd += cmd.CommandText;
					if (!cmd.IsScript)
					{
						foreach (CommandParameter para in cmd.Parameters)
						{
							if (para.Value is object[])
							{
								var commandPara = string.Empty;

								foreach (object val in para.Value as object[])
								{
									commandPara += string.Format("'{0}' ", val.ToString());
								}
								commandCmd += string.Format(" -{0} {1}", para.Name, commandPara);
							}
							else
							{
								commandCmd += string.Format(" -{0} {1}", para.Name, para.Value);
							}
						}
					}
				}
				_log.Debug(commandCmd);
			}
			catch (Exception ex)
			{
				_log.Debug(ex.Message);
			}
		}

		/// <summary>
		/// Returns true when any cmdlet of the activity has no accepted input parameters and the
		/// activity allows skipping. Identity and DomainController are added later in AddCommand,
		/// so they are not counted here.
		/// </summary>
		bool CheckIgnoreEmptyActivity(ECActivity activity)
		{
			foreach (ECCmdletActivity command in activity)
			{
				int paraCount = 0;
				foreach (string key in command.Input.Keys)
				{
					if (!command.Delegate_IsInvalidParameter(key, command.Input, Context, command.Name))
					{
						object obj = null;
						if (command.Input.TryGetValue(key, out obj))
						{
							paraCount++;
						}
					}
				}
				if (paraCount == 0 && activity.IgnoreEmptyActivity)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each activity gets its own PowerShell instance on the shared runspace, and all its
		/// cmdlets are chained into one pipeline with the activity's Input.
		/// </summary>
		private void ExecuteActivity(ECActivity activity, ExchangeConnection rs, string objectID)
		{
			using (var powershell = PowerShell.Create())
			{
				powershell.Runspace = rs.Runspace;
				foreach (ECCmdletActivity commandActivity in activity)
				{
					commandActivity.Input = activity.Input;
					AddCommand(powershell, commandActivity, objectID, rs.DomainControler);
				}

				// The check runs after AddCommand, so the pre-execute delegates have already run.
				// A skipped activity leaves Output.OutputValue as it was.
				if (CheckIgnoreEmptyActivity(activity))
				{
					_log.Debug(string.Format("Ignore empty activity {0}", activity[0].Id));
					return;
				}
				activity.Output.OutputValue = InvokePowershell(powershell, activity.SkipError);
			}
		}

		/// <summary>
		/// Runs bulk activities once with the caller's objectID, rather than once per object, and
		/// matches the results back to each imported object through the activity's EqualsObject
		/// delegate.
		/// </summary>
		void ExecuteActivityWithoutIdentity(ExchangeConnection rs, QcAttributeNameCollection attributesToLoad, string objectID = null)
		{
			for (int i = 1; i < Count; i++)
			{
				if (this[i].IsGetWithoutIdentity && ECConnectorHelper.IsActivitySuppotParametersForExport(this[i][0].Name, Context, attributesToLoad) && !this[i].IsNotMatch(Input))
				{
					this[i].SetContext(this);
					try
					{
						// A failure is only logged, so the other bulk activities and the import
						// still go on.
						ExecuteActivity(this[i], rs, objectID);
					}
					catch (Exception ex)
					{
						_log.Error(ex.Message);
					}

					var exchangeObjects = new List<ExchangeObject>();
					if (this[i].Output.OutputValue != null)
					{
						foreach (var ps in this[i].Output.OutputValue)
						{
							exchangeObjects.Add(ConverHelprer.ConverPSObjectToExchangeObject(ps, Context.AnchorID, Context.ObjectType, null));
						}
						foreach (var exObject in OutputObjects)
						{
							// The loop variables are copied into locals before the lambda uses
							// them.
							var exObName = exObject;
							var keyName = this[i].EqualsObject;
							var obj = exchangeObjects.Where(x => keyName(exObName, x)).ToArray();
							if (obj != null && obj.Length > 0)
							{
								// When several results match an object, only the first one is
								// merged into it.
								ECConnectorHelper.MergeExchangeObject(obj[0], exObject);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Output is collected before the error check, so when errors are found and the exception
		/// is thrown, that output never reaches the caller.
		/// </summary>
		private Collection<PSObject> InvokePowershell(PowerShell powershell, bool skipError = false)
		{
			WriteToLog(powershell);
			var output = powershell.Invoke();
			if (!skipError)
			{
				CheckError(powershell.Streams.Error);
			}
			return output;
		}

		/// <summary>
		/// Chooses the handler by the name of the first cmdlet; any other name does nothing.
		/// </summary>
		void MakeCustomActivity(ECActivity activity, bool isCreate, ExchangeConnection rs, string objectID = null)
		{
			if (activity == null || activity.Count == 0)
			{
				return;
			}
			switch (activity[0].Name)
			{
				case "DistributionGroupMember":
					MakeActivityDistributionGroupMember(activity, rs, objectID);
					break;
				case "MailboxPermission":
					MakePermissionActivity(activity, rs, objectID);
					break;
			}
		}

		/// <summary>
		/// Removals run before additions, each from the Members entry of the activity's Delete or
		/// Add parameters.
		/// </summary>
		void MakeActivityDistributionGroupMember(ECActivity activity, ExchangeConnection rs, string objectID = null)
		{
			object delMembers = null;
			if (activity.Input.DeleteParameters != null && activity.Input.DeleteParameters.TryGetValue("Members", out delMembers))
			{
				MakeActivityDistributionGroupMember("Remove-DistributionGroupMember", rs, delMembers, objectID);
			}

			object addMembers = null;
			if (activity.Input.AddParameters != null && activity.Input.AddParameters.TryGetValue("Members", out addMembers))
			{
				MakeActivityDistributionGroupMember("Add-DistributionGroupMember", rs, addMembers, objectID);
			}
		}

		/// <summary>
		/// Runs one cmdlet per member, with Confirm false to suppress the prompt. An exception from
		/// one member stops the remaining members.
		/// </summary>
		void MakeActivityDistributionGroupMember(string cmdletName, ExchangeConnection rs, object objectList, string objectID = null)
		{
			if (objectList != null && objectList is object[])
			{
				object[] list = objectList as object[];
				foreach (object member in list)
				{
					using (var pws = PowerShell.Create())
					{
						try
						{
							pws.Runspace = rs.Runspace;
							pws.AddCommand(cmdletName)
								.AddParameter("Identity", objectID == null ? Identity.Value : objectID)
								.AddParameter("DomainController", rs.DomainControler)
								.AddParameter("Member", member)
								.AddParameter("Confirm", false);
							InvokePowershell(pws);
						}
						finally
						{
							if (pws != null)
							{
								pws.Dispose();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each source attribute is tied to one access right and a deny flag. The Inherited
		/// attributes send the same rights and flags as their direct counterparts. SendAs is
		/// handled only on Exchange 2007 connections.
		/// </summary>
		void MakePermissionActivity(ECActivity activity, ExchangeConnection rs, string objectID = null)
		{
			MakePermissionActivity(activity, rs, "FullAccessUsers", "FullAccess", false, objectID);
			MakePermissionActivity(activity, rs, "ExternalAccountUsers", "ExternalAccount", false, objectID);
			MakePermissionActivity(activity, rs, "DeleteItemUsers", "DeleteItem", false, objectID);
			MakePermissionActivity(activity, rs, "ReadPermissionUsers", "ReadPermission", false, objectID);
			MakePermissionActivity(activity, rs, "ChangePermissionUsers", "ChangePermission", false, objectID);
			MakePermissionActivity(activity, rs, "ChangeOwnerUsers", "ChangeOwner", false, objectID);

			MakePermissionActivity(activity, rs, "FullAccessDenyUsers", "FullAccess", true, objectID);
			MakePermissionActivity(activity, rs, "ExternalAccountDenyUsers", "ExternalAccount", true, objectID);
			MakePermissionActivity(activity, rs, "DeleteItemDenyUsers", "DeleteItem", true, objectID);
			MakePermissionActivity(activity, rs, "ReadPermissionDenyUsers", "ReadPermission", true, objectID);
			MakePermissionActivity(activity, rs, "ChangePermissionDenyUsers", "ChangePermission", true, objectID);
			MakePermissionActivity(activity, rs, "ChangeOwnerDenyUsers", "ChangeOwner", true, objectID);

			MakePermissionActivity(activity, rs, "FullAccessInheritedUsers", "FullAccess", false, objectID);
			MakePermissionActivity(activity, rs, "ExternalAccountInheritedUsers", "ExternalAccount", false, objectID);
			MakePermissionActivity(activity, rs, "DeleteItemInheritedUsers", "DeleteItem", false, objectID);
			MakePermissionActivity(activity, rs, "ReadPermissionInheritedUsers", "ReadPermission", false, objectID);
			MakePermissionActivity(activity, rs, "ChangePermissionInheritedUsers", "ChangePermission", false, objectID);
			MakePermissionActivity(activity, rs, "ChangeOwnerInheritedUsers", "ChangeOwner", false, objectID);

			MakePermissionActivity(activity, rs, "FullAccessDenyInheritedUsers", "FullAccess", true, objectID);
			MakePermissionActivity(activity, rs, "ExternalAccountDenyInheritedUsers", "ExternalAccount", true, objectID);
			MakePermissionActivity(activity, rs, "DeleteItemDenyInheritedUsers", "DeleteItem", true, objectID);
			MakePermissionActivity(activity, rs, "ReadPermissionDenyInheritedUsers", "ReadPermission", true, objectID);
			MakePermissionActivity(activity, rs, "ChangePermissionDenyInheritedUsers", "ChangePermission", true, objectID);
			MakePermissionActivity(activity, rs, "ChangeOwnerDenyInheritedUsers", "ChangeOwner", true, objectID);

			if (rs.Version == ExchangeConnectorUI.ExchangeVersion.Exchange_2007)
			{
				MakePermissionActivity(activity, rs, "SendAsUsers", "SendAs", false, objectID);
				MakePermissionActivity(activity, rs, "SendAsDenyUsers", "SendAs", true, objectID);
				MakePermissionActivity(activity, rs, "SendAsInheritedUsers", "SendAs", false, objectID);
				MakePermissionActivity(activity, rs, "SendAsDenyInheritedUsers", "SendAs", true, objectID);
			}
		}

		/// <summary>
		/// Runs one mailbox-permission cmdlet per user, adding the Deny switch only for deny
		/// attributes. The identity falls back to Identity.Value when objectID is null.
		/// </summary>
		void MakePermissionActivity(string cmdletName, ExchangeConnection rs, object objectList, string permissionName, bool isDeny, string objectID = null)
		{
			if (objectList != null && objectList is object[])
			{
				object[] list = objectList as object[];
				foreach (object user in list)
				{
					using (var pws = PowerShell.Create())
					{
						try
						{
							pws.Runspace = rs.Runspace;
							pws.AddCommand(cmdletName)
								.AddParameter("Identity", objectID == null ? Identity.Value : objectID)
								.AddParameter("DomainController", rs.DomainControler)
								.AddParameter("User", user)
								.AddParameter("AccessRights", permissionName)
								.AddParameter("Confirm", false);

							if (isDeny)
							{
								pws.AddParameter("Deny", true);
							}

							InvokePowershell(pws);
						}
						finally
						{
							if (pws != null)
							{
								pws.Dispose();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For one attribute, removes the users in its Delete list first, then adds the users in
		/// its Add list.
		/// </summary>
		void MakePermissionActivity(ECActivity activity, ExchangeConnection rs, string attributeName, string permissionName, bool isDeny, string objectID = null)
		{
			object delUsers = null;
			if (activity.Input.DeleteParameters != null && activity.Input.DeleteParameters.TryGetValue(attributeName, out delUsers))
			{
				MakePermissionActivity("Remove-MailboxPermission", rs, delUsers, permissionName, isDeny, objectID);
			}

			object addUsers = null;
			if (activity.Input.AddParameters != null && activity.Input.AddParameters.TryGetValue(attributeName, out addUsers))
			{
				MakePermissionActivity("Add-MailboxPermission", rs, addUsers, permissionName, isDeny, objectID);
			}
		}
	}
}
