/*
 * Carries a Result enum value on the wire as its underlying number in a 4-byte Int32.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Value Result
    // -----------------------------------------------------------------

    public static class ResultMarshaller
    {
        public static int SizeOf(Result value)
        {
            int size = 0;
            // Always 4 regardless of value, matching the single Int32 Encode writes.
            size += 4;
            return size;
        }

        public static void Encode(BinaryWriter toSend, Result value, ConnectionHandler ch)
        {
            toSend.Write((Int32) value);
        }

        public static Result Decode(BinaryReader data, ConnectionHandler ch)
        {
            // The number read is cast as is, and the cast does not check it against Result's
            // declared members.
            return (Result) data.ReadInt32();
        }
    }


} // Namespace Ixvera.IFace.Swup
