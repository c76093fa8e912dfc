/*
 * Converts connector data between the engine's encrypted form and the connector's plain form using
 * the shared encryption service. Connection parameters are decrypted through
 * ServiceEnvironment.Instance, while system entries and requests are first cloned with
 * XmlTools.Clone and then have their attribute lists rebuilt. Each rebuild runs the attributes
 * through Substitute, which converts only the flagged items and keeps their order and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using static Torritix.QuickConnect.ServiceModel.Internal.Encryption;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Properties = Torritix.QuickConnect.ServerCommon.Properties;
using Utils = Torritix.QuickConnect.ServerCommon.Utils;

namespace Torritix.QuickConnect.Server {
	public static class ConnectorDecryptionHelper {
		/// <summary>
		/// Lazily yields each item of src, passing it through converter when predicate matches and
		/// returning it unchanged otherwise, so nothing is read until the result is enumerated.
		/// </summary>
		private static IEnumerable<T> Substitute<T>(IEnumerable<T> src, Func<T, bool> predicate, Converter<T, T> converter) {
			foreach (T i in src) {
				if (predicate(i)) {
					yield return converter(i);
				}
				else {
					yield return i;
				}
			}
		}

		public static void DecryptConnectionParameters(IConnectionParameterCollection parameters) {
			// Any failure, including the type check below, is rethrown as an ApplicationException
			// whose message embeds the inner exception's text.
			try {
				ConnectionParameterCollection cpc = parameters as ConnectionParameterCollection;
				if (null == cpc) {
					throw new InvalidOperationException("only instance of ConnectionParameterCollection is accepted");
				}
				ServiceEnvironment.Instance.SharedEncryption.DecryptConnectionParameters(cpc);
			}
			catch (Exception ex) {
				throw new ApplicationException(string.Format(ServerCommon.Properties.ErrorStrings.CannotDecryptConnectionParameters, Utils.BuildExceptionMessage(ex)));
			}
		}

		public static SystemEntry ConvertFromConnectorToEngine(SystemEntry src) {
			// A null entry, or one with no Secure attribute, is returned as the same reference
			// without cloning.
			if (null != src && src.Attributes.Any(i => i.Secure)) {
				SystemEntry se = XmlTools.Clone(src);
				// ToArray must run before Clear, because Substitute reads se.Attributes lazily and
				// would yield nothing once the list is emptied.
				QcAttribute[] attrs = Substitute(se.Attributes, i => i.Secure, i => SharedEncryption.EncryptQcAttribute(i)).ToArray();
				se.Attributes.Clear();
				se.Attributes.AddRange(attrs);
				return se;
			}
			return src;
		}

		public static SystemEntry ConvertFromEngineToConnector(SystemEntry src) {
			// Mirror of the method above: only Encrypted attributes are decrypted, and null or
			// unencrypted entries come back as is.
			if (null != src && src.Attributes.Any(i => i.Encrypted)) {
				SystemEntry se = XmlTools.Clone(src);
				QcAttribute[] attrs = Substitute(se.Attributes, i => i.Encrypted, i => SharedEncryption.DecryptQcAttribute(i)).ToArray();
				se.Attributes.Clear();
				se.Attributes.AddRange(attrs);
				return se;
			}
			return src;
		}

		public static QcAttributeModification[] ConvertFromEngineToConnector(QcAttributeModificationCollection src) {
			return Substitute(src,
				i => i.Encrypted,
				i => new QcAttributeModification(
							i.Name,
							i.Type,
							SharedEncryption.DecryptQcAttribute(i).Values,
							i.Operation)
				).ToArray();
		}

		public static QcAttribute[] ConvertFromEngineToConnector(QcAttributeCollection src) {
			return Substitute(src,
				i => i.Encrypted,
				i => SharedEncryption.DecryptQcAttribute(i)
				).ToArray();
		}

		public static Request ConvertUpdateRequestFromEngineToConnector(Request src) {
			// Works on a clone, replacing the update's modifications with their decrypted forms.
			Request tmp = XmlTools.Clone(src);
			UpdateRequest ur = tmp.AsUpdateRequest();
			QcAttributeModification[] attrs = ConvertFromEngineToConnector(ur.Attributes);
			ur.Attributes.Clear();
			ur.Attributes.AddRange(attrs);
			return tmp;
		}

		/// <summary>
		/// Same steps as the update case, applied to the deprovision request's modifications.
		/// </summary>
		public static Request ConvertDeprovisionRequestFromEngineToConnector(Request src) {
			Request tmp = XmlTools.Clone(src);
			DeprovisionRequest ur = tmp.AsDeprovisionRequest();
			QcAttributeModification[] attrs = ConvertFromEngineToConnector(ur.Attributes);
			ur.Attributes.Clear();
			ur.Attributes.AddRange(attrs);
			return tmp;
		}

		public static Request ConvertProvisionRequestFromEngineToConnector(Request src) {
			// Provision requests carry plain attributes, so the QcAttributeCollection overload is
			// used.
			Request tmp = XmlTools.Clone(src);
			ProvisionRequest pr = tmp.AsProvisionRequest();
			QcAttribute[] attrs = ConvertFromEngineToConnector(pr.Attributes);
			pr.Attributes.Clear();
			pr.Attributes.AddRange(attrs);
			return tmp;
		}
	}
}
