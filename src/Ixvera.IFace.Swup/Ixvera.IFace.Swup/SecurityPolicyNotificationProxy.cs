/*
 * Forwards SecurityPolicyEventHandler calls to the remote stub whose id it holds, and tells that
 * stub how many references to drop when the proxy is released. Each outgoing message starts with
 * the stub id, the module id looked up for "swup" and a function id, followed by the arguments.
 * Every call waits for the reply and then frees it. The reference count starts at 1 and grows with
 * IncreaseReferenceCount. ReleaseReferences sends the whole count in one REMOVE_REF message, and
 * the finalizer calls it if nothing else did.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

#pragma warning disable 0618

namespace Ixvera.IFace.Swup {
	class SecurityPolicyNotificationProxy : ISecurityPolicyNotification, IProxy {
		bool mDisposed;
		ConnectionHandler mConnectionHandler;
		byte mModuleId;
		internal int StubId { get; private set; }
		int mReferenceCount = 1;
		
		internal SecurityPolicyNotificationProxy (int stubId, ConnectionHandler connectionHandler) {
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mModuleId = mConnectionHandler.GetModuleId ("swup");
		}
		
		~SecurityPolicyNotificationProxy ()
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
			// Set before anything else, so a later finalizer run does not send a second release.
			mDisposed = true;
			if (mConnectionHandler.IsConnected) {
				/* send */
				int size = sizeof (int) + sizeof (byte) + sizeof (int) + sizeof (int);
				// The message has a 4 + 1 + 4 byte header plus the 4-byte count to remove, 13
				// bytes in all.
				var releaseRef = mConnectionHandler.Allocate (size);

				/* identifier for SecurityPolicyNotification stub */
				IntMarshaller.Encode (releaseRef.Writer, StubId, mConnectionHandler);

				/* identifier for module swup */
				ByteMarshaller.Encode (releaseRef.Writer, mModuleId, mConnectionHandler);

				/* identifier for SecurityPolicyNotification__remove_ref */
				IntMarshaller.Encode (releaseRef.Writer, (int) FunctionID.SECURITYPOLICYNOTIFICATION__REMOVE_REF, mConnectionHandler);

				/* remove value */
				IntMarshaller.Encode (releaseRef.Writer, mReferenceCount, mConnectionHandler);

				var outCall = mConnectionHandler.Send (releaseRef, waitForReturn: true);
				mConnectionHandler.Free (outCall); 
			}

			// Dropped from the handler's proxy list whether or not the release message could be
			// sent.
			mConnectionHandler.RemoveProxy (StubId);
		}
		
		public void IncreaseReferenceCount ()
		{
			lock (this) {
				mReferenceCount++;
			}
		}
		
		public ConnectionHandler GetConnectionHandler ()
		{
			return mConnectionHandler;
		}
		
		/*
		These methods are the operations of the 'SecurityPolicyNotification' interface
		which are exposed to clients.
		*/
		public void SecurityPolicyEventHandler (SecurityPolicyData data)
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			size += SecurityPolicyDataMarshaller.SizeOf (data);
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SecurityPolicyNotification stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SecurityPolicyNotification.SecurityPolicyEventHandler */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SECURITYPOLICYNOTIFICATION_SECURITY_POLICY_EVENT_HANDLER, mConnectionHandler);
			
			/* start marshalling value */
			SecurityPolicyDataMarshaller.Encode (functionCall.Writer, data, mConnectionHandler);

			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			// Keeps this proxy reachable until the reply has been handled, so the finalizer cannot
			// release it mid-call.
			GC.KeepAlive (this);
		}
	}
}
