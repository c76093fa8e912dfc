/*
 * Declares threshold kinds and a contract that computes the next time from a given current time.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public enum ThresholdType
   {
      NumberOfOperations,
      PercentOfScope
   }

   public interface ITimetable
   {
      DateTime GetNextTime(DateTime currentTime);
   }
}
