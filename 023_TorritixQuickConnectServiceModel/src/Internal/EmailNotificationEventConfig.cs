/*
 * Holds one e-mail notification rule: the event type, recipients, subject, which workflow steps to
 * report on and which error kinds to ignore. Everything is stored as attributes of a single
 * mailEventConfig element, so LoadDataFrom copies a config by going through its XML.
 * GetNotificationStepsIndexes turns the steps text, such as "1, 3-5", into zero-based step indexes
 * with help from AddRange.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class EmailNotificationEventConfig : IdentifiedConfigurationObject<EmailNotificationEventConfig>
    {
        private const string mailEventConfigTag = "mailEventConfig";
        private const string emailConfigIdTag = "emailConfigId";
        private const string typeTag = "type";
        private const string recipientsTag = "recipients";
        private const string subjectTag = "subject"; 
        private const string stepsTag = "steps";
        private const string allStepsTag = "allSteps";
        private const string ignoreNonFatalTag = "ignoreNonFatal";
        private const string ignoreMappingTag = "ignoreMapping";

        private EMailNotificationEvents _eMailNotificationEvent;
        private string _eMailRecipients;
        private string _eMailSubject;
        /// <summary>
        /// Raw steps text as entered, such as "1, 3-5"; it is parsed only when
        /// GetNotificationStepsIndexes is called.
        /// </summary>
        private string _notificationStepsIndexes;
        /// <summary>
        /// Starts true while the other flags start false; GetNotificationStepsIndexes does not
        /// consult it.
        /// </summary>
        private bool _notifyAllSteps = true;
        private bool _ignoreNonFatalErrors;
        private bool _ignoreMappingErrors;

        public EMailNotificationEvents EMailNotificationEvent
        {
            get { return _eMailNotificationEvent; }
            set { _eMailNotificationEvent = value; }
        }

        public string EMailRecipients
        {
            get { return _eMailRecipients; }
            set { _eMailRecipients = value; }
        }

        public string EMailSubject
        {
            get { return _eMailSubject; }
            set { _eMailSubject = value; }
        }

        public string NotificationStepsIndexes
        {
            get { return _notificationStepsIndexes; }
            set { _notificationStepsIndexes = value; }
        }

        public bool NotifyAllSteps
        {
            get { return _notifyAllSteps; }
            set { _notifyAllSteps = value; }
        }

        public bool IgnoreNonFatalErrors
        {
            get { return _ignoreNonFatalErrors; }
            set { _ignoreNonFatalErrors = value; }
        }

        public bool IgnoreMappingErrors
        {
            get { return _ignoreMappingErrors; }
            set { _ignoreMappingErrors = value; }
        }

        public EmailNotificationEventConfig()
        { }

        /// <summary>
        /// returns a clone of the current config object
        /// </summary>
        /// <returns></returns>
        public EmailNotificationEventConfig Clone()
        {
            return XmlTools.Clone(this);
        }

        /// <summary>
        /// copies values 
        /// </summary>
        /// <param name="config"></param>
        public void LoadDataFrom(EmailNotificationEventConfig config)
        {
            // Parses the source's XML into this object, so fields whose attributes the source
            // lacks keep their current values here.
            using (XmlReader reader = XmlReader.Create(config.XmlRepresentation))
            {
                ReadXml(reader);
            }
        }

        /// <summary>
        /// returns a list of steps indexes to notify on 
        /// </summary>
        /// <param name="totalStepsCount">total epected steps </param>
        /// <returns></returns>
        public List<int> GetNotificationStepsIndexes(int totalStepsCount)
        {
            List<int> res = new List<int>();
            if (!string.IsNullOrEmpty(_notificationStepsIndexes))
            {
                // regex to check string validity
                Regex re = new Regex(@"^(?:\s*(?:(?<range>0*\d+\s*-\s*0*\d+)|(?<num>0*\d+))\s*,?)+$");
                // The pattern is anchored at both ends and repeats, so the whole text yields
                // either one match or none, and text that does not fit, such as "1;2", returns an
                // empty list. Within the match, each number and each range is a separate Capture
                // of its group. Leading zeros and spaces are allowed, and commas are optional.
                foreach (Match m in re.Matches(_notificationStepsIndexes))
                {
                    if (m.Success)
                    {
                        // The named groups pick out the two alternatives of the pattern: range
                        // holds "a-b" texts and num holds single numbers.
                        Group ranges = m.Groups["range"];
                        Group nums = m.Groups["num"];

                        // handle single numbers
                        foreach (Capture c in nums.Captures)
                        {
                            // All single numbers are added before any range, so the output follows
                            // this order and not the text order: "4, 1-2" with 10 steps gives [3,
                            // 0, 1]. Repeats are not removed, and a number too large for int makes
                            // int.Parse throw OverflowException.
                            int n1, n2;
                            n1 = n2 = int.Parse(c.Value);
                            AddRange(n1, n2, totalStepsCount, res);
                        }

                        // handle ranges
                        foreach (Capture c in ranges.Captures)
                        {
                            // Splitting on '-' gives the two bounds; spaces around them are
                            // accepted because int.Parse allows leading and trailing white space
                            // by default.
                            string[] numString = c.Value.Split(new char[] { '-' });
                            int n1, n2;
                            n1 = int.Parse(numString[0]);
                            n2 = int.Parse(numString[1]);
                            AddRange(n1, n2, totalStepsCount, res);
                        }

                    }
                }
            }

            return res;
        }

        /// <summary>
        /// adds a range of steps indexs
        /// </summary>
        /// <param name="number1"></param>
        /// <param name="number2"></param>
        /// <param name="res"></param>
        private void AddRange(int number1, int number2, int totalStepsCount, List<int> res)
        {
            // substract 1 so it could match the indexes of list not sequence
            number1 = number1 - 1;
            // The limit is number1 < totalStepsCount, so only indexes inside the step list are
            // added; for 10 steps, "11" adds nothing.
            while (number1 <= number2 - 1 && number1 < totalStepsCount)
            {
                // After the shift both bounds are inclusive: AddRange(3, 5, 10, res) adds 2, 3 and
                // 4, while a reversed range such as 5-3 adds nothing because 4 <= 2 fails.
                res.Add(number1++);
            }
        }

        #region XML serialization methods

        /// <summary>
        /// Handles each mailEventConfig element met before the reader ends. Enum.Parse throws on an
        /// unknown event name, and bool.Parse throws on text other than True or False in any letter
        /// case.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case mailEventConfigTag:
                            if (reader.MoveToAttribute(typeTag))
                            {
                                _eMailNotificationEvent = (EMailNotificationEvents)Enum.Parse(typeof(EMailNotificationEvents), reader.ReadContentAsString());
                            }

                            if (reader.MoveToAttribute(recipientsTag))
                            {
                                _eMailRecipients = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute(subjectTag))
                            {
                                _eMailSubject = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute(stepsTag))
                            {
                                _notificationStepsIndexes = reader.ReadContentAsString();
                            }

                            if (reader.MoveToAttribute(allStepsTag))
                            {
                                _notifyAllSteps = bool.Parse(reader.ReadContentAsString());
                            }

                            if (reader.MoveToAttribute(ignoreNonFatalTag))
                            {
                                _ignoreNonFatalErrors = bool.Parse(reader.ReadContentAsString());
                            }

                            if (reader.MoveToAttribute(ignoreMappingTag))
                            {
                                _ignoreMappingErrors = bool.Parse(reader.ReadContentAsString());
                            }
                        break;

                        default:
                            break;
                    }
                }
            }
            
        }

        /// <summary>
        /// Writes every field as an attribute of one element, the form ReadXml reads back; bools
        /// appear as True or False.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(mailEventConfigTag);
            writer.WriteAttributeString(typeTag,_eMailNotificationEvent.ToString());
            writer.WriteAttributeString(recipientsTag,_eMailRecipients);
            writer.WriteAttributeString(subjectTag,_eMailSubject);
            writer.WriteAttributeString(stepsTag, _notificationStepsIndexes);
            writer.WriteAttributeString(allStepsTag, _notifyAllSteps.ToString());
            writer.WriteAttributeString(ignoreNonFatalTag, _ignoreNonFatalErrors.ToString());
            writer.WriteAttributeString(ignoreMappingTag, _ignoreMappingErrors.ToString());
            writer.WriteEndElement();
        }

        #endregion
    }
}
