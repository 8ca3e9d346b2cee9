/*
 * Serializes a list of SettingItem as an Int32 element count followed by each element through
 * SettingItemMarshaller, in list order, and reads that layout back.
 */
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;




namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Vector SettingItems
    // -----------------------------------------------------------------

    public static class SettingItemsMarshaller
    {
        public static int SizeOf(List<SettingItem> value)
        {
            int size = 0;
            // Four bytes for the Int32 count, plus each element's size from SettingItemMarshaller;
            // an empty list sizes as 4.
            size += 4;
            foreach (var v in value)
            {
                size += SettingItemMarshaller.SizeOf(v);
            }
            return size;
        }

        public static void Encode(BinaryWriter toSend, List<SettingItem> settingItems, ConnectionHandler ch)
        {
            // The count written and the items encoded come from this one copy, so they agree.
            List<SettingItem> values = new List<SettingItem>(settingItems);
            int dataSize = values.Count;
            toSend.Write(dataSize);
            foreach (var val in values)
            {
                SettingItemMarshaller.Encode(toSend, val, ch);
            }
        }

        public static List<SettingItem> Decode(BinaryReader data, ConnectionHandler ch)
        {
            // A negative count is rejected and zero returns an empty list; items are appended as
            // they decode rather than presizing from dataSize.
            int dataSize = data.ReadInt32();
            if (dataSize < 0)
            {
                throw new InvalidDataException("Marshalling error: negative element count in vector 'SettingItems'!");
            }
            List<SettingItem> values = new List<SettingItem>();
            for (int i = 0; i < dataSize; ++i)
            {
                values.Add(SettingItemMarshaller.Decode(data, ch));
            }
            return values;
        }
    }


} // Namespace Ixvera.IFace.Swup
