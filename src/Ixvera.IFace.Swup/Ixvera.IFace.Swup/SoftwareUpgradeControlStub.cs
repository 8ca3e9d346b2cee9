/*
 * Dispatches requests for one local ISoftwareUpgradeControl instance. Receive reads the function
 * id, decodes any argument, frees the request buffer and invokes the instance. It then allocates a
 * reply sized to the result and encodes it; calls without a result get an empty reply. REMOVE_REF
 * lowers the reference count, through the connection handler, by the amount the proxy sends. An
 * ADD_REF or unknown id is treated as fatal.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

#pragma warning disable 0618

namespace Ixvera.IFace.Swup {
	class SoftwareUpgradeControlStub : IStub {
		ISoftwareUpgradeControl mInstance;
		ConnectionHandler mConnection;
		/// <summary>
		/// Starts at 1; it changes through IncreaseReferenceCount and through REMOVE_REF via the
		/// connection handler.
		/// </summary>
		int mReferenceCount = 1;
		
		internal SoftwareUpgradeControlStub (ISoftwareUpgradeControl instance, int id, ConnectionHandler ch)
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
			// The byte read just above is discarded, so the reader lands on this function id.
			int functionId = IntMarshaller.Decode (data.Reader, ch);
			
			switch (functionId) {
			case (int) FunctionID.SOFTWAREUPGRADECONTROL__ADD_REF:
				// An ADD_REF message is rejected as fatal; counts rise only through
				// IncreaseReferenceCount.
				Dus.Fatal ("ADD_REF should not occur!");
				break;
			
			case (int) FunctionID.SOFTWAREUPGRADECONTROL__REMOVE_REF:
				// The amount is the proxy's whole reference count, sent in one message on release.
				int amount = IntMarshaller.Decode (data.Reader, ch);
				DecreaseReferenceCountLocked (amount);
				retval = ch.Allocate (0);
				ch.Free (data);
				break;
			
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_DISABLE_USB_INSTALLATION_ON_BOOT: {
				bool value = BoolMarshaller.Decode (data.Reader, ch);
				// The request is freed as soon as the argument is read, before the implementation
				// runs.
				ch.Free (data);
				mInstance.DisableUsbInstallationOnBoot (value);
				
				int size = 0;
				retval = ch.Allocate (size);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_IS_USB_INSTALLATION_ON_BOOT_DISABLED: {
				// There are no arguments to read, so the request is freed immediately.
				ch.Free (data);
				var ret = mInstance.IsUsbInstallationOnBootDisabled ();
				
				int size = 0;
				// The reply is sized from the encoded result, so the writer has exactly enough
				// room.
				size += BoolMarshaller.SizeOf (ret);
				retval = ch.Allocate (size);
				BoolMarshaller.Encode (retval.Writer, ret, ch);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_ENABLE_HANSI_PLAST_CONFIRMATION: {
				bool value = BoolMarshaller.Decode (data.Reader, ch);
				ch.Free (data);
				mInstance.EnableHansiPlastConfirmation (value);
				
				int size = 0;
				retval = ch.Allocate (size);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_IS_HANSI_PLAST_CONFIRMATION_ENABLED: {
				ch.Free (data);
				var ret = mInstance.IsHansiPlastConfirmationEnabled ();
				
				int size = 0;
				size += BoolMarshaller.SizeOf (ret);
				retval = ch.Allocate (size);
				BoolMarshaller.Encode (retval.Writer, ret, ch);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_GET_HANSI_PLAST_STATUS: {
				ch.Free (data);
				var ret = mInstance.GetHansiPlastStatus ();
				
				int size = 0;
				// The status uses its own marshaller for both size and encoding.
				size += HansiPlastStatusMarshaller.SizeOf (ret);
				retval = ch.Allocate (size);
				HansiPlastStatusMarshaller.Encode (retval.Writer, ret, ch);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_IS_SWUP_REBOOT_PENDING: {
				ch.Free (data);
				var ret = mInstance.IsSwupRebootPending ();
				
				int size = 0;
				size += BoolMarshaller.SizeOf (ret);
				retval = ch.Allocate (size);
				BoolMarshaller.Encode (retval.Writer, ret, ch);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_HANSI_PLAST_CONFIRM: {
				ch.Free (data);
				mInstance.HansiPlastConfirm ();
				
				int size = 0;
				retval = ch.Allocate (size);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_SUBSCRIBER_FOR_SECURITY_POLICY_NOTIFICATIONS: {
				// The listener arrives as a stub id. Decoding turns it into a proxy on the server,
				// or into the local instance on the client.
				ISecurityPolicyNotification listener = SecurityPolicyNotificationMarshaller.Decode (data.Reader, ch);
				ch.Free (data);
				mInstance.SubscriberForSecurityPolicyNotifications (listener);
				
				int size = 0;
				retval = ch.Allocate (size);
				break;
			}
			case (int) FunctionID.SOFTWAREUPGRADECONTROL_FORCE_USB_BOOT: {
				ch.Free (data);
				var ret = mInstance.ForceUsbBoot ();
				
				int size = 0;
				size += BoolMarshaller.SizeOf (ret);
				retval = ch.Allocate (size);
				BoolMarshaller.Encode (retval.Writer, ret, ch);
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
			// Example: a count of 2 minus an amount of 2 gives 0, which is returned; a result
			// below 0 fails the assert.
			mReferenceCount -= amount;
			Dus.Assert (mReferenceCount >= 0, "Negative reference count");
			return mReferenceCount;
		}
		
		void DecreaseReferenceCountLocked (int amount)
		{
			// The decrease goes through the connection handler, passing this stub and its
			// interface type, rather than changing mReferenceCount here.
			mConnection.DecreaseStubReferenceCount (this, amount, typeof (ISoftwareUpgradeControl));
		}
	}
}
