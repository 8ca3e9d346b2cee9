/*
 * Converts an ISecurityPolicyNotification reference to and from a single int stub id, so a
 * callback object can cross the connection. Encode and Decode take opposite roles depending on
 * ch.IsServer: the server side works with proxies, and the client side works with stubs it
 * registers and owns.
 */
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Swup {
	public static class SecurityPolicyNotificationMarshaller {
		
		public static int SizeOf (ISecurityPolicyNotification value)
		{
			// Every reference is sent as one stub id, so the size is 4 bytes whatever the value
			// is.
			return sizeof (int);
		}
		
		public static void Encode (BinaryWriter toSend, ISecurityPolicyNotification securityPolicyNotification, ConnectionHandler ch)
		{
			if (ch.IsServer) {
				var sendMe = securityPolicyNotification as SecurityPolicyNotificationProxy;
				toSend.Write (sendMe.StubId);
			} else {
				var stub = (SecurityPolicyNotificationStub) ch.GetOrCreateStub (securityPolicyNotification, typeof (ISecurityPolicyNotification), id => new SecurityPolicyNotificationStub (securityPolicyNotification, id, ch));
				toSend.Write (stub.Id);
			}
		}
		
		public static ISecurityPolicyNotification Decode (BinaryReader data, ConnectionHandler ch)
		{
			ISecurityPolicyNotification retVal = null;
			int stubId = data.ReadInt32 ();
			if (ch.IsServer) {
				retVal = ch.GetOrCreateProxy (stubId, () => new SecurityPolicyNotificationProxy (stubId, ch)) as ISecurityPolicyNotification;
			} else {
				retVal = ch.GetStub (stubId).Instance as ISecurityPolicyNotification;
			}
			return retVal;
		}
	}
}
