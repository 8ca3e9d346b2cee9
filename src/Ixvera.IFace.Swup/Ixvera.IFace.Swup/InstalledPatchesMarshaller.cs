/*
 * Serializes a list of InstalledPatch as an Int32 element count followed by each patch in list
 * order, with InstalledPatchMarshaller handling the elements, and reads that layout back.
 */
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Vector InstalledPatches
    // -----------------------------------------------------------------

    public static class InstalledPatchesMarshaller
    {
        public static int SizeOf(List<InstalledPatch> value)
        {
            int size = 0;
            // Four bytes for the Int32 count; two patches give 4 plus both patch sizes, and an
            // empty list gives 4.
            size += 4;
            foreach (var v in value)
            {
                size += InstalledPatchMarshaller.SizeOf(v);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<InstalledPatch> installedPatches, ConnectionHandler ch)
        {
            // The count written and the patches encoded come from this one copy, so they agree.
            List<InstalledPatch> values = new List<InstalledPatch>(installedPatches);
            int dataSize = values.Count;
            toSend.Write(dataSize);
            foreach (var val in values)
            {
                InstalledPatchMarshaller.Encode(toSend, val, ch);
            }
        }

        public static List<InstalledPatch> Decode(BinaryReader data, ConnectionHandler ch)
        {
            // A negative count is rejected and zero returns an empty list; elements are added one
            // by one instead of presizing from dataSize.
            int dataSize = data.ReadInt32();
            if (dataSize < 0)
            {
                throw new InvalidDataException("Marshalling error: negative element count in vector 'InstalledPatches'!");
            }
            List<InstalledPatch> values = new List<InstalledPatch>();
            for (int i = 0; i < dataSize; ++i)
            {
                values.Add(InstalledPatchMarshaller.Decode(data, ch));
            }
            return values;
        }
    }


} // Namespace Ixvera.IFace.Swup
