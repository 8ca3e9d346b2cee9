/*
 * Stands in for the maker's Ixvera.Proglibs.Ipc2 library: the receiving end of
 * an object, which decodes the calls that arrive for it and answers them.
 */

namespace Ixvera.Proglibs.Ipc2
{
    public interface IStub
    {
        int Id { get; }

        object Instance { get; }

        bool LogCall(int methodId);

        ByteStream Receive(ByteStream data, ConnectionHandler ch);

        void IncreaseReferenceCount();

        int DecreaseReferenceCount(int amount);
    }
}
