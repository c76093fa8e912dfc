using System.Linq;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
    internal abstract class SequentialStatus : Status
    {
        /// <summary>
        /// Get set value indicates that process is complete all data are processed and
        /// </summary>
        public bool Complete { get; set; }

        /// <summary>
        /// Get - set value isn't valid if Complete is false
        /// Get - value indicates that process was cancelled on not.
        /// </summary>
        public bool Canceled { get; set; }

        public SequentialStatus()
        {
        }

        /// <summary>
        /// Abstract, so it has no Clone of its own. Subclass copy constructors chain here to keep
        /// Complete and Canceled.
        /// </summary>
        public SequentialStatus(SequentialStatus from)
            : base(from)
        {
            Complete = from.Complete;
            Canceled = from.Canceled;
        }
    }
}
