/*
 * Base status holding only an error message. Subclasses override Clone and chain their copy
 * constructors to this one.
 */
using System.Linq;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
    internal class Status
    {
        public string ErrorMessage { get; set; }

        public Status()
        {
        }

        public Status(Status from)
        {
            ErrorMessage = from.ErrorMessage;
        }

        public virtual Status Clone()
        {
            return new Status(this);
        }
    }
}
