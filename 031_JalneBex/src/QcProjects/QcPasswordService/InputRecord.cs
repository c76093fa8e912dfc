using System;

namespace JalneBex.QcProjects.QcPasswordService
{
    /// <summary>
    /// One captured password change (a row of the input table), waiting to be turned into
    /// operations for target connections.
    /// </summary>
    public class InputRecord
    {
        public long Id { get; set; }

        public DateTime UtcTime { get; set; }

        /// <summary>
        /// The connection where the password changed.
        /// </summary>
        public Guid ConnectionId { get; set; }

        /// <summary>
        /// Key attribute value of the object whose password changed.
        /// </summary>
        public string ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The password service that captured the change.
        /// </summary>
        public Guid ServiceId { get; set; }
    }
}
