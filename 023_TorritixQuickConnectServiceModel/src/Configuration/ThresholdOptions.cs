using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Defaults: count-based stopping is off with a count of 0, and stopping on errors is on with a
    /// limit of 1000.
    /// </summary>
    public class ThresholdOptions
    {
        private bool   stopOnThreshold = false;
        private int    thresholdCount  = 0;
        private ThresholdType type = ThresholdType.NumberOfOperations;
        private bool stopOnError = true;
        private int errorCount = 1000;


        /// <summary>
        /// Internal, so only code in this assembly can create instances.
        /// </summary>
        internal ThresholdOptions()
        {
        }

        public bool StopOnThreshold
        {
            get
            {
                return this.stopOnThreshold;
            }
            set
            {
                this.stopOnThreshold = value;
            }
        }
        
        /// <summary>
        /// Any value is stored as given, including zero or negative.
        /// </summary>
        public int ThresholdCount
        {
            get
            {
                return thresholdCount;
            }
            set
            {
                thresholdCount = value;
            }
        }
        
        public ThresholdType Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool StopOnError
        {
            get { return stopOnError; }
            set { stopOnError = value; }
        }

        public int ErrorCount
        {
            get { return errorCount;  }
            set { errorCount = value; }
        }
    }
}
