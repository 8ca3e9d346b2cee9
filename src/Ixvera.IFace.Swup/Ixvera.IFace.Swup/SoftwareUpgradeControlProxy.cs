/*
 * Forwards ISoftwareUpgradeControl calls to the remote stub with id StubId and blocks until each
 * reply arrives. A request is a 9-byte header (stub id as int, module id for "swup" as byte,
 * function id as int), then any argument. Methods with a result assert that a reply came back,
 * decode it and only then free the buffer. The reference count starts at 1 and is sent whole in
 * the single REMOVE_REF message built by ReleaseReferences. The finalizer calls ReleaseReferences
 * if nothing did first.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

#pragma warning disable 0618

namespace Ixvera.IFace.Swup {
	class SoftwareUpgradeControlProxy : ISoftwareUpgradeControl, IProxy {
		/// <summary>
		/// Marks that ReleaseReferences has run, so the finalizer does not release again.
		/// </summary>
		bool mDisposed;
		ConnectionHandler mConnectionHandler;
		byte mModuleId;
		internal int StubId { get; private set; }
		/// <summary>
		/// Starts at 1, and each IncreaseReferenceCount call adds one. The total is what
		/// ReleaseReferences asks the stub to drop.
		/// </summary>
		int mReferenceCount = 1;
		
		internal SoftwareUpgradeControlProxy (int stubId, ConnectionHandler connectionHandler) {
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			// Looked up once here and written into every message this proxy sends.
			mModuleId = mConnectionHandler.GetModuleId ("swup");
		}
		
		~SoftwareUpgradeControlProxy ()
		{
			// A finalizer must not throw, so any failure while releasing from here is swallowed.
			try {
				if (!mDisposed) {
					ReleaseReferences ();
				}
			} catch (Exception) {
			}
		}
		
		public void ReleaseReferences ()
		{
			// Set first, so even if sending fails the finalizer will not try again.
			mDisposed = true;
			// With no connection the release message is skipped, but the proxy is still removed
			// below.
			if (mConnectionHandler.IsConnected) {
				/* send */
				int size = sizeof (int) + sizeof (byte) + sizeof (int) + sizeof (int);
				// 4 + 1 + 4 + 4 = 13 bytes: stub id, module id, the REMOVE_REF function id and the
				// count to drop.
				var releaseRef = mConnectionHandler.Allocate (size);

				/* identifier for SoftwareUpgradeControl stub */
				IntMarshaller.Encode (releaseRef.Writer, StubId, mConnectionHandler);

				/* identifier for module swup */
				ByteMarshaller.Encode (releaseRef.Writer, mModuleId, mConnectionHandler);

				/* identifier for SoftwareUpgradeControl__remove_ref */
				IntMarshaller.Encode (releaseRef.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL__REMOVE_REF, mConnectionHandler);

				/* remove value */
				IntMarshaller.Encode (releaseRef.Writer, mReferenceCount, mConnectionHandler);

				// Example: a proxy whose count reached 3 asks the stub to drop 3 references in
				// this one message. It waits for the acknowledgment before removing itself
				// locally.
				var outCall = mConnectionHandler.Send (releaseRef, waitForReturn: true);
				mConnectionHandler.Free (outCall); 
			}

			// Dropped from the handler's proxy list even when no message could be sent.
			mConnectionHandler.RemoveProxy (StubId);
		}
		
		public void IncreaseReferenceCount ()
		{
			// Incremented under the proxy's own lock, so concurrent increments are not lost.
			lock (this) {
				mReferenceCount++;
			}
		}
		
		public ConnectionHandler GetConnectionHandler ()
		{
			return mConnectionHandler;
		}
		
		/*
		These methods are the operations of the 'SoftwareUpgradeControl' interface
		which are exposed to clients.
		*/
		public void DisableUsbInstallationOnBoot (bool value)
		{
			// The 9-byte header; the bool's encoded size is added on the next line.
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			size += BoolMarshaller.SizeOf (value);
			// Allocate is given the exact total, so the writer has room for both the header and
			// the argument.
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.DisableUsbInstallationOnBoot */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_DISABLE_USB_INSTALLATION_ON_BOOT, mConnectionHandler);
			
			/* start marshalling value */
			BoolMarshaller.Encode (functionCall.Writer, value, mConnectionHandler);

			// Blocks until the stub replies; the reply carries nothing and is freed at once.
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			// Keeps the proxy reachable until the reply has been handled, so its finalizer cannot
			// send REMOVE_REF while the call is in flight.
			GC.KeepAlive (this);
		}
		
		public bool IsUsbInstallationOnBootDisabled ()
		{
			// Only the 9-byte header is sent, because this call has no arguments.
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.IsUsbInstallationOnBootDisabled */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_IS_USB_INSTALLATION_ON_BOOT_DISABLED, mConnectionHandler);
			
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			// The return value must be read from the reply, so a missing reply is asserted against
			// before decoding.
			Dus.Assert (retval != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeControl.IsUsbInstallationOnBootDisabled' has a return value or out params!");
			
			/* unmarshal out param and return value */
			bool ret = BoolMarshaller.Decode (retval.Reader, mConnectionHandler);
			// Freed only after the result is decoded, since the reader belongs to this reply
			// buffer.
			mConnectionHandler.Free (retval);
			GC.KeepAlive (this);
			return ret;
		}
		
		public void EnableHansiPlastConfirmation (bool value)
		{
			// Same layout as DisableUsbInstallationOnBoot, the header plus one encoded bool; only
			// the function id differs.
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			size += BoolMarshaller.SizeOf (value);
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.EnableHansiPlastConfirmation */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_ENABLE_HANSI_PLAST_CONFIRMATION, mConnectionHandler);
			
			/* start marshalling value */
			BoolMarshaller.Encode (functionCall.Writer, value, mConnectionHandler);

			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			GC.KeepAlive (this);
		}
		
		/// <summary>
		/// Same pattern as IsUsbInstallationOnBootDisabled: a header-only request, an asserted
		/// reply and one decoded bool.
		/// </summary>
		public bool IsHansiPlastConfirmationEnabled ()
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.IsHansiPlastConfirmationEnabled */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_IS_HANSI_PLAST_CONFIRMATION_ENABLED, mConnectionHandler);
			
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			Dus.Assert (retval != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeControl.IsHansiPlastConfirmationEnabled' has a return value or out params!");
			
			/* unmarshal out param and return value */
			bool ret = BoolMarshaller.Decode (retval.Reader, mConnectionHandler);
			mConnectionHandler.Free (retval);
			GC.KeepAlive (this);
			return ret;
		}
		
		/// <summary>
		/// Works like the bool getters, but the reply holds a HansiPlastStatus decoded by its own
		/// marshaller.
		/// </summary>
		public HansiPlastStatus GetHansiPlastStatus ()
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.GetHansiPlastStatus */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_GET_HANSI_PLAST_STATUS, mConnectionHandler);
			
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			// A lost connection would leave nothing to decode the status from.
			Dus.Assert (retval != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeControl.GetHansiPlastStatus' has a return value or out params!");
			
			/* unmarshal out param and return value */
			HansiPlastStatus ret = HansiPlastStatusMarshaller.Decode (retval.Reader, mConnectionHandler);
			mConnectionHandler.Free (retval);
			GC.KeepAlive (this);
			return ret;
		}
		
		/// <summary>
		/// A header-only request whose reply is a single bool.
		/// </summary>
		public bool IsSwupRebootPending ()
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.IsSwupRebootPending */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_IS_SWUP_REBOOT_PENDING, mConnectionHandler);
			
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			Dus.Assert (retval != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeControl.IsSwupRebootPending' has a return value or out params!");
			
			/* unmarshal out param and return value */
			bool ret = BoolMarshaller.Decode (retval.Reader, mConnectionHandler);
			mConnectionHandler.Free (retval);
			GC.KeepAlive (this);
			return ret;
		}
		
		/// <summary>
		/// Takes no arguments and returns nothing: a 9-byte request and an empty reply.
		/// </summary>
		public void HansiPlastConfirm ()
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.HansiPlastConfirm */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_HANSI_PLAST_CONFIRM, mConnectionHandler);
			
			// The empty reply is still awaited, so the call returns only after the stub has run
			// HansiPlastConfirm.
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			GC.KeepAlive (this);
		}
		
		public void SubscriberForSecurityPolicyNotifications (ISecurityPolicyNotification listener)
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			// The listener goes out as one int stub id, so 4 bytes are added, 9 + 4 = 13 in all.
			// On the client, encoding registers a local stub for it; on the server, it writes the
			// listener proxy's id.
			size += SecurityPolicyNotificationMarshaller.SizeOf (listener);
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.SubscriberForSecurityPolicyNotifications */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_SUBSCRIBER_FOR_SECURITY_POLICY_NOTIFICATIONS, mConnectionHandler);
			
			/* start marshalling value */
			SecurityPolicyNotificationMarshaller.Encode (functionCall.Writer, listener, mConnectionHandler);

			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			mConnectionHandler.Free (retval); 
			
			// Keeps the listener object alive, along with this proxy, until the subscribe call has
			// been answered.
			GC.KeepAlive (listener);
			GC.KeepAlive (this);
		}
		
		/// <summary>
		/// A header-only request; the bool result is read from the reply after the assert.
		/// </summary>
		public bool ForceUsbBoot ()
		{
			int size = sizeof (int) + sizeof (byte) + sizeof (int);
			
			var functionCall = mConnectionHandler.Allocate (size);
			
			/* identifier for SoftwareUpgradeControl stub */
			IntMarshaller.Encode (functionCall.Writer, StubId, mConnectionHandler);
			
			/* identifier for module swup */
			ByteMarshaller.Encode (functionCall.Writer, mModuleId, mConnectionHandler);
			
			/* identifier for SoftwareUpgradeControl.ForceUsbBoot */
			IntMarshaller.Encode (functionCall.Writer, (int) FunctionID.SOFTWAREUPGRADECONTROL_FORCE_USB_BOOT, mConnectionHandler);
			
			var retval = mConnectionHandler.Send (functionCall, waitForReturn: true);
			Dus.Assert (retval != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeControl.ForceUsbBoot' has a return value or out params!");
			
			/* unmarshal out param and return value */
			bool ret = BoolMarshaller.Decode (retval.Reader, mConnectionHandler);
			mConnectionHandler.Free (retval);
			GC.KeepAlive (this);
			return ret;
		}
	}
}
