/*
 * Forwards UpgradeProgress and UpgradeCompleted calls to the remote UpgradeReply stub with id
 * StubId, waiting for each reply before returning. Every message begins with the stub id, the
 * "swup" module id and a function id. Release sends REMOVE_REF with the whole accumulated
 * reference count, then removes the proxy from the connection handler. The finalizer performs that
 * release if ReleaseReferences was never called, ignoring any exception.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

#pragma warning disable 0618

namespace Ixvera.IFace.Swup {
	class UpgradeReplyProxy : IUpgradeReply, IProxy {
		bool mDisposed;
		ConnectionHandler mConnectionHandler;
		byte mModuleId;
		internal int StubId { get; private set; }
		int mReferenceCount = 1;
		
		internal UpgradeReplyProxy (int stubId, ConnectionHandler connectionHandler) {
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mModuleId = mConnectionHandler.GetModuleId ("swup");
		}
		
		~UpgradeReplyProxy ()
		{
			try {
				if (!mDisposed) {
					ReleaseReferences ();
				}
			} catch (Exception) {
			}
		}
		
		public void ReleaseReferences ()
		{
			// Set first, so a failed send here still stops the finalizer from releasing again.
			mDisposed = true;
			if (mConnectionHandler.IsConnected) {
				/* send */
				int size = sizeof (int) + sizeof (byte) + sizeof (int) + sizeof (int);
				// 13 bytes: stub id, module id, the REMOVE_REF id and the count to drop.
				var releaseRef = mConnectionHandler.Allocate (size);

				/* identifier for UpgradeReply stub */
				IntMarshaller.Encode (releaseRef.Writer, StubId, mConnectionHandler);

				/* identifier for module swup */
				ByteMarshaller.Encode (releaseRef.Writer, mModuleId, mConnectionHandler);

				/* identifier for UpgradeReply__remove_ref */
				IntMarshaller.Encode (releaseRef.Writer, (int) FunctionID.UPGRADEREPLY__REMOVE_REF, mConnectionHandler);

				/* remove value */
				IntMarshaller.Encode (releaseRef.Writer, mReferenceCount, mConnectionHandler);

				var outCall = mConnectionHandler.Send (releaseRef, waitForReturn: true);
				mConnectionHandler.Free (outCall); 
			}

			// Runs whether or not a message was sent.
			mConnectionHandler.RemoveProxy (StubId);
		}
		
		public void IncreaseReferenceCount ()
		{
			// The lock keeps concurrent increments from being lost.
			lock (this) {
				mReferenceCount++;
			}
		}
		
		public ConnectionHandler GetConnectionHandler ()
		{
			return mConnectionHandler;
		}
		
		/*
		These methods are the operations of the 'UpgradeReply' interface
		which are exposed to clients.
		*/
		public void UpgradeProgress (int percentageCompleted)
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			// The 9-byte header plus the encoded size of the percentage.
			size += IntMarshaller.SizeOf (percentageCompleted);
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for UpgradeReply stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for UpgradeReply.UpgradeProgress */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.UPGRADEREPLY_UPGRADE_PROGRESS, mConnectionHandler);
			
			/* start marshalling value */
			IntMarshaller.Encode (functionCall.Writer, percentageCompleted, mConnectionHandler);

			// Blocks until the stub's empty reply arrives, then frees it straight away.
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			// Keeps the proxy reachable until the reply has been handled, so the finalizer cannot
			// release it during the call.
			GC.KeepAlive (this);
		}
		
		public void UpgradeCompleted (Result result)
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			// The result's encoded size comes from ResultMarshaller and is added to the 9-byte
			// header.
			size += ResultMarshaller.SizeOf (result);
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for UpgradeReply stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for UpgradeReply.UpgradeCompleted */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.UPGRADEREPLY_UPGRADE_COMPLETED, mConnectionHandler);
			
			/* start marshalling value */
			ResultMarshaller.Encode (functionCall.Writer, result, mConnectionHandler);

			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			// Same keep-alive as in UpgradeProgress.
			GC.KeepAlive (this);
		}
	}
}
