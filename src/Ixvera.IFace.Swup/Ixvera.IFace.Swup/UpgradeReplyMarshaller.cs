/*
 * Carries an IUpgradeReply reference over the connection as one int stub id, the same way
 * SecurityPolicyNotificationMarshaller does. On the client, a local object is wrapped in an
 * UpgradeReplyStub whose id is written. On the server, the id is turned into an existing or new
 * UpgradeReplyProxy.
 */
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Swup {
	public static class UpgradeReplyMarshaller {
		
		public static int SizeOf (IUpgradeReply value)
		{
			return sizeof (int);
		}
		
		public static void Encode (BinaryWriter toSend, IUpgradeReply upgradeReply, ConnectionHandler ch)
		{
			if (ch.IsServer) {
				var sendMe = upgradeReply as UpgradeReplyProxy;
				toSend.Write (sendMe.StubId);
			} else {
				var stub = (UpgradeReplyStub) ch.GetOrCreateStub (upgradeReply, typeof (IUpgradeReply), id => new UpgradeReplyStub (upgradeReply, id, ch));
				toSend.Write (stub.Id);
			}
		}
		
		public static IUpgradeReply Decode (BinaryReader data, ConnectionHandler ch)
		{
			IUpgradeReply retVal = null;
			int stubId = data.ReadInt32 ();
			if (ch.IsServer) {
				retVal = ch.GetOrCreateProxy (stubId, () => new UpgradeReplyProxy (stubId, ch)) as IUpgradeReply;
			} else {
				retVal = ch.GetStub (stubId).Instance as IUpgradeReply;
			}
			return retVal;
		}
	}
}
