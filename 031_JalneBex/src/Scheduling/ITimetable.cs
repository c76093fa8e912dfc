/*
 * Computes the next run time from a given time, and is XML-serializable through IXmlSerializable.
 */
using System;
using System.Xml.Serialization;

namespace JalneBex.Scheduling
{
	public interface ITimetable : IXmlSerializable
	{
		DateTime GetNextTime(DateTime currentTime);
	}
}
