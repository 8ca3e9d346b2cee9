/*
 * Receives calls addressed to one local ISecurityPolicyNotification and runs them on that
 * instance. Receive reads the function id, decodes the arguments, frees the request buffer, calls
 * the instance and returns an empty reply buffer. REMOVE_REF lowers the reference count by the
 * amount the proxy sends, through the connection handler.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

#pragma warning disable 0618

namespace Ixvera.IFace.Swup {
	class SecurityPolicyNotificationStub : IStub {
		ISecurityPolicyNotification mInstance;
		ConnectionHandler mConnection;
		int mReferenceCount = 1;
		
		internal SecurityPolicyNotificationStub (ISecurityPolicyNotification instance, int id, ConnectionHandler ch)
		{
			mInstance = instance;
			mConnection = ch;
			Id = id;
		}
		
		public int Id { get; private set; }
		public object Instance { get { return mInstance; } }
		
		public bool LogCall (int methodId)
		{
			return (true);
		}
		
		public ByteStream Receive (ByteStream data, ConnectionHandler ch)
		{
			ByteStream retval = null;
			
			/* module id has already been extracted. so fetch the function id */
			ByteMarshaller.Decode (data.Reader, ch);
			// The byte read just above is discarded; only this int selects the case.
			int functionId = IntMarshaller.Decode (data.Reader, ch);
			
			switch (functionId) {
			case (int) FunctionID.SECURITYPOLICYNOTIFICATION__ADD_REF:
				Dus.Fatal ("ADD_REF should not occur!");
				break;
			
			case (int) FunctionID.SECURITYPOLICYNOTIFICATION__REMOVE_REF:
				int amount = IntMarshaller.Decode (data.Reader, ch);
				DecreaseReferenceCountLocked (amount);
				// An empty reply still goes back, because the proxy's Send waits for a return.
				retval = ch.Allocate (0);
				ch.Free (data);
				break;
			
			case (int) FunctionID.SECURITYPOLICYNOTIFICATION_SECURITY_POLICY_EVENT_HANDLER: {
				SecurityPolicyData data_ = SecurityPolicyDataMarshaller.Decode (data.Reader, ch);
				ch.Free (data);
				mInstance.SecurityPolicyEventHandler (data_);
				
				int size = 0;
				retval = ch.Allocate (size);
				break;
			}
			default:
				Dus.Fatal ("Unsupported method: " + functionId);
				break;
			}
			
			return retval;
		}
		
		public void IncreaseReferenceCount ()
		{
			mReferenceCount++;
		}
		
		public int DecreaseReferenceCount (int amount)
		{
			// Example: a count of 3 with an amount of 3 leaves 0, which is returned to the caller;
			// a result below 0 fails the assert.
			mReferenceCount -= amount;
			Dus.Assert (mReferenceCount >= 0, "Negative reference count");
			return mReferenceCount;
		}
		
		void DecreaseReferenceCountLocked (int amount)
		{
			mConnection.DecreaseStubReferenceCount (this, amount, typeof (ISecurityPolicyNotification));
		}
	}
}
