/*
 * Serializes a list of strings, used as one inner list within SettingValuesListMarshaller, as an
 * Int32 count followed by each string through StringMarshaller, and reads that layout back.
 */
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Vector SettingValues
    // -----------------------------------------------------------------

    public static class SettingValuesMarshaller
    {
        public static int SizeOf(List<string> value)
        {
            int size = 0;
            // Four bytes for the Int32 count; an empty list is 4, and ["x"] is 4 + size("x").
            size += 4;
            foreach (var v in value)
            {
                size += StringMarshaller.SizeOf(v);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<string> settingValues, ConnectionHandler ch)
        {
            // The count and the strings written come from this copy, so they agree.
            List<string> values = new List<string>(settingValues);
            int dataSize = values.Count;
            toSend.Write(dataSize);
            foreach (var val in values)
            {
                StringMarshaller.Encode(toSend, val, ch);
            }
        }

        public static List<string> Decode(BinaryReader data, ConnectionHandler ch)
        {
            // A negative count is rejected, zero yields an empty list, and strings are appended as
            // they decode.
            int dataSize = data.ReadInt32();
            if (dataSize < 0)
            {
                throw new InvalidDataException("Marshalling error: negative element count in vector 'SettingValues'!");
            }
            List<string> values = new List<string>();
            for (int i = 0; i < dataSize; ++i)
            {
                values.Add(StringMarshaller.Decode(data, ch));
            }
            return values;
        }
    }


} // Namespace Ixvera.IFace.Swup
