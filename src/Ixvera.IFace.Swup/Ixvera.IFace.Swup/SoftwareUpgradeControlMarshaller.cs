/*
 * Converts ISoftwareUpgradeControl references into a 4-byte id on the wire and back again. On a
 * client, Encode writes the stub id the proxy already carries, and Decode wraps a received id in a
 * proxy. On a server, Encode registers the real object as a stub, and Decode maps the id back to
 * that object. The handler's IsServer flag selects the side in both directions.
 */
namespace Ixvera.IFace.Swup
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System.IO;

    public static class SoftwareUpgradeControlMarshaller
    {
        public static int SizeOf(ISoftwareUpgradeControl value)
        {
            // Always 4, because only the int id written by BinaryWriter.Write is sent.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, ISoftwareUpgradeControl softwareUpgradeControl, ConnectionHandler ch)
        {
            if (!ch.IsServer)
            {
                // On a client the value must be a SoftwareUpgradeControlProxy; any other
                // implementation makes this cast throw.
                SoftwareUpgradeControlProxy swControl = (SoftwareUpgradeControlProxy) softwareUpgradeControl;
                toSend.Write(swControl.StubId);
            }
            else
            {
                SoftwareUpgradeControlStub stub =
                    (SoftwareUpgradeControlStub)
                        ch.GetOrCreateStub(softwareUpgradeControl, typeof(ISoftwareUpgradeControl),
                            id => new SoftwareUpgradeControlStub(softwareUpgradeControl, id, ch));
                toSend.Write(stub.Id);
            }
        }

        public static ISoftwareUpgradeControl Decode(BinaryReader data, ConnectionHandler ch)
        {
            ISoftwareUpgradeControl value = null;

            int id = data.ReadInt32();
            if (!ch.IsServer)
            {
                value = (ISoftwareUpgradeControl) ch.GetOrCreateProxy(id, () => new SoftwareUpgradeControlProxy(id, ch));
            }
            else
            {
                value = (ISoftwareUpgradeControl) ch.GetStub(id).Instance;
            }

            return value;
        }
    }
}
