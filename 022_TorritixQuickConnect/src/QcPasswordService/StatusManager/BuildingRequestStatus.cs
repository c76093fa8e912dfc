using System;
using System.Linq;
using Torritix.QuickConnect.QcPasswordService.RequestBuilders;
using Torritix.QuickConnect.QcProjects.QcPasswordService;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
    /// <summary>
    /// Reports the result of building CreateRequest operation.
    /// </summary>
    internal class BuildingRequestStatus : Status
    {
        /// <summary>
        /// Statuses of building requests
        /// </summary>
        public enum BuildingRequestStatusType
        {
            /// <summary>
            /// Report information.
            /// </summary>
            Info,

            /// <summary>
            /// Report warning.
            /// </summary>
            Warning,

            /// <summary>
            /// Report that commit is performed.
            /// </summary>
            Commited
        }

        /// <summary>
        /// Gets the input record.
        /// </summary>
        /// <value>The input record.</value>
        public InputRecord InputRecord
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public RequestBuilderContext Context
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>The details.</value>
        public String Details
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of the status.
        /// </summary>
        /// <value>The type of the status.</value>
        public BuildingRequestStatusType StatusType
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingRequestStatus" /> class.
        /// </summary>
        /// <param name="inputRecord">The input record.</param>
        /// <param name="context">The context.</param>
        /// <param name="details">The details.</param>
        /// <param name="statusType">Type of the status.</param>
        public BuildingRequestStatus(InputRecord inputRecord, RequestBuilderContext context, String details, BuildingRequestStatusType statusType)
        {
            // Values are stored as given, with no null checks; a null record, context or details
            // passes through to handlers unchanged.
            InputRecord = inputRecord;
            Context = context;
            Details = details;
            StatusType = statusType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BuildingRequestStatus" /> class for Info type statuses.
        /// </summary>
        /// <param name="inputRecord">The input record.</param>
        /// <param name="context">The context.</param>
        /// <param name="details">The details.</param>
        public BuildingRequestStatus(InputRecord inputRecord, RequestBuilderContext context, String details)
            :this(inputRecord, context, details, BuildingRequestStatusType.Info)
        {
        }

		/// <summary>
        /// Initializes a new instance of <see cref="BuildingRequestStatus"/> from specified one.
        /// </summary>
        /// <param name="from">The status instance to init from.</param>
        public BuildingRequestStatus(BuildingRequestStatus from)
            : base(from)
		{
            // Copies every field from the source, so a clone carries the same input record,
            // context, details and status type as the original.
            InputRecord = from.InputRecord;
            Context = from.Context;
            Details = from.Details;
            StatusType = from.StatusType;
		}

		/// <summary>
        /// Clones the underlying instance.
		/// </summary>
		/// <returns>Cloned instance.</returns>
		public override Status Clone()
		{
			// Status managers raise events with a clone, so a handler that keeps the status is
			// unaffected by later changes to the instance being built.
			return new BuildingRequestStatus(this);
		}
    }
}
