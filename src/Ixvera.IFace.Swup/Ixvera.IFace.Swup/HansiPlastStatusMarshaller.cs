/*
 * Carries a HansiPlastStatus enum value on the wire as its underlying number in a 4-byte Int32.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Value HansiPlastStatus
    // -----------------------------------------------------------------

    public static class HansiPlastStatusMarshaller
    {
        public static int SizeOf(HansiPlastStatus value)
        {
            int size = 0;
            // Always 4 whatever the value, matching the single Int32 that Encode writes.
            size += 4;
            return size;
        }

        public static void Encode(BinaryWriter toSend, HansiPlastStatus value, ConnectionHandler ch)
        {
            toSend.Write((Int32) value);
        }

        public static HansiPlastStatus Decode(BinaryReader data, ConnectionHandler ch)
        {
            // Any Int32 read is cast as is; the cast does not check the number against the enum's
            // declared members.
            return (HansiPlastStatus) data.ReadInt32();
        }
    }


} // Namespace Ixvera.IFace.Swup
