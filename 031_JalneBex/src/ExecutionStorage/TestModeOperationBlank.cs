/*
 * Extends a test-mode operation with the blank interfaces. It records which reference attributes
 * were loaded on each side, and it becomes the final operation once a request is attached.
 */
using System.Xml.Serialization;
using JalneBex.Common.Operations;
using JalneBex.Common.Requests;
using JalneBex.ConnectorModel;

namespace JalneBex.ExecutionStorage {

	/// <summary>
	/// Decorator, see <see cref="OperationBlank"/>.
	/// </summary>
	internal class TestModeOperationBlank : TestModeOperation, ITestModeOperationBlank, IOperationBlank {
		/// <summary>
		/// Sets the request on this same instance and returns it, so the blank and the resulting
		/// operation are one object.
		/// </summary>
		public IOperation ToOperation(Request request) {
			OperationRequest = request;
			return this;
		}

		/// <summary>
		/// Both collections start empty and are only ever replaced by reading them, since the
		/// fields are readonly.
		/// </summary>
		private readonly QcAttributeNameCollection sourceLoadedRefAttrs = new QcAttributeNameCollection();
		private readonly QcAttributeNameCollection targetLoadedRefAttrs = new QcAttributeNameCollection();

		public QcAttributeNameCollection SourceLoadedRefAttrs { get { return sourceLoadedRefAttrs; } }
		public QcAttributeNameCollection TargetLoadedRefAttrs { get { return targetLoadedRefAttrs; } }
	}
}
