/*
 * Computes the initial password of an object being provisioned from a value rule and adds it to
 * the provision request as an encrypted attribute under the configured attribute name.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using static Torritix.QuickConnect.ServiceModel.Internal.Encryption;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using RequestType = Torritix.QuickConnect.ServiceModel.Internal.RequestType;


    public class InitialPasswordCalculator
    {
        readonly ValueGenerationRule initialPasswordRule;
        readonly string pwdAttributeName;
        readonly ValueGenerationRuleCalculator ruleCalculator;


        /// <summary>
        /// All three arguments are required; the attribute name is used as given.
        /// </summary>
        public InitialPasswordCalculator(ValueGenerationRule initialPasswordRule, string pwdAttributeName, ValueGenerationRuleCalculator ruleCalculator)
        {
            if (initialPasswordRule == null) {
                throw new ArgumentNullException("initialPasswordRule");
            }

            if (pwdAttributeName == null) {
                throw new ArgumentNullException("pwdAttributeName");
            }

            if (ruleCalculator == null) {
                throw new ArgumentNullException("ruleCalculator");
            }

            this.initialPasswordRule = initialPasswordRule;
            this.pwdAttributeName = pwdAttributeName;
            this.ruleCalculator = ruleCalculator;
        }


        public void CalcInitialPassword(IOperation operation)
        {
            if (operation == null) {
                throw new ArgumentNullException("operation");
            }

            // The request must already exist and be a provision request, otherwise an
            // InvalidOperationException is thrown rather than the step being skipped.
            if (operation.OperationRequest == null) {
                throw new InvalidOperationException("operation.OperationRequest is null");
            }

            if (operation.OperationRequest.Type != RequestType.Provision) {
                throw new InvalidOperationException("wrong operation.OperationRequest.Type");
            }

            // ReSharper disable once PossibleNullReferenceException
            string initialPassword = this.ruleCalculator.CalcRuleSingleStringValue(this.initialPasswordRule, operation);
            // The password is computed before the typed request is taken, and nothing is added
            // when either one turns out null or the password is empty.
            var req = operation.OperationRequest.AsProvisionRequest();

            if ((!string.IsNullOrEmpty(initialPassword)) && (req != null)) {
                QcAttribute pwdAttribute = new QcAttribute(this.pwdAttributeName, initialPassword);
                // The plain attribute is only used as input to encryption; the request receives
                // only the encrypted attribute.
                QcAttribute encryptedPwdAttribute = SharedEncryption.EncryptQcAttribute(pwdAttribute);
                // ReSharper disable once PossibleNullReferenceException
                req.Attributes.Add(encryptedPwdAttribute);
            }
        }
    }
}
