/*
 * Serializes a list of string lists as an outer Int32 count followed by each inner list, which
 * SettingValuesMarshaller writes as its own count plus strings. Decode reads the same nesting
 * back. For example, [["x"], []] is written as 2, then 1 and "x", then 0.
 */
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Vector SettingValuesList
    // -----------------------------------------------------------------

    public static class SettingValuesListMarshaller
    {
        public static int SizeOf(List<List<string>> value)
        {
            int size = 0;
            // Four bytes for the outer count, plus each inner list's size, which includes that
            // list's own 4-byte count.
            size += 4;
            foreach (var v in value)
            {
                size += SettingValuesMarshaller.SizeOf(v);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<List<string>> settingValuesList, ConnectionHandler ch)
        {
            // The outer count and the inner lists written come from this copy, so they agree; the
            // copy is shallow, and the inner lists are the caller's.
            List<List<string>> values = new List<List<string>>(settingValuesList);
            int dataSize = values.Count;
            toSend.Write(dataSize);
            foreach (var val in values)
            {
                SettingValuesMarshaller.Encode(toSend, val, ch);
            }
        }

        public static List<List<string>> Decode(BinaryReader data, ConnectionHandler ch)
        {
            // A negative outer count is rejected, and each inner list then does its own count
            // check in SettingValuesMarshaller.Decode.
            int dataSize = data.ReadInt32();
            if (dataSize < 0)
            {
                throw new InvalidDataException("Marshalling error: negative element count in vector 'SettingValuesList'!");
            }
            List<List<string>> values = new List<List<string>>();
            for (int i = 0; i < dataSize; ++i)
            {
                values.Add(SettingValuesMarshaller.Decode(data, ch));
            }
            return values;
        }
    }


} // Namespace Ixvera.IFace.Swup
