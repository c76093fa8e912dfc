/*
 * Base class for timetables that have a start time, a repeat period and a schedule type,
 * serialized through a hand-written IXmlSerializable. Subclasses supply GetNextTime and
 * TicksPerUnit and can call GetRemainder to find the time left until the next period boundary.
 * WriteXml emits a timetable element with startTime and period children. ReadXml walks the element
 * it starts on down to its end tag and reads those values back. Equality compares the start, the
 * period and the concrete type.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace JalneBex.Scheduling.Timetables
{
    /// <summary>
    /// Represents common timetable base class.
    /// </summary>
    [Serializable]
    public abstract class BaseTimetable : ITimetable, IXmlSerializable
    {
        private ScheduleType scheduleType;
        private DateTime startDateTime;
        private TimeSpan period;

        protected static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; ReadXml then fills in the fields.
        /// </summary>
        public BaseTimetable()
        {
        }

        public BaseTimetable(DateTime startDateTime, TimeSpan period, ScheduleType scheduleType)
        {
            log.Debug("startDateTime: {0}, period: {1}, scheduleType: {2}", startDateTime, period, scheduleType);
            this.startDateTime = startDateTime;
            this.period = period;
            this.scheduleType = scheduleType;
        }

        public DateTime StartDateTime
        {
            get
            {
                return startDateTime;
            }

            // These private setters are used only by ReadXml.
            private set
            {
                startDateTime = value;
            }
        }

        public TimeSpan Period
        {
            get
            {
                return period;
            }

            private set
            {
                period = value;
            }
        }

        public ScheduleType ScheduleType
        {
            get
            {
                return scheduleType;
            }

            private set
            {
                scheduleType = value;
            }
        }

        public abstract DateTime GetNextTime(DateTime currentTime);

        protected abstract long TicksPerUnit { get; }
        /// <summary>
        /// Subtracts the whole periods contained in the interval and returns what is left of the
        /// current period. With periodUnits 3 and one-hour units, an interval of 7h20m and 7 units
        /// gives n = 2, an offset of 1h20m and a result of 1h40m. An exact multiple of 6h gives the
        /// full 3h, not zero. Period must equal periodUnits times TicksPerUnit for the result to
        /// agree.
        /// </summary>
        protected TimeSpan GetRemainder(TimeSpan interval, int intervalUnits, int periodUnits)
        {
            if (periodUnits <= 0)
                throw new ArgumentOutOfRangeException("periodUnits", "Period can't be 0!");

            int n = intervalUnits / periodUnits;

            TimeSpan result = this.Period - (interval - new TimeSpan(TicksPerUnit * n * periodUnits));

            return result;
        }

        #region Overrides Object
        /// <summary>
        /// Compares timetables by values.
        /// </summary>
        /// <param name="obj">The value to compare to</param>
        /// <returns>false if two objects are not referencing same value, true otherwise</returns>
        public override bool Equals(object obj)
        {
            BaseTimetable t = obj as BaseTimetable;
            if (t == null)
            {
                return false;
            }

            // ScheduleType is not part of equality.
            return
                this.StartDateTime == t.StartDateTime &&
                this.Period == t.Period &&
                this.GetType() == t.GetType();
        }

        /// <summary>
        /// Gets Hash value for this timetable
        /// </summary>
        /// <returns>The Hash value</returns>
        public override int GetHashCode()
        {
            // Equal timetables share start and period, so their hashes match. This throws if start
            // plus period passes DateTime.MaxValue.
            return (this.StartDateTime + this.Period).GetHashCode();
        }
        #endregion

        #region IXmlSerializer Implementation
        /// <summary>
        /// Returns null because this is a custom IXmlSerializable implementation.
        /// </summary>
        /// <remarks>DO NOT change this method!</remarks>
        public virtual XmlSchema GetSchema()
        {
            return null;
        }

        ///<param name="reader">Xml reader</param>
        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads up to and past the end element matching the starting element.
            int startDepth = reader.Depth;
            // A self-closing wrapper is consumed and the fields keep their defaults.
            if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            while (reader.Read())
            {
                // After the matching end tag, one more Read leaves the reader past this object, as
                // XmlSerializer expects.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
                {
                    reader.Read();
                    break;
                }

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Element names that are not matched are skipped silently.
                        switch (reader.Name)
                        {
                            case "timetable":
                                
                                string scheduleTypeString;
                                if (reader.MoveToAttribute("scheduleType"))
                                {
                                    scheduleTypeString = reader.ReadContentAsString();
                                    // Enum.Parse is case-sensitive and throws on an unknown name.
                                    this.ScheduleType = (ScheduleType)Enum.Parse(typeof(ScheduleType), scheduleTypeString);
                                }
                                break;

                            case "startTime":
                                string startDateTimeValue;
                                if (reader.MoveToAttribute("value"))
                                {
                                    startDateTimeValue = reader.ReadContentAsString();
                                    // The value is parsed with the current culture, matching the
                                    // culture-dependent ToString in WriteXml, so a round trip
                                    // holds only under the same culture, and fractional seconds
                                    // are lost.
                                    this.StartDateTime = Convert.ToDateTime(startDateTimeValue);
                                }
                                break;

                            case "period":
                                // A missing attribute counts as 0, matching WriteXml, which omits
                                // zero parts.
                                int days = 0;
                                if (reader.MoveToAttribute("days"))
                                {
                                    days = reader.ReadContentAsInt();
                                }

                                int hours = 0;
                                if (reader.MoveToAttribute("hours"))
                                {
                                    hours = reader.ReadContentAsInt();
                                }

                                int minutes = 0;
                                if (reader.MoveToAttribute("minutes"))
                                {
                                    minutes = reader.ReadContentAsInt();
                                }
                                
                                // Seconds are not kept: a period of 1d 2h 30m 15s is written and
                                // read back as 1.02:30:00.
                                this.Period = new TimeSpan(days, hours, minutes, 0);
                                break;
                        }
                        break;
                    // End tags of the child elements are passed over.
                    case XmlNodeType.EndElement: break;
                    // Any other node kind, such as text, whitespace or comments, is logged and
                    // skipped.
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        ///<param name="writer">Xml writer</param>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("timetable");
            writer.WriteAttributeString("scheduleType", Enum.GetName(typeof(ScheduleType), this.ScheduleType));

            writer.WriteStartElement("startTime");
            // Uses the default current-culture format, which ReadXml parses back.
            writer.WriteAttributeString("value", this.StartDateTime.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("period");
            // Only positive parts are written, so a zero or negative period writes no attributes
            // and reads back as zero.
            if (this.Period.Days > 0)
            {
                writer.WriteAttributeString("days", this.Period.Days.ToString());
            }

            if (this.Period.Hours > 0)
            {
                writer.WriteAttributeString("hours", this.Period.Hours.ToString());
            }

            if (this.Period.Minutes > 0)
            {
                writer.WriteAttributeString("minutes", this.Period.Minutes.ToString());
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion
    }
}
