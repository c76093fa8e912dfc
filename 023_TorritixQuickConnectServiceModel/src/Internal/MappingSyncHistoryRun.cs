/*
 * Holds the history record of one mapping or unmapping run between two object types on two
 * connections, as a data-contract object built on the shared run base. The run is described as two
 * sides, each with a connection id, a connection name and an object type, and lookups by
 * connection id resolve to side 1 or side 2. The display name and the status are computed on each
 * read from these fields, the base error message and the counter collection; neither is stored.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class MappingSyncHistoryRun : SyncHistoryRunBase, IMappingSyncHistoryRun
    {
        #region Members

        [DataMember]
        private long runId;
        [DataMember]
        private bool isUnmappingRun;
        [DataMember]
        private bool isQuickRun;
        [DataMember]
        private Guid connectionsPairId;
        [DataMember]
        private Guid typesPairId;
        [DataMember]
        private Guid connection1Id;
        [DataMember]
        private Guid connection2Id;
        [DataMember]
        private string connection1Name;
        [DataMember]
        private string connection2Name;
        [DataMember]
        private string objectType1;
        [DataMember]
        private string objectType2;
        [DataMember]
        private bool isScheduled;
        /// <summary>
        /// Created once and never replaced. Callers fill it through Counters, and Status reads it
        /// to detect partial success.
        /// </summary>
        [DataMember]
        private readonly QcCounterCollection counters = new QcCounterCollection();

        #endregion

		#region ISyncHistoryRun Members

		/// <summary>
		/// Built as prefix, side 1, separator, side 2. For example, an unmapping run of Contact on
		/// connection A against Account on connection B reads "Unmap: Contact(A) &lt;=&gt;
		/// Account(B)". A null object type appends nothing, and a null connection name leaves empty
		/// brackets "()".
		/// </summary>
		public override string RunName
        {
            get
            {
                var sb = new StringBuilder();
                if (isUnmappingRun)
                {
                    sb.Append("Unmap: ");
                }
                else
                {
                    sb.Append("Map: ");
                }
                sb.Append(objectType1);
                sb.AppendFormat("({0})", connection1Name);
                sb.Append(" <=> ");
                sb.Append(objectType2);
                sb.AppendFormat("({0})", connection2Name);
                return sb.ToString();
            }
        }

        public override SyncHistoryRunType RunType
        {
            get { return SyncHistoryRunType.MappingRun; }
        }

		/// <summary>
		/// The error message is checked first, so a run with both an error message and error
		/// counters reports Failed, not PartialSuccess. A null or empty message counts as no error.
		/// </summary>
		public override RunStatus Status
		{
			get
			{
				if (!String.IsNullOrEmpty(ErrorMessage))
				{
					return RunStatus.Failed;
				}
				else if (QcCounterCollectionUtils.HasErrorCounters(counters))
				{
					return RunStatus.PartialSuccess;
				}

				return RunStatus.Success;
			}
		}

		#endregion

		#region IMappingSyncHistoryRun Members

		public long RunId { get { return runId; } set { runId = value; } }

		public bool IsUnmappingRun { get { return isUnmappingRun; } set { isUnmappingRun = value; } }

		public bool IsQuickRun { get { return isQuickRun; } set { isQuickRun = value; } }

		public Guid LinkedConnectionsPairId { get { return connectionsPairId; } set { connectionsPairId = value; } }

		public Guid LinkedObjectTypesPairId { get { return typesPairId; } set { typesPairId = value; } }

		public Guid Connection1Id { get { return connection1Id; } set { connection1Id = value; } }

		public Guid Connection2Id { get { return connection2Id; } set { connection2Id = value; } }

		/// <summary>
		/// Side 1 is matched first, so if both connection ids are equal, side 1's name wins. An id
		/// matching neither side throws ArgumentOutOfRangeException instead of returning null.
		/// </summary>
		public string ConnectionName(Guid connectionId)
        {
            if (connection1Id == connectionId)
            {
                return connection1Name;
            }
            else if (connection2Id == connectionId)
            {
                return connection2Name;
            }

            throw new ArgumentOutOfRangeException("connectionId");
        }

		/// <summary>
		/// Same side resolution and exception as ConnectionName, returning the object type of the
		/// matched side.
		/// </summary>
		public string ObjectType(Guid connectionId)
        {
            if (connection1Id == connectionId)
            {
                return objectType1;
            }
            else if (connection2Id == connectionId)
            {
                return objectType2;
            }

            throw new ArgumentOutOfRangeException("connectionId");
        }

        public bool IsScheduled
        {
            get { return isScheduled; }
            set { isScheduled = value; }
        }

        public QcCounterCollection Counters
        {
            get { return counters; }
        }

		public string ObjectType1 { get { return objectType1; } set { objectType1 = value; } }

		public string ObjectType2 { get { return objectType2; } set { objectType2 = value; } }

		public string Connection1Name { get { return connection1Name; } set { connection1Name = value; } }

		public string Connection2Name { get { return connection2Name; } set { connection2Name = value; } }

		#endregion
	}

}
