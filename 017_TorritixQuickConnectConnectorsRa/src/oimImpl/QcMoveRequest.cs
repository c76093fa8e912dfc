/*
 * Builds a serializable snapshot of a move request: the parent path plus a private copy of the
 * attributes to load, so later changes to the caller's collection do not reach it. A null request
 * throws ArgumentNullException, a null ParentPath throws ArgumentException, and a null attribute
 * list yields an empty one.
 */
using System;

using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
	[Serializable]
	public class QcMoveRequest
	{
		private QcMoveRequest()
		{}

		public static QcMoveRequest FromIMoveObjectRequest(IMoveRequest moveRequest, QcAttributeNameCollection attributesToLoad)
		{
			if (moveRequest == null)
			{
				throw new ArgumentNullException("moveRequest");
			}

			if (moveRequest.ParentPath == null)
			{
				throw new ArgumentException("ParentPath");
			}

			var qcMoveRequest = new QcMoveRequest();

			qcMoveRequest.ParentPath = moveRequest.ParentPath;
			qcMoveRequest.AttributesToLoad = new QcAttributeNameCollection();
			if (attributesToLoad != null)
			{
				qcMoveRequest.AttributesToLoad.AddRange(attributesToLoad);
			}

			return qcMoveRequest;
		}

		public string ParentPath { get; private set; }
		public QcAttributeNameCollection AttributesToLoad { get; private set; }
	}
}
