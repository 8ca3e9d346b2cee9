/*
 * Serializes a list of BstModification as an Int32 element count followed by each element in list
 * order, with BstModificationMarshaller handling the elements, and reads that layout back.
 */
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Vector BstModifications
    // -----------------------------------------------------------------

    public static class BstModificationsMarshaller
    {
        public static int SizeOf(List<BstModification> value)
        {
            int size = 0;
            // Four bytes for the Int32 count that BinaryWriter.Write(int) emits; an empty list is
            // just 4, and three elements give 4 plus their three element sizes.
            size += 4;
            foreach (var v in value)
            {
                size += BstModificationMarshaller.SizeOf(v);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<BstModification> bstModifications, ConnectionHandler ch)
        {
            // The count written and the elements written both come from this copy, so they agree.
            List<BstModification> values = new List<BstModification>(bstModifications);
            int dataSize = values.Count;
            toSend.Write(dataSize);
            foreach (var val in values)
            {
                BstModificationMarshaller.Encode(toSend, val, ch);
            }
        }

        public static List<BstModification> Decode(BinaryReader data, ConnectionHandler ch)
        {
            // A negative count is rejected and zero yields an empty list; the list grows as
            // elements decode rather than being presized from dataSize.
            int dataSize = data.ReadInt32();
            if (dataSize < 0)
            {
                throw new InvalidDataException("Marshalling error: negative element count in vector 'BstModifications'!");
            }
            List<BstModification> values = new List<BstModification>();
            for (int i = 0; i < dataSize; ++i)
            {
                values.Add(BstModificationMarshaller.Decode(data, ch));
            }
            return values;
        }
    }


} // Namespace Ixvera.IFace.Swup
