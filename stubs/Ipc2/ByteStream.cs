/*
 * Stands in for the maker's Ixvera.Proglibs.Ipc2 library: a message buffer,
 * written through Writer by the side that sends and read through Reader by the
 * side that receives.
 */

using System.IO;

namespace Ixvera.Proglibs.Ipc2
{
    public class ByteStream
    {
        private readonly MemoryStream mStream;

        public BinaryReader Reader { get; private set; }
        public BinaryWriter Writer { get; private set; }

        internal ByteStream(int capacity) : this(new MemoryStream(capacity))
        {
        }

        internal ByteStream(byte[] data) : this(new MemoryStream(data))
        {
        }

        private ByteStream(MemoryStream stream)
        {
            mStream = stream;
            Reader = new BinaryReader(stream);
            Writer = new BinaryWriter(stream);
        }

        internal byte[] ToArray()
        {
            return mStream.ToArray();
        }

        internal void Free()
        {
            mStream.Dispose();
        }
    }
}
