/*
 * Provides the shared state and arithmetic for recurring timetables: a start time, a period and a
 * schedule type, with equality and XML support. Subclasses supply GetNextTime and the tick size of
 * their counting unit, then call GetRemainder, which counts the whole periods passed since the
 * start and returns the time left until the next one. WriteXml emits a timetable element carrying
 * the schedule type, the start time in two forms and the period split into days, hours and
 * minutes. ReadXml picks these elements up by name at any depth inside the element it starts on.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [Serializable]
    public abstract class BaseTimetable : ITimetable, IXmlSerializable
    {
        private ScheduleType scheduleType;
        private DateTime startDateTime;
        private TimeSpan period;

        /// <summary>
        /// Length of one counting unit in ticks. It must match the unit of the counts a subclass
        /// passes to GetRemainder, for example one minute when those counts are whole minutes.
        /// </summary>
        protected abstract long TicksPerUnit { get; }

        #region ITimetable Members

        /// <summary>
        /// The setters are private, so after construction these values change only through ReadXml.
        /// </summary>
        public DateTime StartDateTime
        {
            get { return startDateTime; }
            private set { startDateTime = value; }
        }


        public TimeSpan Period
        {
            get { return period; }
            private set { period = value; }
        }


        public ScheduleType ScheduleType
        {
            get { return scheduleType; }
            private set { scheduleType = value; }
        }


        public abstract DateTime GetNextTime(DateTime currentTime);

        #endregion

        /// <summary>
        /// Leaves start, period and schedule type at their default values so that ReadXml can fill
        /// them afterwards.
        /// </summary>
        public BaseTimetable()
        {
        }


        public BaseTimetable(DateTime startDateTime, TimeSpan period, ScheduleType scheduleType)
        {
            this.startDateTime = startDateTime;
            this.period = period;
            this.scheduleType = scheduleType;
        }


        /// <summary>
        /// Example in days: start at 09:00 on day 0, period 2 days, current time 15:00 on day 3.
        /// The interval is 3 days 6 hours, so intervalUnits is 3, periodUnits is 2 and quotient is
        /// 1. Subtracting 2 days leaves 1 day 6 hours, and 2 days minus that gives 18 hours,
        /// landing on 09:00 of day 4. A current time exactly on a boundary yields a full Period
        /// rather than zero.
        /// </summary>
        protected TimeSpan GetRemainder(TimeSpan interval, int intervalUnits, int periodUnits)
        {
            // A period shorter than one unit truncates to 0 units and ends up here, as does a zero
            // or negative period.
            if (periodUnits <= 0)
            {
                throw new ArgumentOutOfRangeException("periodUnits", "Period can't be 0!");
            }

            int quotient = intervalUnits / periodUnits;
            TimeSpan remainder = Period - (interval - new TimeSpan(TicksPerUnit * quotient * periodUnits));

            return remainder;
        }


        /// <summary>
        /// Matches on start time, period and runtime type only; ScheduleType takes no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherTimetable = obj as BaseTimetable;
            if (otherTimetable == null)
            {
                return false;
            }

            bool timeAndSpanMatch = StartDateTime == otherTimetable.StartDateTime &&
                                    Period == otherTimetable.Period;
            bool typesEqual = GetType() == otherTimetable.GetType();

            return timeAndSpanMatch && typesEqual;
        }


        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares, so equal timetables hash alike.
            // Adding the period to a start near DateTime.MaxValue throws
            // ArgumentOutOfRangeException.
            return (StartDateTime + Period).GetHashCode();
        }


        #region IXmlSerializable Members

        public virtual XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// If both elements are present, the invariant-culture start time wins. The
        /// culture-dependent "startTime" is used only when no invariant-culture start time has been
        /// read (5.3 timetables write only "startTime"), so read order does not matter.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            bool invariantStart = false;
            // Reads up to and past the end element matching the starting element.
            int startDepth = reader.Depth;
            // An empty element has no end tag, so it is consumed here and nothing is read.
            if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            while (reader.Read())
            {
                // Only the end tag at the starting depth ends the read, so end tags of nested
                // elements such as timetable are passed over.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
                {
                    reader.Read();
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "timetable":
                                if (reader.MoveToAttribute("scheduleType"))
                                {
                                    string text = reader.ReadContentAsString();

                                    ScheduleType = (ScheduleType)Enum.Parse(typeof(ScheduleType), text);
                                }
                                break;

                            case "startTime":
                                if (reader.MoveToAttribute("value"))
                                {
                                    if (!invariantStart)
                                    {
                                        string text = reader.ReadContentAsString();
                                        // Convert.ToDateTime without a culture parses with the
                                        // current culture, which matches how WriteXml formats
                                        // startTime.
                                        StartDateTime = Convert.ToDateTime(text);
                                    }
                                }
                                break;

                            case "startTimeInvariantCulture":
                                if (reader.MoveToAttribute("value"))
                                {
                                    string startTimeText = reader.ReadContentAsString();
                                    StartDateTime = Convert.ToDateTime(startTimeText, CultureInfo.InvariantCulture);
                                    invariantStart = true;
                                }
                                break;

                            case "period":
                                {
                                    int numberOfDays = 0;
                                    if (reader.MoveToAttribute("days"))
                                    {
                                        numberOfDays = reader.ReadContentAsInt();
                                    }

                                    int numberOfHours = 0;
                                    if (reader.MoveToAttribute("hours"))
                                    {
                                        numberOfHours = reader.ReadContentAsInt();
                                    }

                                    int numberOfMinutes = 0;
                                    if (reader.MoveToAttribute("minutes"))
                                    {
                                        numberOfMinutes = reader.ReadContentAsInt();
                                    }

                                    // Missing attributes count as zero; for example, days=1 and
                                    // minutes=30 give 1.00:30:00.
                                    Period = new TimeSpan(numberOfDays, numberOfHours, numberOfMinutes, 0);
                                }
                                break;
                        }

                        break;
                }
            }
        }


        public virtual void WriteXml(XmlWriter writer)
        {
            // The timetable element sits inside the element the serializer opens, which is why
            // ReadXml looks for timetable by name.
            writer.WriteStartElement("timetable");
            writer.WriteAttributeString("scheduleType", Enum.GetName(typeof(ScheduleType), ScheduleType));
            writer.WriteStartElement("startTimeInvariantCulture");
            writer.WriteAttributeString("value", StartDateTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteStartElement("startTime");
            // Formatted with the current culture, so only a reader running under a compatible
            // culture can parse this form back.
            writer.WriteAttributeString("value", StartDateTime.ToString());
            writer.WriteEndElement();
            // Each component is written only when it is positive, and seconds are not written, so
            // a 1:30:45 period reads back as 1:30:00.
            writer.WriteStartElement("period");
            {
                int daysValue = Period.Days;

                if (daysValue > 0)
                {
                    writer.WriteAttributeString("days", daysValue.ToString());
                }

                int hoursValue = Period.Hours;

                if (hoursValue > 0)
                {
                    writer.WriteAttributeString("hours", hoursValue.ToString());
                }

                int minutesValue = Period.Minutes;

                if (minutesValue > 0)
                {
                    writer.WriteAttributeString("minutes", minutesValue.ToString());
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
